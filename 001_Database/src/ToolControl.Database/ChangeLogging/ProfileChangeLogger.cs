/*
 * Builds event log entries for profiles, for the profiles a profile may grant, and for
 * user-defined fields and their values. Profile changes combine the property differences from
 * Between with a per-task comparison of permissions. Grants are compared as sets of target profile
 * ids, and field values are compared position by position.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class ProfileChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfProfile update, WcfProfile previous, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            // Adding a profile that is already marked for deletion logs nothing.
            if (previous == null)
            {
                if (!update.Delete)
                {
                    logs.Add(ProfileLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
                }
                return logs;
            }
            if (update.Delete)
            {
                // The deleted event records the replacement profile id named in the update.
                logs.Add(ProfileLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, update.ReplacementProfileId));
                return logs;
            }
            logs.AddRange(PropertyChanges.Between(previous, update).Select(change => ProfileLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, change)));
            // A permission counts as changed when the stored profile has no permission for that
            // task or has a different Allowed value. The old value is written as the negation, so
            // a newly listed allowed task reads "Task: False -> True". Permissions absent from the
            // update are not compared.
            logs.AddRange((update.Permissions ?? new WcfPermission[0])
                .Where(p => previous.Permissions?.FirstOrDefault(pp => pp.Task == p.Task)?.Allowed != p.Allowed)
                .Select(p => ProfileLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, PropertyChanges.Describe(p.Task.ToString(), !p.Allowed, p.Allowed))));
            return logs;
        }
    }

    public static class ProfilesGrantingChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfProfilesGrantingUpdate update, WcfProfilesGrantingUpdate previous, LogInfo info)
        {
            var granted = (update.ProfilesGranted ?? new WcfProfileGranting[0]).Select(pg => pg.TargetProfileId).ToList();
            var wasGranted = (previous?.ProfilesGranted ?? new WcfProfileGranting[0]).Select(pg => pg.TargetProfileId).ToList();
            // Added grants are listed before deleted ones. For example, targets {5, 6} against
            // previous {6, 7} give GrantingAdded for 5 and GrantingDeleted for 7.
            return granted.Except(wasGranted).Select(id => ProfileLogBuilder.GrantingAdded(info.LogTime, info.EmployeeId, update.ProfileId, id))
                .Concat(wasGranted.Except(granted).Select(id => ProfileLogBuilder.GrantingDeleted(info.LogTime, info.EmployeeId, update.ProfileId, id)))
                .ToList();
        }
    }

    public static class UserDefinedFieldChangeLogger
    {
        /// <summary>
        /// The field itself added, renamed or deleted
        /// </summary>
        public static List<WcfEventLog> LogChanges(WcfUserDefinedField update, WcfUserDefinedField previous, LogInfo info)
        {
            return DataChangeLogger.LogChanges(update, previous, update.Delete, info, ToolControlSystem.Enums.EventLogDataTypes.UserDefinedFieldTarget, update.ID,
                f => f.DisplayName, f => f.NameText);
        }

        /// <summary>
        /// One event per user-defined field value that changed; the values follow the fields of the target table
        /// </summary>
        public static List<WcfEventLog> LogChanges(object[] values, object[] previousValues, LogInfo info, ToolControlSystem.Enums.UserDefinedFieldTargets target,
            int itemId, int parentLocationId, int previousParentLocationId, List<WcfUserDefinedField> userDefinedFieldInfo)
        {
            var logs = new List<WcfEventLog>();
            if (values == null)
            {
                return logs;
            }
            // The master tool target logs under MasterTools; every other target logs under Tools.
            var dataType = target == ToolControlSystem.Enums.UserDefinedFieldTargets.MasterTool
                ? ToolControlSystem.Enums.EventLogDataTypes.MasterTools
                : ToolControlSystem.Enums.EventLogDataTypes.Tools;
            for (int i = 0; i < values.Length; i++)
            {
                // Values are matched by index; a position past the end of previousValues compares
                // against null.
                var previous = previousValues != null && i < previousValues.Length ? previousValues[i] : null;
                // object.Equals compares boxed values by value, so an equal number of the same
                // type logs nothing.
                if (!Equals(values[i], previous))
                {
                    // A field without metadata at that index is named by its 1-based position, so
                    // index 0 gives "UDF 1".
                    var name = userDefinedFieldInfo != null && i < userDefinedFieldInfo.Count ? userDefinedFieldInfo[i].DisplayName : $"UDF {i + 1}";
                    logs.Add(UserDefinedFieldLogBuilder.ValueChanged(info.LogTime, info.EmployeeId, dataType, itemId, parentLocationId,
                        PropertyChanges.Describe(name, previous, values[i])));
                }
            }
            return logs;
        }
    }
}
