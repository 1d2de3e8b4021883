/*
 * Holds one logged event row, with its action, tool, employees, locations, group and data ids, and
 * the names and parent records that go with them. The constructor stores everything once, and the
 * private setters leave the values read-only from outside. EventTime is marked as UTC, and
 * EventTimeLocal converts it for display. GetHotLinkOptions looks at which ids are present, plus
 * DataType and FilesAvailable, to build GoTo, tool and process-tool actions and a picture link for
 * a single selected event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ToolControlSystem.LocalizedText;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControl.Database.DisplayClasses
{
    /// <summary>
    /// DataContractSerializer writes only the [DataMember] properties. EventTimeLocal and
    /// FilesAvailable are therefore not carried across, and a deserialized copy has FilesAvailable
    /// null.
    /// </summary>
    [DataContract]
    [Serializable]
    public class EventDisplay : IHotLinkListProvider
    {
        /// <summary>
        /// The parameter order does not match the assignment order below. For example, dataIDWas
        /// comes before dataIDIs, and roiID is the sixth parameter, so callers must pass arguments
        /// by position with care.
        /// </summary>
        public EventDisplay(int eventID, DateTime eventTime, LogActions actionId, string actionName,
            int? drawer, int? roiID, int? toolID, string partNumber, string toolName,
            int? locationSourceID, string locationSourceName, int? locationDestinationID, string locationDestinationName, int? locationGenericID,
            string locationGenericName, string workOrder, int? employeeID, string employeeName, int? affectedEmployeeID, string affectedEmployeeName,
            int? groupID, string groupName, decimal? quantity, int dataType,
            int? dataIDWas, int? dataIDIs, string data, int? affEmpParentId, string affEmpParentName, int? locSourceParentId, string locSourceParentName,
            int? locDestParentId, string locDestParentName, int? groupParentId, string groupParentName, int? sessionID, int? processID, int? deviceID, 
            string dataIdString, int? masterToolId)
        {
            ID = eventID;
            // SpecifyKind relabels the value as UTC without shifting it. ToLocalTime can then
            // convert it: a stored 12:00 reads as 14:00 in a UTC+2 zone.
            EventTime = DateTime.SpecifyKind(eventTime, DateTimeKind.Utc);
            ActionID = actionId;
            ActionName = actionName;
            Drawer = drawer;
            ToolID = toolID;
            PartNumber = partNumber;
            ToolName = toolName;
            EmployeeID = employeeID;
            EmployeeName = employeeName;
            AffectedEmployeeID = affectedEmployeeID;
            AffectedEmployeeName = affectedEmployeeName;
            LocationSourceID = locationSourceID;
            LocationSourceName = locationSourceName;
            LocationDestID = locationDestinationID;
            LocationDestName = locationDestinationName;
            LocationGenericID = locationGenericID;
            LocationGenericName = locationGenericName;
            WorkOrder = workOrder;
            GroupID = groupID;
            GroupName = groupName;
            Quantity = quantity;
            Data = data;
            DataType = dataType;
            DataIdIs = dataIDIs;
            DataIdWas = dataIDWas;
            LocationDestParentName = locDestParentName;
            LocationSourceParentName = locSourceParentName;
            AffectedEmployeeParentName = affEmpParentName;
            LocationGroupParentName = groupParentName;
            LocationDestParentId = locDestParentId;
            LocationSourceParentId = locSourceParentId;
            AffectedEmployeeParentId = affEmpParentId;
            LocationGroupParentId = groupParentId;
            SessionID = sessionID;
            ProcessID = processID;
            DeviceID = deviceID;
            RoiID = roiID;
            DataIdString = dataIdString;
            MasterToolId = masterToolId;
        }

        [DataMember]
        public DateTime EventTime { get; private set; }

        /// <summary>
        /// Computed on every read and not serialized, so it follows the local time zone of
        /// whichever process reads it.
        /// </summary>
        public DateTime EventTimeLocal => EventTime.ToLocalTime();

        [DataMember]
        public string ActionName { get; private set; }

        [DataMember]
        public int? Drawer { get; private set; }

        [DataMember]
        public string PartNumber { get; private set; }

        [DataMember]
        public string ToolName { get; private set; }

        [DataMember]
        public string EmployeeName { get; private set; }

        [DataMember]
        public string AffectedEmployeeName { get; private set; }

        [DataMember]
        public string LocationSourceName { get; private set; }

        [DataMember]
        public string LocationDestName { get; private set; }

        [DataMember]
        public string LocationGenericName { get; private set; }

        [DataMember]
        public string WorkOrder { get; private set; }

        [DataMember]
        public string GroupName { get; private set; }

        [DataMember]
        public decimal? Quantity { get; private set; }

        [DataMember]
        public string Data { get; private set; }

        [DataMember]
        public string AffectedEmployeeParentName { get; private set; }

        [DataMember]
        public string LocationSourceParentName { get; private set; }

        [DataMember]
        public string LocationDestParentName { get; private set; }

        [DataMember]
        public string LocationGroupParentName { get; private set; }

        [DataMember]
        public int ID { get; private set; }

        [DataMember]
        public LogActions ActionID { get; private set; }

        [DataMember]
        public int? ToolID { get; private set; }

        [DataMember]
        public int? LocationSourceID { get; private set; }

        [DataMember]
        public int? LocationDestID { get; private set; }

        [DataMember]
        public int? LocationGenericID { get; private set; }

        [DataMember]
        public int? GroupID { get; private set; }

        [DataMember]
        public int? EmployeeID { get; private set; }

        [DataMember]
        public int? AffectedEmployeeID { get; private set; }

        [DataMember]
        public int? RoiID { get; private set; }

        [DataMember]
        public int DataType { get; private set; }

        [DataMember]
        public int? DataIdWas { get; private set; }

        [DataMember]
        public int? DataIdIs { get; private set; }

        [DataMember]
        public int? AffectedEmployeeParentId { get; private set; }

        [DataMember]
        public int? LocationSourceParentId { get; private set; }

        [DataMember]
        public int? LocationDestParentId { get; private set; }

        [DataMember]
        public int? LocationGroupParentId { get; private set; }

        [DataMember]
        public int? SessionID { get; private set; }

        [DataMember]
        public int? ProcessID { get; private set; }

        [DataMember]
        public int? DeviceID { get; private set; }

        [DataMember]
        public string DataIdString { get; private set; }

        [DataMember]
        public int? MasterToolId { get; private set; }

        /// <summary>
        /// The only public setter and not a data member. It stays null unless assigned, and while
        /// null no picture link is offered.
        /// </summary>
        public FileTypes[] FilesAvailable { get; set; }


        /// <summary>
        /// Returns an empty list for multi-selection. Otherwise options are added in a fixed order:
        /// tool actions, data-id links, group, employees, locations, then picture.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<HotLinkOption>();

            if (isSingleSelection)
            {
                // The five tool actions appear only when the event has a tool id.
                if (ToolID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Tool, ToolID.Value, -1));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.Checkout, HotLinkObjectTypes.Tool, ToolID.Value, -1));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.Force, HotLinkObjectTypes.Tool, ToolID.Value, -1));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.ManageOut, HotLinkObjectTypes.Tool, ToolID.Value, -1));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.Dispose, HotLinkObjectTypes.Tool, ToolID.Value, -1));
                }

                // Only the DataType values 7 and 24 turn DataIdIs and DataIdWas into links. Any
                // other value adds nothing here.
                if (DataType == 7)
                {
                    // A null id fails the > 0 test for nullable ints, and Distinct merges equal
                    // ids. With Is=5 and Was=5 only one MasterTool link results, and with Is=5 and
                    // Was=null one results as well. These links pass 1 as the last id, where the
                    // others pass -1.
                    options.AddRange(new[] { DataIdIs, DataIdWas }.Where(mt => mt > 0).Distinct().Select(mt => new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.MasterTool, mt.Value, 1)).ToList());
                }
                else if (DataType == 24)
                {
                    // GetValueOrDefault(-1) turns null into -1, which the > 0 filter drops.
                    options.AddRange(new[] { DataIdIs.GetValueOrDefault(-1), DataIdWas.GetValueOrDefault(-1) }.Where(ptid => ptid > 0).Distinct().Select(ptid => new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.ProcessTool, ptid, -1)).ToList());
                    // Each action gets its own pass, so options are grouped by action. With Is=3
                    // and Was=8 the order is GoTo 3, GoTo 8, Force 3, Force 8, ManageOut 3,
                    // ManageOut 8.
                    options.AddRange(new[] { DataIdIs.GetValueOrDefault(-1), DataIdWas.GetValueOrDefault(-1) }.Where(ptid => ptid > 0).Distinct().Select(ptid => new HotLinkOption(HotLinkMenuGroupTypes.Force, HotLinkObjectTypes.ProcessTool, ptid, -1)).ToList());
                    options.AddRange(new[] { DataIdIs.GetValueOrDefault(-1), DataIdWas.GetValueOrDefault(-1) }.Where(ptid => ptid > 0).Distinct().Select(ptid => new HotLinkOption(HotLinkMenuGroupTypes.ManageOut, HotLinkObjectTypes.ProcessTool, ptid, -1)).ToList());
                }

                // GroupID is linked as a process step.
                if (GroupID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.ProcessStep, GroupID.Value, -1));
                }
                if (EmployeeID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Employee, EmployeeID.Value, -1));
                }
                // Nothing removes duplicates. If AffectedEmployeeID equals EmployeeID, the same
                // employee link appears twice.
                if (AffectedEmployeeID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Employee, AffectedEmployeeID.Value, -1));
                }
                // Location links use the location id as both target and home id, which matches
                // DashboardIssuedToolDisplay.
                if (LocationSourceID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Location, LocationSourceID.Value, LocationSourceID.Value));
                }
                if (LocationDestID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Location, LocationDestID.Value, LocationDestID.Value));
                }
                // The null-conditional call yields null when FilesAvailable is null, and the ==
                // true check treats that as no picture.
                if (FilesAvailable?.Contains(FileTypes.ToolTransaction) == true)
                {
                    // Missing session, source, device or destination ids are passed as -1.
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Picture, SessionID ?? -1, LocationSourceID ?? -1, DeviceID ?? -1, LocationDestID ?? -1));
                }
            }

            return options;
        }
    }
}
