/*
 * Turns a before-and-after pair of shared records into event log entries.
 * DataChangeLogger.LogChanges holds the common path. A delete yields one deletion and a missing
 * previous record yields one addition. Otherwise each member change found by
 * PropertyChanges.Between becomes one change entry, with hidden members cut to their names and a
 * changed text logged as Name. Most per-type loggers pass their record's delete flag, name and
 * text to it; the group and service parameter loggers build their own entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    /// <summary>
    /// Logs data the site shares: added, deleted, or one event per changed member (a name in a text too);
    /// the hidden members are logged without their values
    /// </summary>
    internal static class DataChangeLogger
    {
        /// <summary>
        /// id and name label each entry; parentLocationId defaults to the root location and is
        /// passed through to every entry.
        /// </summary>
        internal static List<WcfEventLog> LogChanges<T>(T update, T previous, bool delete, LogInfo info, EventLogDataTypes dataType, int id,
            Func<T, string> name, Func<T, WcfCustomText> text = null, int parentLocationId = ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, params string[] hidden)
            where T : class
        {
            var logs = new List<WcfEventLog>();
            if (delete)
            {
                // Deleting something that had no previous record yields an empty list.
                if (previous != null)
                {
                    logs.Add(DataLogBuilder.Deleted(info.LogTime, info.EmployeeId, dataType, id, name(previous), parentLocationId));
                }
                return logs;
            }
            // A new record is logged once by name; its members are not listed.
            if (previous == null)
            {
                logs.Add(DataLogBuilder.Added(info.LogTime, info.EmployeeId, dataType, id, name(update), parentLocationId));
                return logs;
            }
            // With hidden "Data", a change starting "Data:" becomes just "Data", so the log says
            // the member changed without its values.
            var changes = PropertyChanges.Between(previous, update).Select(change => hidden.FirstOrDefault(h => change.StartsWith(h + ":")) ?? change).ToList();
            // The text counts only when the update has one and it differs from the previous text,
            // which may be null; a text that was removed is not logged.
            if (text != null && text(update) != null && !text(update).TextEqual(text(previous)))
            {
                // Logged under the member name "Name", with a null previous text when there was
                // none.
                changes.Add(PropertyChanges.Describe("Name", text(previous)?.ToString(), text(update).ToString()));
            }
            // Yields an empty list when nothing differs.
            logs.AddRange(changes.Select(change => DataLogBuilder.Changed(info.LogTime, info.EmployeeId, dataType, id, change, parentLocationId)));
            return logs;
        }
    }

    public static class CustomTextChangeLogger
    {
        /// <summary>
        /// The languages the text is given in, as "language: text"
        /// </summary>
        public static List<string> LogActiveStrings(WcfCustomText text)
        {
            // Null Texts gives an empty list, and blank translations are left out. Example: en
            // "Drill" and de "" give just "en: Drill".
            return (text.Texts ?? new Dictionary<string, string>()).Where(t => !string.IsNullOrWhiteSpace(t.Value)).Select(t => $"{t.Key}: {t.Value}").ToList();
        }
    }

    public static class CertificationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfCertification update, WcfCertification previous, LogInfo info)
        {
            return DataChangeLogger.LogChanges(update, previous, update.Delete, info, EventLogDataTypes.Certifications, update.Id, c => c.DisplayName, c => c.CustomText);
        }
    }

    public static class UnitChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfUnit update, WcfUnit previous, LogInfo info)
        {
            return DataChangeLogger.LogChanges(update, previous, update.Delete, info, EventLogDataTypes.Units, update.Id, u => u.DisplayName, u => u.CustomText);
        }
    }

    public static class MaintenanceTypeChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfMaintenanceType update, WcfMaintenanceType previous, LogInfo info)
        {
            // The name comes from the custom text and is null when there is none.
            return DataChangeLogger.LogChanges(update, previous, update.Delete, info, EventLogDataTypes.MaintenanceTypes, update.Id, m => m.CustomText?.ToString(), m => m.CustomText);
        }
    }

    public static class ShiftChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfShift update, WcfShift previous, LogInfo info)
        {
            // Shifts have no text, so only the name and member changes are used.
            return DataChangeLogger.LogChanges(update, previous, update.Delete, info, EventLogDataTypes.Shifts, update.Id, s => s.Name);
        }
    }

    public static class LocalFileServerChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfLocalFileServer update, WcfLocalFileServer previous, LogInfo info)
        {
            return DataChangeLogger.LogChanges(update, previous, update.Delete, info, EventLogDataTypes.LocalFileServers, update.Id, l => l.ServerPath);
        }
    }

    public static class StatusTypeChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfStatusType update, WcfStatusType previous, LogInfo info)
        {
            // Passes false for delete. The common path compares only NameText, so AbbrevText is
            // checked below in the same way.
            var logs = DataChangeLogger.LogChanges(update, previous, false, info, EventLogDataTypes.StatusTypes, update.Id, s => s.DisplayName, s => s.NameText);
            // Added only when a previous record exists and the new abbreviation is set and
            // differs.
            if (previous != null && update.AbbrevText != null && !update.AbbrevText.TextEqual(previous.AbbrevText))
            {
                logs.Add(DataLogBuilder.Changed(info.LogTime, info.EmployeeId, EventLogDataTypes.StatusTypes, update.Id,
                    PropertyChanges.Describe(nameof(WcfStatusType.AbbrevText), previous.AbbrevText?.ToString(), update.AbbrevText.ToString())));
            }
            return logs;
        }
    }

    public static class ReportChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfReport update, WcfReport previous, LogInfo info)
        {
            // The report's Data member is logged by name only.
            return DataChangeLogger.LogChanges(update, previous, update.Delete, info, EventLogDataTypes.Reports, update.Id, r => r.Name, hidden: nameof(WcfReport.Data));
        }
    }

    public static class ScheduledReportChangeLogger
    {
        /// <summary>
        /// Logged under the location given (the parent of the location the schedule is for)
        /// </summary>
        public static List<WcfEventLog> LogChanges(WcfScheduledReport update, WcfScheduledReport previous, int locationId, LogInfo info)
        {
            return DataChangeLogger.LogChanges(update, previous, update.Delete, info, EventLogDataTypes.ScheduledReports, update.Id, r => r.Description, parentLocationId: locationId);
        }
    }

    public static class CustomizationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfCustomizationUpdate update, WcfCustomization previous, LogInfo info)
        {
            // The update wraps the customization, whose id is ID; SerializedData is logged by name
            // only.
            return DataChangeLogger.LogChanges(update.Customization, previous, update.Delete, info, EventLogDataTypes.Customizations, update.Customization.ID, c => c.Name,
                hidden: nameof(WcfCustomization.SerializedData));
        }
    }

    public static class GroupChangeLogger
    {
        public static List<WcfEventLog> LogChanges(WcfGroup update, WcfGroup previous, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (previous == null)
            {
                logs.Add(GroupLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, update.Name));
                return logs;
            }
            // Deactivating logs only that event; other members changed in the same update are not
            // listed.
            if (update.Deactivated && !previous.Deactivated)
            {
                logs.Add(GroupLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
                return logs;
            }
            if (!update.Deactivated && previous.Deactivated)
            {
                logs.Add(GroupLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
            }
            // The Deactivated member is filtered out because the reactivation above already
            // records it; when neither state changed, only member changes are listed.
            logs.AddRange(PropertyChanges.Between(previous, update).Where(change => !change.StartsWith(nameof(WcfGroup.Deactivated) + ":"))
                .Select(change => GroupLogBuilder.Changed(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, change)));
            return logs;
        }
    }

    public static class ServiceParametersChangeLogger
    {
        /// <summary>
        /// One event per setting the update changes (parts left null change nothing); the password and login are not shown
        /// </summary>
        public static List<WcfEventLog> LogChanges(WcfServiceParameters update, string smtpPassword, WcfServiceParameters previous, LogInfo info)
        {
            var changes = new List<string>();
            // Of the authentication members, only Mode and EmployeeId are kept. A missing previous
            // part is compared against a new default instance.
            if (update.AuthenticationParams != null)
            {
                changes.AddRange(PropertyChanges.Between(previous?.AuthenticationParams ?? new AuthenticationParameters(), update.AuthenticationParams)
                    .Where(change => change.StartsWith(nameof(AuthenticationParameters.Mode) + ":") || change.StartsWith(nameof(AuthenticationParameters.EmployeeId) + ":")));
            }
            if (update.SmtpParams != null)
            {
                changes.AddRange(PropertyChanges.Between(previous?.SmtpParams ?? new SmtpParameters(), update.SmtpParams));
            }
            if (smtpPassword != null)
            {
                // Only the setting's name is logged, never the password.
                changes.Add(ParameterNamesService.SmtpPassword.ToString());
            }
            // Top-level changes whose text ends with the empty symbol as the new value are
            // dropped.
            changes.AddRange(PropertyChanges.Between(previous ?? new WcfServiceParameters(), update)
                .Where(change => !change.EndsWith("-> " + ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL)));
            // Every change, whichever part it came from, becomes one service parameter entry.
            return changes.Select(change => ServiceParametersLogBuilder.Changed(info.LogTime, info.EmployeeId, change)).ToList();
        }
    }
}
