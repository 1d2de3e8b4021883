using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class MasterToolLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int masterToolId)
        {
            return Create(time, employeeId, LogActions.MasterToolAdded, masterToolId);
        }

        public static WcfEventLog IssueBehaviorSet(DateTime time, int employeeId, int masterToolId, string issueBehavior)
        {
            return Create(time, employeeId, LogActions.MasterToolIssueBehaviorSet, masterToolId, issueBehavior);
        }

        public static WcfEventLog Deactivated(DateTime time, int employeeId, int masterToolId)
        {
            return Create(time, employeeId, LogActions.MasterToolDeactivated, masterToolId);
        }

        public static WcfEventLog Reactivated(DateTime time, int employeeId, int masterToolId)
        {
            return Create(time, employeeId, LogActions.MasterToolReactivated, masterToolId);
        }

        public static WcfEventLog DescriptionChanged(DateTime time, int employeeId, int masterToolId, string oldValue, string newValue)
        {
            return Create(time, employeeId, LogActions.MasterToolDescriptionChanged, masterToolId, DbChangeLog.Change(oldValue, newValue));
        }

        public static WcfEventLog PartNumberChanged(DateTime time, int employeeId, int masterToolId, string oldValue, string newValue)
        {
            return Create(time, employeeId, LogActions.MasterToolPartNumberChanged, masterToolId, DbChangeLog.Change(oldValue, newValue));
        }

        public static WcfEventLog ImageUpdatedChanged(DateTime time, int employeeId, int masterToolId)
        {
            return Create(time, employeeId, LogActions.MasterToolImageChanged, masterToolId);
        }

        public static WcfEventLog IssueUnitChanged(DateTime time, int employeeId, int masterToolId, string oldValue, string newValue)
        {
            return Create(time, employeeId, LogActions.MasterToolIssueUnitChanged, masterToolId, DbChangeLog.Change(oldValue, newValue));
        }

        public static WcfEventLog IssueVerifyChanged(DateTime time, int employeeId, int masterToolId, string oldValue, string newValue)
        {
            return Create(time, employeeId, LogActions.MasterToolIssueVerifyChanged, masterToolId, DbChangeLog.Change(oldValue, newValue));
        }

        public static WcfEventLog ReturnVerifyChanged(DateTime time, int employeeId, int masterToolId, string oldValue, string newValue)
        {
            return Create(time, employeeId, LogActions.MasterToolReturnVerifyChanged, masterToolId, DbChangeLog.Change(oldValue, newValue));
        }

        public static WcfEventLog DefaultToleranceChanged(DateTime time, int employeeId, int masterToolId, string oldValue, string newValue)
        {
            return Create(time, employeeId, LogActions.MasterToolDefaultToleranceChanged, masterToolId, DbChangeLog.Change(oldValue, newValue));
        }

        public static WcfEventLog RecordChildEventsChanged(DateTime time, int employeeId, int masterToolId, bool recordChildEvents)
        {
            return Create(time, employeeId, LogActions.MasterToolRecordChildEventsChanged, masterToolId, recordChildEvents.ToString());
        }

        public static WcfEventLog StatusOnKitMismatchChanged(DateTime time, int employeeId, int masterToolId, bool statusOnKitMismatch)
        {
            return Create(time, employeeId, LogActions.MasterToolStatusOnKitMismatchChanged, masterToolId, statusOnKitMismatch.ToString());
        }

        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int masterToolId, string data = null)
        {
            return DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.MasterTools, masterToolId, EventLog.ROOT_LOCATION_ID, data);
        }
    }

    public static class TagLogBuilder
    {
        public static WcfEventLog MasterToolAdded(DateTime time, int employeeId, int masterToolId, string tag)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.TagMasterToolAdded, EventLogDataTypes.MasterTools, masterToolId, EventLog.ROOT_LOCATION_ID, tag);
        }

        public static WcfEventLog MasterToolDeleted(DateTime time, int employeeId, int masterToolId, string tag)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.TagMasterToolDeleted, EventLogDataTypes.MasterTools, masterToolId, EventLog.ROOT_LOCATION_ID, tag);
        }
    }

    public static class ToolLogBuilder
    {
        public static WcfEventLog Deactivated(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.ToolDeactivated, toolId, homeLocationId, parentLocationId);
        }

        public static WcfEventLog PocketIdChanged(DateTime time, int employeeId, int toolId, int? oldPocketId, int? newPocketId,
            int homeLocationId, int parentLocationId, int? drawer, int deviceLocationId)
        {
            var log = Create(time, employeeId, LogActions.ToolPocketChanged, toolId, homeLocationId, parentLocationId);
            log.DataIdWas = oldPocketId;
            log.DataIdIs = newPocketId;
            log.Drawer = drawer;
            log.LocationDestID = deviceLocationId;
            return log;
        }

        public static WcfEventLog Added(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.ToolAdded, toolId, homeLocationId, parentLocationId);
        }

        public static WcfEventLog Reactivated(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId)
        {
            return Create(time, employeeId, LogActions.ToolReactivated, toolId, homeLocationId, parentLocationId);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId, string change)
        {
            var log = Create(time, employeeId, LogActions.ToolChanged, toolId, homeLocationId, parentLocationId);
            log.Data = change;
            return log;
        }

        public static WcfEventLog MasterToolChanged(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId, int oldMasterToolId, int newMasterToolId)
        {
            var log = Create(time, employeeId, LogActions.ToolMasterToolChanged, toolId, homeLocationId, parentLocationId);
            log.DataIdWas = oldMasterToolId;
            log.DataIdIs = newMasterToolId;
            return log;
        }

        public static WcfEventLog ResponsibilityChanged(DateTime time, int employeeId, int toolId, int oldLocationId, int newLocationId, int parentLocationId, int? transferringEmployeeId)
        {
            var log = Create(time, employeeId, LogActions.ToolResponsibilityChanged, toolId, oldLocationId, parentLocationId);
            log.LocationDestID = newLocationId;
            log.AffectedEmployeeID = transferringEmployeeId > 0 ? transferringEmployeeId : null;
            return log;
        }

        public static WcfEventLog Issued(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId, WcfIssuedTool issuedTool, decimal quantity)
        {
            return IssueLog(Create(time, employeeId, LogActions.ToolIssued, toolId, homeLocationId, parentLocationId), issuedTool, quantity);
        }

        public static WcfEventLog Returned(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId, WcfIssuedTool issuedTool, decimal quantity)
        {
            return IssueLog(Create(time, employeeId, LogActions.ToolReturned, toolId, homeLocationId, parentLocationId), issuedTool, quantity);
        }

        public static WcfEventLog QuantityChanged(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId, decimal oldQuantity, decimal newQuantity)
        {
            var log = Create(time, employeeId, LogActions.ToolQuantityChanged, toolId, homeLocationId, parentLocationId);
            log.Quantity = newQuantity - oldQuantity;
            log.Data = DbChangeLog.Change(oldQuantity.ToString(), newQuantity.ToString());
            return log;
        }

        public static WcfEventLog CompartmentChanged(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId, int? oldCompartment, int? newCompartment, int deviceLocationId)
        {
            var log = Create(time, employeeId, LogActions.ToolCompartmentChanged, toolId, homeLocationId, parentLocationId);
            log.DataIdWas = oldCompartment;
            log.DataIdIs = newCompartment;
            log.LocationDestID = deviceLocationId;
            return log;
        }

        public static WcfEventLog KitChanged(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId, string oldChildren, string newChildren)
        {
            var log = Create(time, employeeId, LogActions.ToolKitChanged, toolId, homeLocationId, parentLocationId);
            log.Data = DbChangeLog.Change(oldChildren, newChildren);
            return log;
        }

        public static WcfEventLog MaintenanceChanged(DateTime time, int employeeId, int toolId, int homeLocationId, int parentLocationId, int masterMaintenanceId, DateTime? dueDate)
        {
            var log = Create(time, employeeId, LogActions.ToolMaintenanceChanged, toolId, homeLocationId, parentLocationId);
            log.DataIdIs = masterMaintenanceId;
            log.Data = dueDate?.ToString("o");
            return log;
        }

        private static WcfEventLog IssueLog(WcfEventLog log, WcfIssuedTool issuedTool, decimal quantity)
        {
            log.AffectedEmployeeID = issuedTool.EmployeeId > 0 ? issuedTool.EmployeeId : (int?)null;
            log.LocationDestID = issuedTool.LocationId;
            log.LocationGenericID = issuedTool.GenericId;
            log.WorkOrder = issuedTool.WorkOrder;
            log.Quantity = quantity;
            return log;
        }

        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int toolId, int homeLocationId, int parentLocationId)
        {
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.Tools, toolId, parentLocationId);
            log.ToolID = toolId;
            log.LocationSourceID = homeLocationId;
            return log;
        }
    }
}
