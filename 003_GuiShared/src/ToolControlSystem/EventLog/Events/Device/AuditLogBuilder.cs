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
                EmployeeID = info.CurrentEmployeeId,
                Drawer = drawerNumber,
                DataType = EventLogDataTypes.AuditType,
                DataIdIs = auditType.Id,
                Data = auditType.Name,
            };
        }

        public static WcfEventLog ToolAudited(bool wasConfirmed, EventLogInfo info, int drawerNumber, int toolId, WcfAuditType auditType)
        {
            var log = DrawerAudited(wasConfirmed, info, drawerNumber, auditType);
            log.ToolID = toolId;
            return log;
        }
    }
}
