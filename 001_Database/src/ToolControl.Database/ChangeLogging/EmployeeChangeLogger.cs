/*
 * Builds event log entries for an employee and the records attached to it: access settings, PIN
 * and tokens. Each logger compares the incoming record with the stored one, or with null when
 * there is none, and returns the events to write, which may be none. Events are filed under the
 * employee's home location. The token logger looks up that location itself through the LogInfo
 * connection.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class EmployeeChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfEmployee update, WcfEmployee previous, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (previous == null)
            {
                logs.Add(EmployeeLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
                return logs;
            }
            // Deactivation returns at once, so other property changes in the same update are not
            // logged.
            if (update.Deactivated && !previous.Deactivated)
            {
                logs.Add(EmployeeLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
                return logs;
            }
            // Reactivation falls through, so the other changed properties are logged after the
            // Reactivated event.
            if (!update.Deactivated && previous.Deactivated)
            {
                logs.Add(EmployeeLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
            }
            // The "Deactivated:" entry is dropped because the state change was already logged
            // above.
            logs.AddRange(PropertyChanges.Between(previous, update).Where(change => !change.StartsWith(nameof(WcfEmployee.Deactivated) + ":"))
                .Select(change => EmployeeLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, change)));
            // TemporaryBadge is not a simple type, so Between skips it and its badge value is
            // compared here. A removed badge is described with the empty symbol as its new value.
            if (update.TemporaryBadge?.Badge != previous.TemporaryBadge?.Badge)
            {
                logs.Add(EmployeeLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId,
                    PropertyChanges.Describe(nameof(WcfEmployee.TemporaryBadge), previous.TemporaryBadge?.Badge, update.TemporaryBadge?.Badge)));
            }
            return logs;
        }
    }

    public static class EmployeeAccessChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfEmployeeAccess access, WcfEmployeeAccess previous, int homeLocationId, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (access.Delete)
            {
                if (previous != null)
                {
                    logs.Add(EmployeeLogBuilder.AccessDeleted(info.LogTime, info.EmployeeId, access.EmployeeId, homeLocationId));
                }
                return logs;
            }
            // When the record is not being deleted, one AccessChanged event is added on every
            // call. If there is no previous record, the old ForcePwChange value shows as the empty
            // symbol.
            logs.Add(EmployeeLogBuilder.AccessChanged(info.LogTime, info.EmployeeId, access.EmployeeId, homeLocationId,
                PropertyChanges.Describe(nameof(WcfEmployeeAccess.ForcePwChange), previous?.ForcePwChange, access.ForcePwChange)));
            return logs;
        }
    }

    public static class EmployeePinChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfEmployeePin pin, WcfEmployeePin previous, int homeLocationId, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (pin.Delete)
            {
                if (previous != null)
                {
                    logs.Add(EmployeeLogBuilder.PinDeleted(info.LogTime, info.EmployeeId, pin.EmployeeId, homeLocationId));
                }
            }
            else if (previous?.Hash != pin.Hash)
            {
                logs.Add(EmployeeLogBuilder.PinChanged(info.LogTime, info.EmployeeId, pin.EmployeeId, homeLocationId));
            }
            return logs;
        }
    }

    public static class EmployeeTokenChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfEmployeeToken token, WcfEmployeeToken previous, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            // This lookup needs info.DbConnection; if the employee is not found, the events are
            // filed under the root location.
            var employee = new Getters.WcfEmployeeGetter(info.DbConnection).GetByPrimaryKey(token.EmployeeId);
            int homeLocationId = employee?.HomeLocationId ?? ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
            // Only adding and deleting a token are logged; an update to an existing token yields
            // an empty list.
            if (token.IsDeleted)
            {
                if (previous != null)
                {
                    logs.Add(EmployeeLogBuilder.TokenDeleted(info.LogTime, info.EmployeeId, token.EmployeeId, homeLocationId));
                }
            }
            else if (previous == null)
            {
                logs.Add(EmployeeLogBuilder.TokenAdded(info.LogTime, info.EmployeeId, token.EmployeeId, homeLocationId));
            }
            return logs;
        }
    }
}
