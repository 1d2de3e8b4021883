/*
 * Maps employee and group objects to rows of the Employees, Badges and Groups tables, and reads
 * employees back by id, badge or location. Adding or updating an employee first writes its
 * Employees row from the shared column list in Values. It then rewrites all of that employee's
 * Badges rows from the object, so the id must be settled before badges are written. Location
 * queries walk LocationsClosure, upward from a location for profiles and downward from it for home
 * locations. When built with a LogInfo, the home-location migrations also return one change event
 * per moved employee or group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Employees table and the employee's badges (Badges table)
    /// </summary>
    public class EmployeeDb : IDbUpdaterBulk<WcfEmployee>
    {
        /// <summary>
        /// Shared by every query and write of this instance; the class itself never opens or closes
        /// it.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Handed to InsertWithId on each add; the LogInfo constructor always sets it to true.
        /// </summary>
        private readonly bool mUseDbIdentity;
        /// <summary>
        /// Null when built from a bare connection; MigrateEmployeeHomeLocations then still moves
        /// employees but returns no events.
        /// </summary>
        private readonly LogInfo mLogInfo;

        public EmployeeDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public EmployeeDb(LogInfo logInfo)
            : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public WcfEmployee GetById(int employeeId)
        {
            // A new getter is made per call; GetByBadge and GetEmployeeForLocation end here once
            // their own query has found the employee id.
            return new WcfEmployeeGetter(mDbConnection).GetByPrimaryKey(employeeId);
        }

        /// <summary>
        /// The active employee holding the badge (a temporary badge until its end time), null when none does
        /// </summary>
        public WcfEmployee GetByBadge(string badge)
        {
            // A badge never counts for a deactivated employee, and a temporary badge counts only
            // while its EndTime is null or later than now. For example, a temporary badge that
            // ended an hour ago matches nothing, and the method returns null. EndTime is compared
            // with DateTime.UtcNow, so end times in Badges are read as UTC.
            var employeeId = NullableInt(Scalar(mDbConnection, @"SELECT b.EmployeeId FROM Badges b INNER JOIN Employees e ON e.ID = b.EmployeeId
                WHERE b.Badge = @badge AND e.Deactivated = 0 AND (b.Temporary = 0 OR b.EndTime IS NULL OR b.EndTime > @now)",
                P("@badge", SqlDbType.NVarChar, badge), P("@now", SqlDbType.DateTime, DateTime.UtcNow)));
            return employeeId.HasValue ? GetById(employeeId.Value) : null;
        }

        /// <summary>
        /// The active employees holding a profile, own or through a group, at the location or above it, by name
        /// </summary>
        public List<NameId> GetEmployeesNameIdWithProfileForLocation(int locationId)
        {
            // UNION merges the directly held and group-held id sets, so an employee who holds a
            // profile both ways appears once. A profile counts at any location that
            // LocationsClosure pairs with @location as its ancestor.
            return Read(mDbConnection, @"SELECT e.ID, e.DisplayName FROM Employees e WHERE e.Deactivated = 0 AND e.ID IN
                    (SELECT elp.EmployeeId FROM Employees_Locations_Profiles elp INNER JOIN LocationsClosure lc ON lc.Ancestor = elp.LocationId WHERE lc.Descendant = @location
                    UNION SELECT eg.EmployeeId FROM Employees_Groups eg INNER JOIN Groups_Locations_Profiles glp ON glp.GroupId = eg.GroupId
                        INNER JOIN LocationsClosure lc ON lc.Ancestor = glp.LocationId WHERE lc.Descendant = @location)
                ORDER BY e.DisplayName", dr => new NameId(Convert.ToInt32(dr[0]), Convert.ToString(dr[1])), P("@location", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// The employees, active or not, homed at the location or below it
        /// </summary>
        public List<WcfEmployee> GetEmployeesForLocation(int locationId)
        {
            // Walks the closure the opposite way from the profile query: @location is the ancestor
            // and each home location a descendant. The ids are then loaded in one
            // FilterByPrimaryKeys call.
            var ids = Read(mDbConnection, @"SELECT e.ID FROM Employees e INNER JOIN LocationsClosure lc ON lc.Descendant = e.HomeLocationID
                WHERE lc.Ancestor = @location", dr => Convert.ToInt32(dr[0]), P("@location", SqlDbType.Int, locationId));
            return new WcfEmployeeGetter(mDbConnection).FilterByPrimaryKeys(ids);
        }

        /// <summary>
        /// The employee when homed at the location or below it, else null
        /// </summary>
        public WcfEmployee GetEmployeeForLocation(int employeeId, int locationId)
        {
            // Counts the matching rows instead of loading the employee, so the full employee is
            // read only when the count is above zero.
            var homed = Scalar(mDbConnection, @"SELECT COUNT(*) FROM Employees e INNER JOIN LocationsClosure lc ON lc.Descendant = e.HomeLocationID
                WHERE lc.Ancestor = @location AND e.ID = @employee", P("@location", SqlDbType.Int, locationId), P("@employee", SqlDbType.Int, employeeId));
            return Convert.ToInt32(homed) > 0 ? GetById(employeeId) : null;
        }

        public void Add(WcfEmployee employee)
        {
            // The same column list serves Update, so a column added in Values is written by both.
            var values = Values(employee);
            // The id returned by InsertWithId is put back on the object before WriteBadges, which
            // keys every badge row on employee.Id.
            employee.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Employees", values, employee.Id);
            WriteBadges(employee);
        }

        public void Add(List<WcfEmployee> items)
        {
            // Each item goes through the single-item Add, so every employee gets its own insert
            // and badge rewrite, in list order.
            items.ForEach(Add);
        }

        public void Update(WcfEmployee employee)
        {
            // Every column is rewritten from the object; name fields left null become empty text
            // rather than keeping the stored value.
            DbAccess.Update(mDbConnection, "Employees", Values(employee), "ID = @id", P("@id", SqlDbType.Int, employee.Id));
            // Badges are replaced even when unchanged, so an object with no Badge and no
            // TemporaryBadge leaves the employee with no badge rows.
            WriteBadges(employee);
        }

        /// <summary>
        /// Deactivates the employee; a deactivated employee has no badges
        /// </summary>
        public void Deactivate(WcfEmployee employee)
        {
            // The Employees row is kept with only its flag set, while the badge rows are deleted,
            // so no Badges row points at this employee afterward.
            NonQuery(mDbConnection, "UPDATE Employees SET Deactivated = 1 WHERE ID = @id", P("@id", SqlDbType.Int, employee.Id));
            NonQuery(mDbConnection, "DELETE FROM Badges WHERE EmployeeId = @id", P("@id", SqlDbType.Int, employee.Id));
        }

        public void ClearBadgesNotAssignedToUser(int employeeId, string badge, string temporaryBadge)
        {
            // Takes both strings away from every other employee, so after this employee's badges
            // are written each string is held by employeeId alone. Example: if employee 7 holds
            // "A1" and employee 3 is saved with "A1", employee 7's "A1" row is deleted.
            NonQuery(mDbConnection, "DELETE FROM Badges WHERE (Badge = @badge OR Badge = @temporaryBadge) AND EmployeeId <> @id",
                P("@badge", SqlDbType.NVarChar, badge), P("@temporaryBadge", SqlDbType.NVarChar, temporaryBadge), P("@id", SqlDbType.Int, employeeId));
        }

        public void ClearUniqueFieldsNotAssignedToUser(int employeeId, string customerId, string userName)
        {
            // Other employees holding the same CustomerID, or in the second statement the same
            // UserName, have only that field set to NULL; their rows otherwise stay.
            NonQuery(mDbConnection, "UPDATE Employees SET CustomerID = NULL WHERE CustomerID = @customerId AND ID <> @id",
                P("@customerId", SqlDbType.NVarChar, customerId), P("@id", SqlDbType.Int, employeeId));
            NonQuery(mDbConnection, "UPDATE Employees SET UserName = NULL WHERE UserName = @userName AND ID <> @id",
                P("@userName", SqlDbType.NVarChar, userName), P("@id", SqlDbType.Int, employeeId));
        }

        /// <summary>
        /// Moves the employees at home in a location to another; logged when made with a LogInfo
        /// </summary>
        public List<WcfEventLog> MigrateEmployeeHomeLocations(int fromLocationId, int toLocationId)
        {
            // The ids are read before the update, because afterward no row matches HomeLocationID
            // = @from; this list drives the events.
            var moved = Read(mDbConnection, "SELECT ID FROM Employees WHERE HomeLocationID = @from", dr => Convert.ToInt32(dr[0]), P("@from", SqlDbType.Int, fromLocationId));
            NonQuery(mDbConnection, "UPDATE Employees SET HomeLocationID = @to WHERE HomeLocationID = @from",
                P("@to", SqlDbType.Int, toLocationId), P("@from", SqlDbType.Int, fromLocationId));
            // Each event is placed at toLocationId and describes HomeLocationId going from the old
            // location to the new one.
            return mLogInfo == null
                ? new List<WcfEventLog>()
                : moved.Select(id => EmployeeLogBuilder.Changed(mLogInfo.LogTime, mLogInfo.EmployeeId, id, toLocationId,
                    ChangeLogging.PropertyChanges.Describe("HomeLocationId", fromLocationId, toLocationId))).ToList();
        }

        private void WriteBadges(WcfEmployee employee)
        {
            // Deletes first, then inserts at most one permanent row (Temporary 0, no end time) and
            // at most one temporary row, so the table mirrors the object.
            NonQuery(mDbConnection, "DELETE FROM Badges WHERE EmployeeId = @id", P("@id", SqlDbType.Int, employee.Id));
            if (!string.IsNullOrEmpty(employee.Badge))
            {
                NonQuery(mDbConnection, "INSERT INTO Badges (EmployeeId, Temporary, Badge, EndTime) VALUES (@id, 0, @badge, NULL)",
                    P("@id", SqlDbType.Int, employee.Id), P("@badge", SqlDbType.NVarChar, employee.Badge));
            }
            // The null-conditional skips the temporary row both when TemporaryBadge is null and
            // when its Badge is null or empty.
            if (!string.IsNullOrEmpty(employee.TemporaryBadge?.Badge))
            {
                NonQuery(mDbConnection, "INSERT INTO Badges (EmployeeId, Temporary, Badge, EndTime) VALUES (@id, 1, @badge, @endTime)",
                    P("@id", SqlDbType.Int, employee.Id), P("@badge", SqlDbType.NVarChar, employee.TemporaryBadge.Badge),
                    P("@endTime", SqlDbType.DateTime, employee.TemporaryBadge.EndTime));
            }
        }

        /// <summary>
        /// Gives one (column, parameter) pair per Employees column, used by both Add and Update.
        /// The five name fields turn null into empty text; the other values pass through unchanged.
        /// Language is cast to a nullable int, so its enum value is stored as a number.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfEmployee e)
        {
            return new List<(string, DbParameter)>
            {
                ("Deactivated", P("@deactivated", SqlDbType.Bit, e.Deactivated)),
                ("LastName", P("@lastName", SqlDbType.NVarChar, e.LastName ?? string.Empty)),
                ("FirstName", P("@firstName", SqlDbType.NVarChar, e.FirstName ?? string.Empty)),
                ("MiddleInitial", P("@middleInitial", SqlDbType.NVarChar, e.MiddleInitial ?? string.Empty)),
                ("Title", P("@title", SqlDbType.NVarChar, e.Title ?? string.Empty)),
                ("DisplayName", P("@displayName", SqlDbType.NVarChar, e.DisplayName ?? string.Empty)),
                ("CustomerID", P("@customerId", SqlDbType.NVarChar, e.CustomerId)),
                ("UserName", P("@userName", SqlDbType.NVarChar, e.UserName)),
                ("HomeLocationID", P("@homeLocationId", SqlDbType.Int, e.HomeLocationId)),
                ("ShiftID", P("@shiftId", SqlDbType.Int, e.ShiftId)),
                ("ImageUpdated", P("@imageUpdated", SqlDbType.DateTime, e.ImageUpdated)),
                ("Email", P("@email", SqlDbType.NVarChar, e.Email)),
                ("CellPhone", P("@cellPhone", SqlDbType.NVarChar, e.CellPhone)),
                ("Carrier", P("@carrier", SqlDbType.Int, e.Carrier)),
                ("Language", P("@language", SqlDbType.Int, (int?)e.Language)),
            };
        }
    }

    /// <summary>
    /// Writes the Groups table
    /// </summary>
    public class GroupDb : IDbUpdaterBulk<WcfGroup>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        /// <summary>
        /// Null unless built from a LogInfo; only then does MigrateGroupHomeLocations return
        /// events.
        /// </summary>
        private readonly LogInfo mLogInfo;

        /// <summary>
        /// Unlike in EmployeeDb, the identity flag has no default here.
        /// </summary>
        public GroupDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public GroupDb(LogInfo logInfo)
            : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public void Add(WcfGroup group)
        {
            // Groups have no badge rows, so adding is only the insert, with the returned id
            // written back onto the object.
            group.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Groups", Values(group), group.Id);
        }

        public void Add(List<WcfGroup> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfGroup group)
        {
            DbAccess.Update(mDbConnection, "Groups", Values(group), "ID = @id", P("@id", SqlDbType.Int, group.Id));
        }

        /// <summary>
        /// Another group holding the name (a copy the service has since renamed) gets a stand-in name, "#" and its id, until its own update comes
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToGroup(int groupId, string name)
        {
            // DalFactory.CONCAT supplies the SQL that joins '#' and ID. Example: saving group 5 as
            // "Tools" while group 12 is still named "Tools" renames group 12 to "#12".
            NonQuery(mDbConnection, $"UPDATE Groups SET Name = {DalFactory.CONCAT("'#'", "ID")} WHERE Name = @name AND ID <> @id",
                P("@name", SqlDbType.NVarChar, name), P("@id", SqlDbType.Int, groupId));
        }

        /// <summary>
        /// Shared by Add and Update; unlike employee names, the group name is not defaulted to
        /// empty text.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfGroup g)
        {
            return new List<(string, DbParameter)>
            {
                ("Deactivated", P("@deactivated", SqlDbType.Bit, g.Deactivated)),
                ("Name", P("@name", SqlDbType.NVarChar, g.Name)),
                ("HomeLocationID", P("@homeLocationId", SqlDbType.Int, g.HomeLocationId)),
            };
        }

        /// <summary>
        /// Moves the groups at home in a location to another; logged when made with a LogInfo
        /// </summary>
        public List<WcfEventLog> MigrateGroupHomeLocations(int fromLocationId, int toLocationId)
        {
            // Read before the update, as in the employee migration, because the update empties the
            // set of matching rows.
            var moved = Read(mDbConnection, "SELECT ID FROM Groups WHERE HomeLocationID = @from", dr => Convert.ToInt32(dr[0]), P("@from", SqlDbType.Int, fromLocationId));
            NonQuery(mDbConnection, "UPDATE Groups SET HomeLocationID = @to WHERE HomeLocationID = @from",
                P("@to", SqlDbType.Int, toLocationId), P("@from", SqlDbType.Int, fromLocationId));
            // Events are placed at toLocationId; without a LogInfo the move still happens and the
            // list is empty.
            return mLogInfo == null
                ? new List<WcfEventLog>()
                : moved.Select(id => GroupLogBuilder.Changed(mLogInfo.LogTime, mLogInfo.EmployeeId, id, toLocationId,
                    ChangeLogging.PropertyChanges.Describe("HomeLocationId", fromLocationId, toLocationId))).ToList();
        }
    }
}
