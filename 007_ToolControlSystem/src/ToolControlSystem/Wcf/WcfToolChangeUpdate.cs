/*
 * Describes one tool's changes within a transaction, plus a request that moves responsibility for
 * tools, as data contracts. WcfToolChangeUpdate gathers the tool record, issue change, status and
 * maintenance changes, quantity, kit, pocket and compartment updates, and extra event logs. Each
 * status change is a WcfToolStatusUpdate that wraps a WcfToolStatus with the employee, reason and
 * remove flag. WcfToolResponsibilityUpdate lists the tools being released or requested.
 * WcfToolChangeUpdate's log line skips the parts left null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The changes one transaction makes to one tool: its record, issue or return, statuses, maintenance,
    /// quantity, kit, pocket and compartment; the extra event logs go with it
    /// </summary>
    [DataContract]
    public class WcfToolChangeUpdate : ILoggable
    {
        /// <summary>
        /// Statuses, maintenance changes and extra event logs become empty arrays when not given,
        /// so code using a constructed object can loop over them without null checks. KitTools, the
        /// pocket and compartment updates, and NewToolMasterInfo are left null.
        /// </summary>
        public WcfToolChangeUpdate(int id, WcfTool toolChange = null, WcfIssuedToolUpdate issuedToolChange = null, WcfToolStatusUpdate[] statusUpdates = null,
            WcfToolMaintenance[] maintenanceChanges = null, decimal? quantityChange = null, WcfEventLog[] extraEventLogs = null,
            WcfToolsParentChild[] kitTools = null, int? toPocketId = null, int? compartmentNumberUpdate = null)
        {
            Id = id;
            ToolChange = toolChange;
            IssuedToolChange = issuedToolChange;
            ToolStatusChanges = statusUpdates ?? new WcfToolStatusUpdate[0];
            ToolMaintenanceChanges = maintenanceChanges ?? new WcfToolMaintenance[0];
            QuantityChange = quantityChange;
            ExtraEventLogs = extraEventLogs ?? new WcfEventLog[0];
            KitTools = kitTools;
            PocketIdUpdate = toPocketId;
            CompartmentNumberUpdate = compartmentNumberUpdate;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public WcfTool ToolChange { get; set; }

        /// <summary>
        /// The default tool and unit a new tool is made from, when it has no tool record yet
        /// </summary>
        [DataMember]
        public WcfNewToolMasterInfo NewToolMasterInfo { get; set; }

        [DataMember]
        public WcfIssuedToolUpdate IssuedToolChange { get; set; }

        [DataMember]
        public WcfToolStatusUpdate[] ToolStatusChanges { get; set; }

        [DataMember]
        public WcfToolMaintenance[] ToolMaintenanceChanges { get; set; }

        [DataMember]
        public decimal? QuantityChange { get; set; }

        [DataMember]
        public WcfEventLog[] ExtraEventLogs { get; set; }

        [DataMember]
        public WcfToolsParentChild[] KitTools { get; set; }

        /// <summary>
        /// The pocket the tool moves to; -1 takes it out of its pocket
        /// </summary>
        [DataMember]
        public int? PocketIdUpdate { get; set; }

        [DataMember]
        public int? CompartmentNumberUpdate { get; set; }

        /// <summary>
        /// The ?? guards on the arrays matter because DataContractSerializer creates a data
        /// contract object without running its constructor, so a deserialized update can hold null
        /// arrays. Maintenance changes show only their MasterMaintenanceId, and kit ChildIds 4 and
        /// 9 give "KitTools = 4,9; ". ExtraEventLogs is not logged.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder($"{nameof(Id)} = {Id}; ");
            if (ToolChange != null) info.Append($"{nameof(ToolChange)} = {ToolChange.LogInfo()}; ");
            if (NewToolMasterInfo != null) info.Append($"{nameof(NewToolMasterInfo)} = {NewToolMasterInfo.LogInfo()}; ");
            if (IssuedToolChange != null) info.Append($"{nameof(IssuedToolChange)} = {IssuedToolChange.LogInfo()}; ");
            foreach (var status in ToolStatusChanges ?? new WcfToolStatusUpdate[0]) info.Append($"Status: {status.LogInfo()}; ");
            foreach (var maintenance in ToolMaintenanceChanges ?? new WcfToolMaintenance[0]) info.Append($"Maintenance: {maintenance.MasterMaintenanceId}; ");
            if (QuantityChange != null) info.Append($"{nameof(QuantityChange)} = {QuantityChange}; ");
            if (KitTools != null) info.Append($"{nameof(KitTools)} = {string.Join(",", KitTools.Select(k => k.ChildId))}; ");
            if (PocketIdUpdate != null) info.Append($"{nameof(PocketIdUpdate)} = {PocketIdUpdate}; ");
            if (CompartmentNumberUpdate != null) info.Append($"{nameof(CompartmentNumberUpdate)} = {CompartmentNumberUpdate}; ");
            return info.ToString();
        }
    }

    /// <summary>
    /// A tool status to set, or to clear (IsRemoving), by whom and why
    /// </summary>
    [DataContract]
    public class WcfToolStatusUpdate : ILoggable
    {
        /// <summary>
        /// Reason defaults to StatusLogReasons.NotSet and IsRemoving to false, so passing only the
        /// status and employee describes a status being set.
        /// </summary>
        public WcfToolStatusUpdate(WcfToolStatus toolStatus, int? employeeId, StatusLogReasons reason = StatusLogReasons.NotSet, bool isRemoving = false)
        {
            ToolStatus = toolStatus;
            EmployeeId = employeeId;
            Reason = reason;
            IsRemoving = isRemoving;
        }

        [DataMember]
        public WcfToolStatus ToolStatus { get; set; }

        [DataMember]
        public int? EmployeeId { get; set; }

        [DataMember]
        public StatusLogReasons Reason { get; set; }

        [DataMember]
        public bool IsRemoving { get; set; }

        public string LogInfo()
        {
            // ToolStatus's own log text ends in "; ", so EmployeeId follows it directly. A null
            // ToolStatus adds nothing, and the line then begins with EmployeeId.
            return $"{ToolStatus?.LogInfo()}{nameof(EmployeeId)} = {EmployeeId}; {nameof(Reason)} = {Reason}; {nameof(IsRemoving)} = {IsRemoving}; ";
        }
    }

    /// <summary>
    /// Tools whose responsibility moves: released to an admin location with their issue to the transferring employee,
    /// or requested by the device at the home location
    /// </summary>
    [DataContract]
    public class WcfToolResponsibilityUpdate : ILoggable
    {
        /// <summary>
        /// Release form: fills the admin location, transferring employee and kit flag, while
        /// HomeLocationId stays 0.
        /// </summary>
        public WcfToolResponsibilityUpdate(List<int> toolIds, int adminLocationId, int transferringEmployeeId, bool isReleasing, bool includeKitChildren)
        {
            ToolIds = toolIds;
            AdminLocationId = adminLocationId;
            TransferringEmployeeId = transferringEmployeeId;
            IsReleasing = isReleasing;
            IncludeKitChildren = includeKitChildren;
        }

        /// <summary>
        /// Request form: passing true stores IsReleasing false. AdminLocationId,
        /// TransferringEmployeeId and IncludeKitChildren keep their defaults of 0 and false.
        /// </summary>
        public WcfToolResponsibilityUpdate(List<int> toolIds, int homeLocationId, bool isRequesting)
        {
            ToolIds = toolIds;
            HomeLocationId = homeLocationId;
            IsReleasing = !isRequesting;
        }

        [DataMember]
        public List<int> ToolIds { get; set; }

        [DataMember]
        public int AdminLocationId { get; set; }

        [DataMember]
        public int HomeLocationId { get; set; }

        [DataMember]
        public int TransferringEmployeeId { get; set; }

        [DataMember]
        public bool IsReleasing { get; set; }

        [DataMember]
        public bool IncludeKitChildren { get; set; }

        public string LogInfo()
        {
            // A null ToolIds logs as an empty list, and IncludeKitChildren is not logged. The
            // fields of whichever form is not in use show as 0.
            return $"{nameof(ToolIds)} = {string.Join(",", ToolIds ?? new List<int>())}; {nameof(AdminLocationId)} = {AdminLocationId}; " +
                   $"{nameof(HomeLocationId)} = {HomeLocationId}; {nameof(TransferringEmployeeId)} = {TransferringEmployeeId}; {nameof(IsReleasing)} = {IsReleasing}; ";
        }
    }
}
