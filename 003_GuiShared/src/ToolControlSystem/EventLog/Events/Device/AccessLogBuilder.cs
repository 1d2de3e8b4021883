using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    //  Event logs of access to a device
    public static class AccessLogBuilder
    {
        //  A user was refused: the employee when the badge matched one, how the user scanned (dataId) and the unmatched badge (qualifier)
        public static WcfEventLog UnlockedFailedUnauthorizedUser(EventLogInfo info, int? employeeId, int dataId, string qualifier)
        {
            // employeeId is null when the badge matched no employee.
            var log = Create(info, LogActions.UnlockedFailedUnauthorizedUser, employeeId);
            log.DataType = EventLogDataTypes.UserScanSources;
            log.DataIdIs = dataId;
            log.Data = qualifier;
            return log;
        }

        //  An employee was let into the device's menu only, without a session
        public static WcfEventLog DeviceMenuOnlyAccessStarted(EventLogInfo info)
        {
            // The employee is read from info when the log is built, not when access began.
            return Create(info, LogActions.DeviceMenuOnlyAccessStarted, info.CurrentEmployeeId);
        }

        public static WcfEventLog DeviceMenuOnlyAccessEnded(EventLogInfo info)
        {
            return Create(info, LogActions.DeviceMenuOnlyAccessEnded, info.CurrentEmployeeId);
        }

        //  An employee was refused for holding tools issued at another device: the tool the refusal is about, if one, and why (qualifier)
        public static WcfEventLog AccessDeniedIssuedToolLockOut(EventLogInfo info, int employeeId, int? toolId, string qualifier)
        {
            var log = Create(info, LogActions.AccessDeniedIssuedToolLockOut, employeeId);
            // Without a tool the data stays the device, as Create set it.
            if (toolId.HasValue)
            {
                log.DataType = EventLogDataTypes.Tool;
                log.DataIdIs = toolId.Value;
            }
            log.Data = qualifier;
            return log;
        }

        //  The tool crib's attendant (the current employee) logged in or out
        public static WcfEventLog ToolCribAttendantLogin(EventLogInfo info)
        {
            return Create(info, LogActions.ToolCribAttendantLogin, info.CurrentEmployeeId);
        }

        public static WcfEventLog ToolCribAttendantLogout(EventLogInfo info)
        {
            return Create(info, LogActions.ToolCribAttendantLogout, info.CurrentEmployeeId);
        }

        //  A drawer of a toolbox opened, closed, or closed with a bad or an incomplete scan: the drawer number is the data
        public static WcfEventLog DrawerOpen(int drawerNumber, EventLogInfo info)
        {
            return CreateForDrawer(info, LogActions.DrawerOpen, drawerNumber);
        }

        public static WcfEventLog DrawerClose(int drawerNumber, EventLogInfo info)
        {
            return CreateForDrawer(info, LogActions.DrawerClose, drawerNumber);
        }

        public static WcfEventLog DrawerFailedBadScan(int drawerNumber, EventLogInfo info)
        {
            return CreateForDrawer(info, LogActions.DrawerFailedBadScan, drawerNumber);
        }

        public static WcfEventLog DrawerFailedIncompleteScan(int drawerNumber, EventLogInfo info)
        {
            return CreateForDrawer(info, LogActions.DrawerFailedIncompleteScan, drawerNumber);
        }

        //  The device was found unlocked without a user unlocking it, and its relock
        public static WcfEventLog UnlockedStartedSpontaneous(EventLogInfo info)
        {
            return Create(info, LogActions.UnlockedStartedSpontaneous, info.CurrentEmployeeId);
        }

        public static WcfEventLog UnlockedCompletedSpontaneous(EventLogInfo info)
        {
            return Create(info, LogActions.UnlockedCompletedSpontaneous, info.CurrentEmployeeId);
        }

        private static WcfEventLog CreateForDrawer(EventLogInfo info, LogActions action, int drawerNumber)
        {
            // Drawer logs keep the device as DataType and DataIdIs; the drawer goes only into Data
            // as text, e.g. drawer 3 gives "3".
            var log = Create(info, action, info.CurrentEmployeeId);
            log.Data = drawerNumber.ToString();
            return log;
        }

        /// <summary>
        /// Every log is placed at the device itself: device, source and destination are all
        /// DeviceLocationId, and the data defaults to the device. Builders overwrite DataType,
        /// DataIdIs and Data after this.
        /// </summary>
        private static WcfEventLog Create(EventLogInfo info, LogActions action, int? employeeId)
        {
            return new WcfEventLog
            {
                EventTime = DateTime.UtcNow,
                ActionID = action,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = info.DeviceLocationId,
                LocationDestID = info.DeviceLocationId,
                ParentSourceID = info.DeviceParentLocationId,
                EmployeeID = employeeId,
                DataType = EventLogDataTypes.Device,
                DataIdIs = info.DeviceLocationId,
            };
        }
    }
}
