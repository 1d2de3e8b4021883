/*
 * Builds event log entries for tracking bags, personal tools and verifications. The bag logger
 * only reports an add or a delete, chosen by the caller's flag. The other two loggers compare the
 * incoming and stored versions.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    public static class TrackingBagChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfTrackingBag bag, bool isDeleting, LogInfo info)
        {
            return new List<WcfEventLog>
            {
                isDeleting ? TrackingBagLogBuilder.Deleted(info.LogTime, info.EmployeeId, bag.Id, bag.Tag) : TrackingBagLogBuilder.Added(info.LogTime, info.EmployeeId, bag.Id, bag.Tag)
            };
        }
    }

    public static class PersonalToolChangeLogger
    {
        /// <summary>
        /// A personal tool added, deleted or changed, filed under its owner
        /// </summary>
        public static List<WcfEventLog> LogChanges(WcfPersonalTool update, bool isDeleting, WcfPersonalTool previous, LogInfo info)
        {
            // The owner is looked up through info.DbConnection on every call; if the owner is not
            // found, the root location is used.
            var homeLocationId = new WcfEmployeeGetter(info.DbConnection).GetByPrimaryKey(update.OwnerId)?.HomeLocationId ?? ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
            if (isDeleting)
            {
                // A delete uses the stored tool when there is one and the update otherwise, and it
                // logs even when nothing was stored.
                return new List<WcfEventLog> { PersonalToolLogBuilder.Deleted(info.LogTime, info.EmployeeId, previous ?? update, homeLocationId) };
            }
            if (previous == null)
            {
                return new List<WcfEventLog> { PersonalToolLogBuilder.Added(info.LogTime, info.EmployeeId, update, homeLocationId) };
            }
            return PropertyChanges.Between(previous, update).Select(change => PersonalToolLogBuilder.Changed(info.LogTime, info.EmployeeId, update, homeLocationId, change)).ToList();
        }
    }

    public static class VerificationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfVerification update, WcfVerification previous, LogInfo info)
        {
            if (previous == null)
            {
                // A new verification is logged by id and name; an existing one yields one event
                // per changed simple data member.
                return new List<WcfEventLog> { VerificationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name) };
            }
            return PropertyChanges.Between(previous, update).Select(change => VerificationLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, change)).ToList();
        }
    }
}
