/*
 * Builds WcfEventLog records for profile changes and for user-defined field values. Profile
 * records all use the Profiles data type under the root location. Those that involve two profiles
 * keep the second one in DataIdWas.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ProfileLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int profileId, string name)
        {
            return Create(time, employeeId, LogActions.ProfileAdded, profileId, name);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, int profileId, string change)
        {
            return Create(time, employeeId, LogActions.ProfileChanged, profileId, change);
        }

        /// <summary>
        /// The item id is the replacement profile, which may be null, and the deleted profile goes
        /// to DataIdWas. Deleting profile 4 in favor of 7 gives item id 7 and DataIdWas 4.
        /// </summary>
        public static WcfEventLog Deleted(DateTime time, int employeeId, int profileId, int? replacementProfileId)
        {
            var log = Create(time, employeeId, LogActions.ProfileDeleted, replacementProfileId, null);
            log.DataIdWas = profileId;
            return log;
        }

        /// <summary>
        /// For grantings, the target profile is the item id and the granting profile goes to
        /// DataIdWas; GrantingDeleted uses the same layout.
        /// </summary>
        public static WcfEventLog GrantingAdded(DateTime time, int employeeId, int profileId, int targetProfileId)
        {
            var log = Create(time, employeeId, LogActions.ProfileGrantingAdded, targetProfileId, null);
            log.DataIdWas = profileId;
            return log;
        }

        public static WcfEventLog GrantingDeleted(DateTime time, int employeeId, int profileId, int targetProfileId)
        {
            var log = Create(time, employeeId, LogActions.ProfileGrantingDeleted, targetProfileId, null);
            log.DataIdWas = profileId;
            return log;
        }

        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int? profileId, string data)
        {
            return DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.Profiles, profileId, EventLog.ROOT_LOCATION_ID, data);
        }
    }

    public static class UserDefinedFieldLogBuilder
    {
        /// <summary>
        /// The caller chooses both the data type and the parent location, so this one action is
        /// logged under whatever data type is passed.
        /// </summary>
        public static WcfEventLog ValueChanged(DateTime time, int employeeId, EventLogDataTypes dataType, int itemId, int parentLocationId, string change)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.UserDefinedFieldValueChanged, dataType, itemId, parentLocationId, change);
        }
    }
}
