/*
 * Turns a notification subscription update into Added and Deleted log entries for its email and
 * text channels. Before branching it resolves the parent logging location of the source location
 * and the destination's home location, taken from the employee when DestEmployeeId is set and
 * otherwise from the group, and every entry carries these ids. A Delete request logs the removal
 * of whatever the update describes, a null old record logs the same shape as additions, and any
 * other case diffs the flags and status lists of old and update. Per-status entries go through
 * ProcessStatusList, which maps status values to display names from the status-type table.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControl.Database.Getters;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Enums;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControl.Database.ChangeLogging
{
    public static class NotificationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfNotificationUpdate update, WcfNotificationUpdate old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            var locationTreeQuery = new LocationTreeDb(info.DbConnection);
            // The parent logging location is looked up once and reused for every entry built
            // below, alongside the raw SourceLocationId.
            var parentLocationId = locationTreeQuery.GetParentLocationLoggingForLocationId(update.SourceLocationId);
            int? destLocationId = null;
            int? destGroupLocId = null;

            //fill in destLocationId and destGroupLocId
            if (update.DestEmployeeId.HasValue)
            {
                // Exactly one of destLocationId and destGroupLocId gets a value; when
                // DestEmployeeId is null the code reads DestGroupId.Value, so an update with
                // neither id set throws InvalidOperationException before any entry is built.
                destLocationId = new WcfEmployeeGetter(info.DbConnection).GetByPrimaryKey(update.DestEmployeeId.Value).HomeLocationId;
            }
            else
            {
                destGroupLocId = new WcfGroupGetter(info.DbConnection).GetByPrimaryKey(update.DestGroupId.Value).HomeLocationId;
            }

            // Deletion reads only update and ignores old. Within each channel AllStatuses takes
            // precedence over Alerts, which takes precedence over the individual status list, so a
            // channel yields either one summary entry or one entry per listed status.
            if (update.Delete)
            {
                if(update.EmailAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.AllStatuses} {GUIStrings.Email}"));
                }
                else if(update.EmailAlerts)
                {
                    logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.Alerts} {GUIStrings.Email}"));
                }
                else
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.EmailDeleted, update, update.EmailEvents, parentLocationId, destLocationId, destGroupLocId, GUIStrings.Email);
                }

                // The text channel is evaluated independently of email, so one delete can produce
                // entries for both channels.
                if(update.TextAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.AllStatuses} {GUIStrings.TextMsg}"));
                }
                else if (update.TextAlerts)
                {
                    logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.Alerts} {GUIStrings.TextMsg}"));
                }
                else
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.TextDeleted, update, update.TextEvents, parentLocationId, destLocationId, destGroupLocId, GUIStrings.TextMsg);
                }
            }
            else if(old == null)
            {
                //add
                if (update.EmailAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.AllStatuses} {GUIStrings.Email}"));
                }
                else if (update.EmailAlerts)
                {
                    logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.Alerts} {GUIStrings.Email}"));
                }
                else
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.EmailAdded, update, update.EmailEvents, parentLocationId, destLocationId, destGroupLocId, GUIStrings.Email);
                }

                if (update.TextAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.AllStatuses} {GUIStrings.TextMsg}"));
                }
                else if (update.TextAlerts)
                {
                    logs.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.Alerts} {GUIStrings.TextMsg}"));
                }
                else
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.TextAdded, update, update.TextEvents, parentLocationId, destLocationId, destGroupLocId, GUIStrings.TextMsg);
                }
            }
            else
            {
                //allstatuses & alerts
                if (update.EmailAllStatuses && !old.EmailAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.AllStatuses} {GUIStrings.Email}"));
                }
                if (old.EmailAllStatuses && !update.EmailAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.AllStatuses} {GUIStrings.Email}"));
                }
                if (update.EmailAlerts && !old.EmailAlerts)
                {
                    logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.Alerts} {GUIStrings.Email}"));
                }
                if (old.EmailAlerts && !update.EmailAlerts)
                {
                    logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.Alerts} {GUIStrings.Email}"));
                }
                if (update.TextAllStatuses && !old.TextAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.AllStatuses} {GUIStrings.TextMsg}"));
                }
                if (old.TextAllStatuses && !update.TextAllStatuses)
                {
                    logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.AllStatuses} {GUIStrings.TextMsg}"));
                }
                if (update.TextAlerts && !old.TextAlerts)
                {
                    logs.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.Alerts} {GUIStrings.TextMsg}"));
                }
                if (old.TextAlerts && !update.TextAlerts)
                {
                    logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, destLocationId, update.DestEmployeeId, update.DestGroupId, destGroupLocId, $"{GUIStrings.Alerts} {GUIStrings.TextMsg}"));
                }
                //email (new to old)
                var newEmail = update.EmailEvents.Except(old.EmailEvents).ToArray();
                if (newEmail.Length > 0)
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.EmailAdded, update, newEmail, parentLocationId, destLocationId, destGroupLocId, GUIStrings.Email);
                }
                //text (new to old)
                var newText = update.TextEvents.Except(old.TextEvents).ToArray();
                if (newText.Length > 0)
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.TextAdded, update, newText, parentLocationId, destLocationId, destGroupLocId, GUIStrings.TextMsg);
                }
                //email (old to new)
                var oldEmail = old.EmailEvents.Except(update.EmailEvents).ToArray();
                if (oldEmail.Length > 0)
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.EmailDeleted, update, oldEmail, parentLocationId, destLocationId, destGroupLocId, GUIStrings.Email);
                }
                //text (old to new)
                var oldText = old.TextEvents.Except(update.TextEvents).ToArray();
                if (oldText.Length > 0)
                {
                    ProcessStatusList(logs, info, NotificationLogTypes.TextDeleted, update, oldText, parentLocationId, destLocationId, destGroupLocId, GUIStrings.TextMsg);
                }
            }

            return logs;
        }

        /// <summary>
        /// Appends one entry of the given type per status in events. The parameters
        /// parentEmployeeId and parentGroupId receive the caller's destLocationId and
        /// destGroupLocId and are placed in the same argument slots the direct builder calls use
        /// for those values.
        /// </summary>
        private static void ProcessStatusList(List<WcfEventLog> logs, LogInfo info, NotificationLogTypes type, WcfNotificationUpdate update, ToolStatuses[] events, int parentLocationId, int? parentEmployeeId, int? parentGroupId, string eventType)
        {
            // A null or empty list adds nothing and also skips the status-type query.
            if(events == null || events.Length == 0)
            {
                return;
            }

            // All status types are loaded once per call and searched in memory for each event,
            // rather than querying per status.
            var query = new WcfStatusTypeGetter(info.DbConnection);
            var statusses = query.GetAll();

            foreach(var evt in events)
            {
                // The enum value is matched against Id by its integer value, and First throws
                // InvalidOperationException if no row has that id. The entry text is the display
                // name followed by the channel label, such as "<display name> <eventType>".
                var text = statusses.First(st => st.Id == (int)evt).DisplayName;
                // Only these four types add an entry; any other NotificationLogTypes value passes
                // through the switch and is silently ignored.
                switch (type)
                {
                    case NotificationLogTypes.EmailAdded:
                        logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, $"{text} {eventType}"));
                        break;

                    case NotificationLogTypes.EmailDeleted:
                        logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, $"{text} {eventType}"));
                        break;

                    case NotificationLogTypes.TextAdded:
                        logs.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, $"{text} {eventType}"));
                        break;

                    case NotificationLogTypes.TextDeleted:
                        logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId, parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, $"{text} {eventType}"));
                        break;
                }
            }
        }
    }
}
