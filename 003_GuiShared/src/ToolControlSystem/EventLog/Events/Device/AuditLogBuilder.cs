using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    //  Event logs of audits at a device: a drawer or a tool of it confirmed or declined for an audit type (the audit type is the data)
    public static class AuditLogBuilder
    {
        public static WcfEventLog DrawerAudited(bool wasConfirmed, EventLogInfo info, int drawerNumber, WcfAuditType auditType)
        {
            return new WcfEventLog
            {
                EventTime = DateTime.UtcNow,
                ActionID = wasConfirmed ? LogActions.AuditConfirmed : LogActions.AuditDeclined,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                ParentSourceID = info.DeviceParentLocationId,
                EmployeeID = info.CurrentEmployeeId,
                Drawer = drawerNumber,
                DataType = EventLogDataTypes.AuditType,
                DataIdIs = auditType.Id,
                Data = auditType.Name,
            };
        }

        //  a locker hub compartment confirmed or declined; a tool issued from it names who has it, where, and for what work order
        public static WcfEventLog CompartmentAudited(bool wasConfirmed, EventLogInfo info, int compartmentNumber, int? toolId, int? issuedEmployeeId,
            int? issuedLocationId, int? issuedParentLocationId, int? genericId, string workOrder, WcfAuditType auditType)
        {
            var log = DrawerAudited(wasConfirmed, info, compartmentNumber, auditType);
            log.ToolID = toolId;
            log.AffectedEmployeeID = issuedEmployeeId;
            log.LocationDestID = issuedLocationId ?? info.DeviceLocationId;
            log.ParentDestID = issuedParentLocationId;
            log.LocationGenericID = genericId;
            log.WorkOrder = workOrder;
            return log;
        }

        public static WcfEventLog ToolAudited(bool wasConfirmed, EventLogInfo info, int drawerNumber, int toolId, WcfAuditType auditType)
        {
            var log = DrawerAudited(wasConfirmed, info, drawerNumber, auditType);
            log.ToolID = toolId;
            return log;
        }
    }
}
