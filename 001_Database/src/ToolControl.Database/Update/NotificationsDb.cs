/*
 * Three writers share a DbConnection and work through the DbAccess helpers. NotificationsDb stores
 * one recipient's settings for a source location as several rows, one for each flag or status per
 * channel. AddRows expands a WcfNotificationUpdate into those rows, and Get folds the rows back by
 * source, employee and group, so a write followed by a read returns the same flags and events.
 * ScheduledReportDb and ReportDb map their objects to column-parameter lists that insert and
 * update share, and ReportDb removes a report's schedules before the report itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Notifications table: who gets an email or text about which statuses at a location
    /// </summary>
    public class NotificationsDb : IDbUpdater<WcfNotification>
    {
        private readonly DbConnection mDbConnection;

        public NotificationsDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Deletes the notifications sent to an employee; returns them, one per source location, marked deleted
        /// </summary>
        public List<WcfNotificationUpdate> DeleteForEmployee(int employeeId, bool useDbIdentity)
        {
            return Delete("DestEmployeeID = @id", employeeId);
        }

        /// <summary>
        /// Deletes the notifications about a location; returns them, one per recipient, marked deleted
        /// </summary>
        public List<WcfNotificationUpdate> DeleteForLocation(int locationId, bool useDbIdentity)
        {
            return Delete("SourceLocationID = @id", locationId);
        }

        /// <summary>
        /// Deletes the notifications a group gets; returns them, one per source location, marked deleted
        /// </summary>
        public List<WcfNotificationUpdate> DeleteForGroup(int groupId, bool useDbIdentity)
        {
            return Delete("DestGroupID = @id", groupId);
        }

        /// <summary>
        /// What one recipient gets about one location, or null when nothing
        /// </summary>
        public WcfNotificationUpdate GetForSourceAndDestination(WcfNotificationUpdate update)
        {
            // Uses the same null-aware match as DeleteForSourceAndDestination. Because Get groups
            // by source and destination, this match yields at most one entry, and FirstOrDefault
            // gives null when no row exists.
            return Get(SOURCE_AND_DESTINATION, SourceAndDestination(update)).FirstOrDefault();
        }

        /// <summary>
        /// Everything sent about a location, one per recipient
        /// </summary>
        public List<WcfNotificationUpdate> GetForSourceLocation(int locationId)
        {
            return Get("SourceLocationID = @id", P("@id", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// Everything an employee gets, one per source location
        /// </summary>
        public List<WcfNotificationUpdate> GetForEmployee(int employeeId)
        {
            return Get("DestEmployeeID = @id", P("@id", SqlDbType.Int, employeeId));
        }

        /// <summary>
        /// Everything a group gets, one per source location
        /// </summary>
        public List<WcfNotificationUpdate> GetForGroup(int groupId)
        {
            return Get("DestGroupID = @id", P("@id", SqlDbType.Int, groupId));
        }

        /// <summary>
        /// Expands the update into rows, first the email rows and then the text rows, each built
        /// from its own flags and events. With every flag false and both event lists empty or null,
        /// no row is written and the recipient gets nothing.
        /// </summary>
        public void Add(WcfNotificationUpdate update)
        {
            AddRows(update, true, update.EmailAllStatuses, update.EmailAlerts, update.EmailEvents);
            AddRows(update, false, update.TextAllStatuses, update.TextAlerts, update.TextEvents);
        }

        /// <summary>
        /// One Notifications row as the service holds it
        /// </summary>
        public void Add(WcfNotification notification)
        {
            // Writes the row exactly as given, without the per-flag expansion that
            // Add(WcfNotificationUpdate) does, so the caller decides StatusID, both flags and both
            // channels.
            NonQuery(mDbConnection, @"INSERT INTO Notifications (SourceLocationID, DestEmployeeID, DestGroupID, StatusID, AllStatuses, Alerts, SendEmail, SendText)
                VALUES (@source, @employee, @group, @status, @all, @alerts, @email, @text)",
                P("@source", SqlDbType.Int, notification.SourceLocationId), P("@employee", SqlDbType.Int, notification.DestEmployeeId),
                P("@group", SqlDbType.Int, notification.DestGroupId), P("@status", SqlDbType.Int, notification.StatusId),
                P("@all", SqlDbType.Bit, notification.AllStatuses), P("@alerts", SqlDbType.Bit, notification.Alerts),
                P("@email", SqlDbType.Bit, notification.SendEmail), P("@text", SqlDbType.Bit, notification.SendText));
        }

        /// <summary>
        /// Replaces what the recipient gets about the location; events left null stay as they were
        /// </summary>
        public void Update(WcfNotificationUpdate update)
        {
            // Read before the delete below removes the rows, so the old event lists can still be
            // carried over.
            var previous = GetForSourceAndDestination(update);
            // Only the event lists are carried over; the four bool flags have no null state and
            // always come from update. When there are no previous rows, previous is null and the
            // list stays null, which AddRows treats as empty.
            update.EmailEvents = update.EmailEvents ?? previous?.EmailEvents;
            update.TextEvents = update.TextEvents ?? previous?.TextEvents;
            // Every row of the pair is deleted before Add, so old flag or status rows cannot
            // survive next to the new ones.
            DeleteForSourceAndDestination(update);
            Add(update);
        }

        public void DeleteForSourceAndDestination(WcfNotificationUpdate update)
        {
            NonQuery(mDbConnection, "DELETE FROM Notifications WHERE " + SOURCE_AND_DESTINATION, SourceAndDestination(update));
        }

        /// <summary>
        /// Coalescing both sides to -1 lets a null destination match a null column, which a plain =
        /// would not. For example, employee 7 with group null matches only rows where
        /// DestEmployeeID is 7 and DestGroupID is null. A stored or passed -1 is treated the same
        /// as null.
        /// </summary>
        private const string SOURCE_AND_DESTINATION = "SourceLocationID = @source AND COALESCE(DestEmployeeID, -1) = COALESCE(@employee, -1) AND COALESCE(DestGroupID, -1) = COALESCE(@group, -1)";

        /// <summary>
        /// Builds the three parameters that SOURCE_AND_DESTINATION names; AddRow reuses them for
        /// the matching columns of its INSERT.
        /// </summary>
        private static DbParameter[] SourceAndDestination(WcfNotificationUpdate update)
        {
            return new[] { P("@source", SqlDbType.Int, update.SourceLocationId), P("@employee", SqlDbType.Int, update.DestEmployeeId), P("@group", SqlDbType.Int, update.DestGroupId) };
        }

        /// <summary>
        /// Example: email, allStatuses true, alerts false and events [A, B] give three rows. One
        /// has AllStatuses set and StatusID null, and each event then gets a row with its status id
        /// and both flags clear.
        /// </summary>
        private void AddRows(WcfNotificationUpdate update, bool email, bool allStatuses, bool alerts, ToolStatuses[] events)
        {
            if (allStatuses)
            {
                AddRow(update, email, null, true, false);
            }
            if (alerts)
            {
                AddRow(update, email, null, false, true);
            }
            foreach (var status in events ?? new ToolStatuses[0])
            {
                AddRow(update, email, (int)status, false, false);
            }
        }

        /// <summary>
        /// Each row belongs to exactly one channel, because SendText is always the opposite of
        /// SendEmail; Get relies on this when it reads only SendEmail.
        /// </summary>
        private void AddRow(WcfNotificationUpdate update, bool email, int? statusId, bool allStatuses, bool alerts)
        {
            NonQuery(mDbConnection, @"INSERT INTO Notifications (SourceLocationID, DestEmployeeID, DestGroupID, StatusID, AllStatuses, Alerts, SendEmail, SendText)
                VALUES (@source, @employee, @group, @status, @all, @alerts, @email, @text)",
                SourceAndDestination(update).Concat(new[] { P("@status", SqlDbType.Int, statusId), P("@all", SqlDbType.Bit, allStatuses),
                    P("@alerts", SqlDbType.Bit, alerts), P("@email", SqlDbType.Bit, email), P("@text", SqlDbType.Bit, !email) }).ToArray());
        }

        private List<WcfNotificationUpdate> Delete(string where, int id)
        {
            var deleted = Get(where, P("@id", SqlDbType.Int, id));
            NonQuery(mDbConnection, $"DELETE FROM Notifications WHERE {where}", P("@id", SqlDbType.Int, id));
            deleted.ForEach(n => n.Delete = true);
            return deleted;
        }

        private List<WcfNotificationUpdate> Get(string where, params DbParameter[] parameters)
        {
            // Only SendEmail is read, since the rows AddRow writes set SendText to its opposite.
            // Null employee, group or status columns come back as null through NullableInt.
            var rows = Read(mDbConnection, $"SELECT SourceLocationID, DestEmployeeID, DestGroupID, StatusID, AllStatuses, Alerts, SendEmail FROM Notifications WHERE {where}",
                dr => (Source: Convert.ToInt32(dr[0]), Employee: NullableInt(dr[1]), Group: NullableInt(dr[2]), Status: NullableInt(dr[3]),
                    All: Convert.ToBoolean(dr[4]), Alerts: Convert.ToBoolean(dr[5]), Email: Convert.ToBoolean(dr[6])),
                parameters);
            // Groups rows into one update per source and destination. A flag is set when any row
            // of its channel has it, and each status row adds its id to that channel's event list.
            // For example, rows (email, all) and (text, status 4) give EmailAllStatuses true,
            // TextEvents [4] and an empty EmailEvents.
            return rows.GroupBy(r => (r.Source, r.Employee, r.Group)).Select(g => new WcfNotificationUpdate
            {
                SourceLocationId = g.Key.Source,
                DestEmployeeId = g.Key.Employee,
                DestGroupId = g.Key.Group,
                EmailAllStatuses = g.Any(r => r.Email && r.All),
                EmailAlerts = g.Any(r => r.Email && r.Alerts),
                TextAllStatuses = g.Any(r => !r.Email && r.All),
                TextAlerts = g.Any(r => !r.Email && r.Alerts),
                EmailEvents = g.Where(r => r.Email && r.Status.HasValue).Select(r => (ToolStatuses)r.Status.Value).ToArray(),
                TextEvents = g.Where(r => !r.Email && r.Status.HasValue).Select(r => (ToolStatuses)r.Status.Value).ToArray(),
            }).ToList();
        }
    }

    /// <summary>
    /// Writes the ScheduledReports table
    /// </summary>
    public class ScheduledReportDb : IDbUpdater<WcfScheduledReport>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public ScheduledReportDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void DeleteForEmployeeId(int employeeId)
        {
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE DestEmployeeID = @id", P("@id", SqlDbType.Int, employeeId));
        }

        public void DeleteForLocationId(int locationId)
        {
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE LocationID = @id", P("@id", SqlDbType.Int, locationId));
        }

        public void DeleteForGroupId(int groupId)
        {
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE DestGroupID = @id", P("@id", SqlDbType.Int, groupId));
        }

        public void Add(WcfScheduledReport report)
        {
            // The id returned by InsertWithId, given the identity flag and the report's current
            // Id, is written back onto report.
            report.Id = InsertWithId(mDbConnection, mUseDbIdentity, "ScheduledReports", Values(report), report.Id);
        }

        public void Update(WcfScheduledReport report)
        {
            // Writes the same columns as Add, through Values, matched on the report's Id.
            DbAccess.Update(mDbConnection, "ScheduledReports", Values(report), "ID = @id", P("@id", SqlDbType.Int, report.Id));
        }

        public void Delete(int id)
        {
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE ID = @id", P("@id", SqlDbType.Int, id));
        }

        /// <summary>
        /// Gives one column-parameter pair per written column, shared by Add and Update so both
        /// touch the same columns. The enum fields are written as ints, and ReportStandardId is
        /// written as int?.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfScheduledReport r)
        {
            return new List<(string, DbParameter)>
            {
                ("LocationID", P("@locationId", SqlDbType.Int, r.LocationId)),
                ("Description", P("@description", SqlDbType.NVarChar, r.Description)),
                ("ReportStandardID", P("@reportStandardId", SqlDbType.Int, (int?)r.ReportStandardId)),
                ("ReportCustomID", P("@reportCustomId", SqlDbType.Int, r.ReportCustomId)),
                ("AttachmentType", P("@attachmentType", SqlDbType.Int, (int)r.AttachmentType)),
                ("DestEmployeeID", P("@destEmployeeId", SqlDbType.Int, r.DestEmployeeId)),
                ("DestGroupID", P("@destGroupId", SqlDbType.Int, r.DestGroupId)),
                ("Language", P("@language", SqlDbType.Int, (int)r.Language)),
                ("DateTimeFormat", P("@dateTimeFormat", SqlDbType.NVarChar, r.DateTimeFormat)),
                ("TimeZoneID", P("@timeZoneId", SqlDbType.NVarChar, r.TimeZoneId)),
                ("TimeOfDayMinutes", P("@timeOfDayMinutes", SqlDbType.Int, r.TimeOfDayMinutes)),
                ("DayOfWeek", P("@dayOfWeek", SqlDbType.Int, r.DayOfWeek)),
                ("DayOfMonth", P("@dayOfMonth", SqlDbType.Int, r.DayOfMonth)),
            };
        }
    }

    /// <summary>
    /// Writes the Reports table
    /// </summary>
    public class ReportDb : IDbUpdaterBulk<WcfReport>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public ReportDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// Deletes the reports an employee owns, with their schedules
        /// </summary>
        public void DeleteForEmployeeID(int employeeId)
        {
            // The schedules go first because their subquery finds the employee's reports through
            // the Reports table, and after the second statement it would match nothing.
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE ReportCustomID IN (SELECT ID FROM Reports WHERE Owner = @id)", P("@id", SqlDbType.Int, employeeId));
            NonQuery(mDbConnection, "DELETE FROM Reports WHERE Owner = @id", P("@id", SqlDbType.Int, employeeId));
        }

        public void Add(WcfReport report)
        {
            // Stores the id from InsertWithId back on report, so Add(List) leaves each item with
            // its id.
            report.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Reports", Values(report), report.Id);
        }

        public void Add(List<WcfReport> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfReport report)
        {
            DbAccess.Update(mDbConnection, "Reports", Values(report), "ID = @id", P("@id", SqlDbType.Int, report.Id));
        }

        /// <summary>
        /// Deletes a report with its schedules
        /// </summary>
        public void Delete(int id)
        {
            // Removes the schedules that point at this report through ReportCustomID before the
            // report row itself.
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE ReportCustomID = @id", P("@id", SqlDbType.Int, id));
            NonQuery(mDbConnection, "DELETE FROM Reports WHERE ID = @id", P("@id", SqlDbType.Int, id));
        }

        /// <summary>
        /// Add and Update share this column list; ReportType is written as its int value.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfReport r)
        {
            return new List<(string, DbParameter)>
            {
                ("Name", P("@name", SqlDbType.NVarChar, r.Name)),
                ("Description", P("@description", SqlDbType.NVarChar, r.Description)),
                ("ReportType", P("@reportType", SqlDbType.Int, (int)r.ReportType)),
                ("Owner", P("@owner", SqlDbType.Int, r.Owner)),
                ("Data", P("@data", SqlDbType.NVarChar, r.Data)),
            };
        }
    }
}
