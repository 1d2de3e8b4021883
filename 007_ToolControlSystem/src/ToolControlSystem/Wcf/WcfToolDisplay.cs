using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    //  A tool as the service streams it for display (DbStreamDataTypes.WcfToolDisplay)
    [Serializable, DataContract]
    public class WcfToolDisplay : ITagLookupResult
    {
        [DataMember]
        public WcfTool Tool { get; set; }

        [DataMember]
        public WcfMasterTool MasterTool { get; set; }

        [DataMember]
        public WcfLocation HomeLocation { get; set; }

        [DataMember]
        public string HomeLocationPath { get; set; }

        [DataMember]
        public List<WcfToolStatusDisplay> Status { get; set; }

        [DataMember]
        public StatusTypeSupportedDevices SupportedStatusesType { get; set; }

        [DataMember]
        public WcfIssuedToolDisplay IssuedTool { get; set; }

        [DataMember]
        public WcfUnit IssueUnit { get; set; }

        [DataMember]
        public List<WcfToolMaintenanceDisplay> Maintenance { get; set; }

        [DataMember]
        public string KitParentDescription { get; set; }

        [DataMember]
        public WcfPocket Pocket { get; set; }

        [DataMember]
        public WcfCompartment Compartment { get; set; }

        public string LogInfo()
        {
            return $"{nameof(Tool)}: {Tool?.LogInfo()}{nameof(MasterTool)}: {MasterTool?.LogInfo()}{nameof(HomeLocationPath)} = {HomeLocationPath}; ";
        }
    }

    //  A status on the tool with its type and the employee who set it
    [Serializable, DataContract]
    public class WcfToolStatusDisplay
    {
        [DataMember]
        public WcfToolStatus ToolStatus { get; set; }

        [DataMember]
        public WcfStatusType StatusType { get; set; }

        [DataMember]
        public WcfEmployee Employee { get; set; }
    }

    //  The tool's issue with the employee, work location and generic location it names
    [Serializable, DataContract]
    public class WcfIssuedToolDisplay
    {
        [DataMember]
        public WcfIssuedTool IssuedTool { get; set; }

        [DataMember]
        public WcfEmployee Employee { get; set; }

        [DataMember]
        public WcfLocation Location { get; set; }

        [DataMember]
        public WcfLocationGeneric LocationGeneric { get; set; }
    }

    //  A maintenance of the tool with the master maintenance that sets its limits and names its type
    [Serializable, DataContract]
    public class WcfToolMaintenanceDisplay
    {
        [DataMember]
        public WcfToolMaintenance ToolMaintenance { get; set; }

        [DataMember]
        public WcfMasterMaintenance MasterMaintenance { get; set; }
    }
}
