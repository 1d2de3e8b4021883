using System.Collections.Generic;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.DataObjects
{
    /// <summary>
    /// A location with its place in the tree and the profiles employees and groups hold there
    /// </summary>
    public class LocationWithRelationshipInfo : ILoggable
    {
        public LocationWithRelationshipInfo(WcfLocation location, int? parentId, List<int> childIds, List<WcfProfileRelation> employeeProfiles, List<WcfProfileRelation> groupProfiles)
        {
            Location = location;
            ParentId = parentId;
            ChildIds = childIds;
            EmployeeProfiles = employeeProfiles;
            GroupProfiles = groupProfiles;
        }

        public WcfLocation Location { get; }

        public int? ParentId { get; }

        public List<int> ChildIds { get; }

        public List<WcfProfileRelation> EmployeeProfiles { get; }

        public List<WcfProfileRelation> GroupProfiles { get; }

        public string LogInfo()
        {
            return $"{Location?.LogInfo()}{nameof(ParentId)} = {ParentId}; Children = {ChildIds.Count}; ";
        }
    }

    /// <summary>
    /// A master tool with its maintenances, its kit template and the kits it is in
    /// </summary>
    public class MasterToolWithRelationshipInfo : ILoggable
    {
        public WcfMasterTool MasterTool { get; set; }

        public List<WcfMasterMaintenance> MasterMaintenances { get; set; }

        public List<WcfMasterToolParentChild> KitTemplate { get; set; }

        public List<WcfMasterToolParentChild> KitParents { get; set; }

        public string LogInfo()
        {
            return $"{MasterTool?.LogInfo()}Maintenances = {MasterMaintenances?.Count}; Kit = {KitTemplate?.Count}; In kits = {KitParents?.Count}; ";
        }
    }

    /// <summary>
    /// A master maintenance and whether any tool holds it
    /// </summary>
    public class MasterMaintenanceWithRelationshipInfo
    {
        public WcfMasterMaintenance MasterMaintenance { get; set; }

        public bool HasMaintenances { get; set; }
    }
}
