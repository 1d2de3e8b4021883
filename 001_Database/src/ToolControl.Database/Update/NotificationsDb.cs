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
    public class NotificationsDb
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

        private List<WcfNotificationUpdate> Delete(string where, int id)
        {
            var rows = Read(mDbConnection, $"SELECT SourceLocationID, DestEmployeeID, DestGroupID, StatusID, AllStatuses, Alerts, SendEmail FROM Notifications WHERE {where}",
                dr => (Source: Convert.ToInt32(dr[0]), Employee: NullableInt(dr[1]), Group: NullableInt(dr[2]), Status: NullableInt(dr[3]),
                    All: Convert.ToBoolean(dr[4]), Alerts: Convert.ToBoolean(dr[5]), Email: Convert.ToBoolean(dr[6])),
                P("@id", SqlDbType.Int, id));
            NonQuery(mDbConnection, $"DELETE FROM Notifications WHERE {where}", P("@id", SqlDbType.Int, id));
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
                Delete = true,
            }).ToList();
        }
    }

    /// <summary>
    /// Writes the ScheduledReports table
    /// </summary>
    public class ScheduledReportDb
    {
        private readonly DbConnection mDbConnection;

        public ScheduledReportDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
        }

        public void DeleteForEmployeeId(int employeeId)
        {
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE DestEmployeeID = @id", P("@id", SqlDbType.Int, employeeId));
        }

        public void DeleteForLocationId(int locationId)
        {
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE LocationID = @id", P("@id", SqlDbType.Int, locationId));
        }
    }

    /// <summary>
    /// Writes the Reports table
    /// </summary>
    public class ReportDb
    {
        private readonly DbConnection mDbConnection;

        public ReportDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Deletes the reports an employee owns, with their schedules
        /// </summary>
        public void DeleteForEmployeeID(int employeeId)
        {
            NonQuery(mDbConnection, "DELETE FROM ScheduledReports WHERE ReportCustomID IN (SELECT ID FROM Reports WHERE Owner = @id)", P("@id", SqlDbType.Int, employeeId));
            NonQuery(mDbConnection, "DELETE FROM Reports WHERE Owner = @id", P("@id", SqlDbType.Int, employeeId));
        }
    }
}
