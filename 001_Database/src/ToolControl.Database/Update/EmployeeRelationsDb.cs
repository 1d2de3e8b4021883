/*
 * Persists employee-side data: password access rows, PIN hashes, tokens, and the relation tables
 * that tie employees and groups to groups, certifications, location profiles and audit types.
 * Relation writes go through RelationTable: Insert loads rows in bulk, and Replace sets all rows
 * for one key and returns the rows it added and removed. When a class was built with a LogInfo,
 * those rows become change events on the employee, group or location. The picker methods join
 * LocationsClosure, the granter's held profiles and ProfilesGranting to build display objects
 * whose profile lists start with a "none" entry of id -1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Getters;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the EmployeeAccess table (service): the admin client password of an employee
    /// </summary>
    public class EmployeeAccessDb
    {
        private readonly DbConnection mDbConnection;

        public EmployeeAccessDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public WcfEmployeeAccess GetById(int employeeId)
        {
            // SELECT * is read by column name, so column order does not matter. The two dates map
            // DBNull to null, and FirstOrDefault yields null when the employee has no access row.
            return Read(mDbConnection, "SELECT * FROM EmployeeAccess WHERE EmployeeID = @id", dr => new WcfEmployeeAccess
            {
                EmployeeId = Convert.ToInt32(dr["EmployeeID"]),
                PwHash = dr["PwHash"] as string,
                PwSalt = dr["PwSalt"] as string,
                NumFailedLogins = Convert.ToInt32(dr["NumFailedLogins"]),
                LastLogin = dr["LastLogin"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["LastLogin"]),
                LastPwChange = dr["LastPwChange"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["LastPwChange"]),
                ForcePwChange = Convert.ToBoolean(dr["ForcePwChange"]),
            }, P("@id", SqlDbType.Int, employeeId)).FirstOrDefault();
        }

        public void Add(WcfEmployeeAccess access)
        {
            // Add and Update share Parameters, which binds all seven columns under the names both
            // statements use.
            NonQuery(mDbConnection, @"INSERT INTO EmployeeAccess (EmployeeID, PwHash, PwSalt, NumFailedLogins, LastLogin, LastPwChange, ForcePwChange)
                VALUES (@id, @pwHash, @pwSalt, @numFailedLogins, @lastLogin, @lastPwChange, @forcePwChange)", Parameters(access));
        }

        public void Update(WcfEmployeeAccess access)
        {
            // The row is found by @id and every other column is overwritten; nothing is inserted
            // when the employee has no row.
            NonQuery(mDbConnection, @"UPDATE EmployeeAccess SET PwHash = @pwHash, PwSalt = @pwSalt, NumFailedLogins = @numFailedLogins, LastLogin = @lastLogin,
                LastPwChange = @lastPwChange, ForcePwChange = @forcePwChange WHERE EmployeeID = @id", Parameters(access));
        }

        public void Delete(int employeeId)
        {
            NonQuery(mDbConnection, "DELETE FROM EmployeeAccess WHERE EmployeeID = @id", P("@id", SqlDbType.Int, employeeId));
        }

        /// <summary>
        /// Hash and salt are bound as VarChar rather than NVarChar; the nullable dates are passed
        /// to P as they are.
        /// </summary>
        private static DbParameter[] Parameters(WcfEmployeeAccess a)
        {
            return new[]
            {
                P("@id", SqlDbType.Int, a.EmployeeId), P("@pwHash", SqlDbType.VarChar, a.PwHash), P("@pwSalt", SqlDbType.VarChar, a.PwSalt),
                P("@numFailedLogins", SqlDbType.Int, a.NumFailedLogins), P("@lastLogin", SqlDbType.DateTime, a.LastLogin),
                P("@lastPwChange", SqlDbType.DateTime, a.LastPwChange), P("@forcePwChange", SqlDbType.Bit, a.ForcePwChange),
            };
        }
    }

    /// <summary>
    /// Writes the EmployeePins table: the hash and salt of an employee's PIN
    /// </summary>
    public class EmployeePinsDb : IDbUpdaterBulk<WcfEmployeePin>
    {
        private readonly DbConnection mDbConnection;

        public EmployeePinsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfEmployeePin pin)
        {
            NonQuery(mDbConnection, "INSERT INTO EmployeePins (EmployeeId, Hash, Salt) VALUES (@id, @hash, @salt)",
                P("@id", SqlDbType.Int, pin.EmployeeId), P("@hash", SqlDbType.VarChar, pin.Hash), P("@salt", SqlDbType.VarChar, pin.Salt));
        }

        public void Add(List<WcfEmployeePin> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfEmployeePin pin)
        {
            // Only hash and salt change; when no row has this EmployeeId, nothing is written.
            NonQuery(mDbConnection, "UPDATE EmployeePins SET Hash = @hash, Salt = @salt WHERE EmployeeId = @id",
                P("@hash", SqlDbType.VarChar, pin.Hash), P("@salt", SqlDbType.VarChar, pin.Salt), P("@id", SqlDbType.Int, pin.EmployeeId));
        }

        public void Delete(int employeeId)
        {
            NonQuery(mDbConnection, "DELETE FROM EmployeePins WHERE EmployeeId = @id", P("@id", SqlDbType.Int, employeeId));
        }
    }

    /// <summary>
    /// Writes the EmployeeTokens table (service)
    /// </summary>
    public class EmployeeTokensDb
    {
        private readonly DbConnection mDbConnection;

        public EmployeeTokensDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public WcfEmployeeToken GetByEmployeeId(int employeeId)
        {
            // ReadToken reads by position, so every select that feeds it must list EmployeeID,
            // IssuedAt, NotBefore and Expires in that order. Null is returned when the employee
            // has no token.
            return Read(mDbConnection, "SELECT EmployeeID, IssuedAt, NotBefore, Expires FROM EmployeeTokens WHERE EmployeeID = @id", ReadToken,
                P("@id", SqlDbType.Int, employeeId)).FirstOrDefault();
        }

        public List<WcfEmployeeToken> GetListOfAll()
        {
            return Read(mDbConnection, "SELECT EmployeeID, IssuedAt, NotBefore, Expires FROM EmployeeTokens", ReadToken);
        }

        public void Add(WcfEmployeeToken token)
        {
            NonQuery(mDbConnection, "INSERT INTO EmployeeTokens (EmployeeID, IssuedAt, NotBefore, Expires) VALUES (@id, @issuedAt, @notBefore, @expires)", Parameters(token));
        }

        public void Update(WcfEmployeeToken token)
        {
            NonQuery(mDbConnection, "UPDATE EmployeeTokens SET IssuedAt = @issuedAt, NotBefore = @notBefore, Expires = @expires WHERE EmployeeID = @id", Parameters(token));
        }

        public void Delete(int employeeId)
        {
            NonQuery(mDbConnection, "DELETE FROM EmployeeTokens WHERE EmployeeID = @id", P("@id", SqlDbType.Int, employeeId));
        }

        /// <summary>
        /// The three times travel as BigInt from long values; nothing here turns them into dates.
        /// </summary>
        private static DbParameter[] Parameters(WcfEmployeeToken t)
        {
            return new[]
            {
                P("@id", SqlDbType.Int, t.EmployeeId), P("@issuedAt", SqlDbType.BigInt, t.IssuedAt),
                P("@notBefore", SqlDbType.BigInt, t.NotBefore), P("@expires", SqlDbType.BigInt, t.Expires),
            };
        }

        private static WcfEmployeeToken ReadToken(DbDataReader dr)
        {
            return new WcfEmployeeToken
            {
                EmployeeId = Convert.ToInt32(dr[0]), IssuedAt = Convert.ToInt64(dr[1]), NotBefore = Convert.ToInt64(dr[2]), Expires = Convert.ToInt64(dr[3]),
            };
        }
    }

    /// <summary>
    /// Writes the EmployeeCertifications table
    /// </summary>
    public class EmployeeCertificationsDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public EmployeeCertificationsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfIdRelation> items)
        {
            // Each relation becomes one row: Id1 goes to EmployeeId and Id2 to CertificationId,
            // following the order of the column names.
            RelationTable.Insert(mDbConnection, "EmployeeCertifications", new[] { "EmployeeId", "CertificationId" }, items.Select(r => new[] { r.Id1, r.Id2 }));
        }

        public void UpdateCertificationsForEmployee(int employeeId, List<int> certificationIds)
        {
            // Makes the employee's certification rows equal the list; the added and removed rows
            // that Replace returns are not used, so nothing is logged.
            RelationTable.Replace(mDbConnection, "EmployeeCertifications", "EmployeeId", employeeId, new[] { "CertificationId" }, certificationIds.Select(c => new[] { c }));
        }

        public void DeleteAllForCertificationId(int certificationId)
        {
            // Removes the certification from every employee at once.
            NonQuery(mDbConnection, "DELETE FROM EmployeeCertifications WHERE CertificationId = @id", P("@id", SqlDbType.Int, certificationId));
        }
    }

    /// <summary>
    /// Writes the Employees_Groups table; made with a LogInfo, it logs what it changes
    /// </summary>
    public class EmployeesGroupsDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Null for the connection constructor; EmployeeChanges then returns no events, though the
        /// relation writes still happen.
        /// </summary>
        private readonly LogInfo mLogInfo;

        public EmployeesGroupsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfIdRelation> items)
        {
            RelationTable.Insert(mDbConnection, "Employees_Groups", new[] { "EmployeeId", "GroupId" }, items.Select(r => new[] { r.Id1, r.Id2 }));
        }

        public EmployeesGroupsDb(LogInfo logInfo)
            : this(logInfo.DbConnection)
        {
            mLogInfo = logInfo;
        }

        public List<WcfEventLog> UpdateGroupsForEmployee(int employeeId, List<int> groupIds)
        {
            // Replace is keyed on the employee, so each changed row holds only the GroupId column
            // and row[0] is a group id. For example, an added row [7] gives the event "Group 7
            // added".
            var changes = RelationTable.Replace(mDbConnection, "Employees_Groups", "EmployeeId", employeeId, new[] { "GroupId" }, groupIds.Select(g => new[] { g }));
            return EmployeeChanges(mDbConnection, mLogInfo, employeeId, changes, row => $"Group {row[0]}");
        }

        /// <summary>
        /// Replaces the members of a group; logged on each employee that joins or leaves
        /// </summary>
        public List<WcfEventLog> UpdateEmployeesForGroup(int groupId, List<int> employeeIds)
        {
            // Replace is keyed on the group, so each changed row holds an employee id. Each such
            // employee is passed to EmployeeChanges as a one-row change of this group, added or
            // removed, so the event lands on that employee and its home location. Example:
            // employee 5 joining and employee 8 leaving group 9 give "Group 9 added" on 5 and
            // "Group 9 removed" on 8, with joins listed first.
            var changes = RelationTable.Replace(mDbConnection, "Employees_Groups", "GroupId", groupId, new[] { "EmployeeId" }, employeeIds.Select(e => new[] { e }));
            var group = new List<int[]> { new[] { groupId } };
            var none = new List<int[]>();
            return changes.Added.SelectMany(row => EmployeeChanges(mDbConnection, mLogInfo, row[0], (group, none), g => $"Group {g[0]}"))
                .Concat(changes.Removed.SelectMany(row => EmployeeChanges(mDbConnection, mLogInfo, row[0], (none, group), g => $"Group {g[0]}")))
                .ToList();
        }

        /// <summary>
        /// Every active employee and whether it is in the group; visible when the viewing employee may see employees at its home location
        /// </summary>
        public List<ObjectIsMemberDisplay> GetEmployeeMembersWithDisplayForGroup(int groupId, int viewingEmployeeId, bool canUpdate, Action membershipChanged = null)
        {
            // A set, so each employee's membership test is one lookup instead of a list scan.
            var members = new HashSet<int>(Read(mDbConnection, "SELECT EmployeeId FROM Employees_Groups WHERE GroupId = @id", dr => Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, groupId)));
            // The viewer's permission is checked once per distinct home location, through the
            // cache that PermissionAtLocation builds.
            var canView = PermissionAtLocation(viewingEmployeeId, Permissions.EmployeeInfoView);
            // canUpdate and membershipChanged are the same for every row; only membership and
            // visibility differ between rows.
            return new WcfEmployeeGetter(mDbConnection).GetAll().Where(e => !e.Deactivated)
                .Select(e => new ObjectIsMemberDisplay(e.Id, e.DisplayName, members.Contains(e.Id), canView(e.HomeLocationId), canUpdate, membershipChanged)).ToList();
        }

        /// <summary>
        /// Every active group and whether the employee is in it; visible when the viewing employee may see groups at its home location,
        /// changeable when they may change its members there
        /// </summary>
        public List<ObjectIsMemberDisplay> GetGroupMembersWithDisplayForEmployee(int employeeId, int viewingEmployeeId, Action membershipChanged = null)
        {
            var groups = new HashSet<int>(Read(mDbConnection, "SELECT GroupId FROM Employees_Groups WHERE EmployeeId = @id", dr => Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, employeeId)));
            var canView = PermissionAtLocation(viewingEmployeeId, Permissions.GroupInfoView);
            // Two separate caches, one per permission, each filled as group home locations are
            // first met.
            var canChange = PermissionAtLocation(viewingEmployeeId, Permissions.GroupMemberChange);
            return new WcfGroupGetter(mDbConnection).GetAll().Where(g => !g.Deactivated)
                .Select(g => new ObjectIsMemberDisplay(g.Id, g.DisplayName, groups.Contains(g.Id), canView(g.HomeLocationId), canChange(g.HomeLocationId), membershipChanged)).ToList();
        }

        /// <summary>
        /// Returns a function that calls LocationTreeDb.PermissionCheck at most once per location
        /// id and then answers from its dictionary. Each call makes a fresh cache, so lists never
        /// share results. Example: 100 employees spread over 3 home locations cost 3 permission
        /// checks.
        /// </summary>
        private Func<int, bool> PermissionAtLocation(int employeeId, Permissions permission)
        {
            var locationTree = new LocationTreeDb(mDbConnection);
            var known = new Dictionary<int, bool>();
            return locationId =>
            {
                if (!known.TryGetValue(locationId, out var allowed))
                {
                    allowed = locationTree.PermissionCheck(employeeId, locationId, permission);
                    known[locationId] = allowed;
                }
                return allowed;
            };
        }

        /// <summary>
        /// One event per row that came or went, on the employee
        /// </summary>
        internal static List<WcfEventLog> EmployeeChanges(DbConnection connection, LogInfo logInfo, int employeeId, (List<int[]> Added, List<int[]> Removed) changes, Func<int[], string> describe)
        {
            var logs = new List<WcfEventLog>();
            // Returns before any query when there is no LogInfo or nothing changed, so the
            // home-location lookup runs only when events will be made.
            if (logInfo == null || changes.Added.Count + changes.Removed.Count == 0)
            {
                return logs;
            }
            // Events are placed at the employee's current home location, which is read once for
            // all rows of the call.
            var homeLocationId = Convert.ToInt32(Scalar(connection, "SELECT HomeLocationID FROM Employees WHERE ID = @id", P("@id", SqlDbType.Int, employeeId)));
            // Added rows come before removed ones; describe turns a row into text and " added" or
            // " removed" is appended, as in "Profile 4 at location 12 added".
            logs.AddRange(changes.Added.Select(row => EmployeeLogBuilder.Changed(logInfo.LogTime, logInfo.EmployeeId, employeeId, homeLocationId, describe(row) + " added")));
            logs.AddRange(changes.Removed.Select(row => EmployeeLogBuilder.Changed(logInfo.LogTime, logInfo.EmployeeId, employeeId, homeLocationId, describe(row) + " removed")));
            return logs;
        }
    }

    /// <summary>
    /// Writes the Employees_Locations_Profiles table: the profile an employee has at a location
    /// </summary>
    public class EmployeeLocationProfilesDb : IDbUpdaterBulk<WcfProfileToLocation>
    {
        private readonly DbConnection mDbConnection;
        private readonly LogInfo mLogInfo;

        public EmployeeLocationProfilesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfProfileToLocation> items)
        {
            // The column order EmployeeId, LocationId, ProfileId matches the order of the values
            // taken from each WcfProfileToLocation.
            RelationTable.Insert(mDbConnection, "Employees_Locations_Profiles", new[] { "EmployeeId", "LocationId", "ProfileId" }, items.Select(r => new[] { r.OwnerID, r.LocationID, r.ProfileID }));
        }

        public EmployeeLocationProfilesDb(LogInfo logInfo)
            : this(logInfo.DbConnection)
        {
            mLogInfo = logInfo;
        }

        /// <summary>
        /// Every active location with the profiles the granting employee may give there (what the profiles the granter holds
        /// there, own or through a group, at it or above it, may grant) and the profile the target employee holds there
        /// </summary>
        public List<LocationTreeProfilePicker> GetLocationsTreeProfilePickerForEmployee(int targetEmployeeId, int grantingEmployeeId, Action selectionChanged = null)
        {
            // The held query must return location, profile id and profile name for @target, the
            // shape readProfile reads by position.
            return GetLocationsTreeProfilePicker(mDbConnection, @"SELECT elp.LocationId, p.ID, p.Name FROM Employees_Locations_Profiles elp
                    INNER JOIN Profiles p ON p.ID = elp.ProfileId WHERE elp.EmployeeId = @target", targetEmployeeId, grantingEmployeeId, selectionChanged);
        }

        /// <summary>
        /// Every active location with the profiles the granting employee may give there and the profile the target holds there
        /// (read by heldQuery from @target); choosing another profile calls selectionChanged
        /// </summary>
        internal static List<LocationTreeProfilePicker> GetLocationsTreeProfilePicker(DbConnection connection, string heldQuery, int targetId, int grantingEmployeeId, Action selectionChanged)
        {
            // One "none" object is shared by every picker, both as the first grantable entry and
            // as the default selection.
            var none = new NameId(-1, GUIStrings.None);
            // A location with no Depth = 1 closure row, that is one with no parent, gets its own
            // id as ParentId through COALESCE. The dictionary is keyed by location id for the
            // lookups below.
            var pickers = Read(connection, @"SELECT l.ID, COALESCE(lc.Ancestor, l.ID), l.Name, l.LocationType FROM Locations l
                LEFT JOIN LocationsClosure lc ON lc.Descendant = l.ID AND lc.Depth = 1 WHERE l.Deactivated = 0",
                dr => new LocationTreeProfilePicker
                {
                    Id = Convert.ToInt32(dr[0]),
                    ParentId = Convert.ToInt32(dr[1]),
                    DisplayName = Convert.ToString(dr[2]),
                    LocationType = (LocationTypes)Convert.ToInt32(dr[3]),
                    GrantableProfiles = new List<NameId> { none },
                    SelectedProfile = none,
                }).ToDictionary(p => p.Id);
            // Both the grantable query and the held query must return location id, profile id and
            // profile name in this order.
            Func<DbDataReader, (int LocationId, NameId Profile)> readProfile = dr => (Convert.ToInt32(dr[0]), new NameId(Convert.ToInt32(dr[1]), Convert.ToString(dr[2])));
            // For each location, the profiles the granter holds at its ancestors, directly or
            // through a group, are mapped through ProfilesGranting to the profiles they may grant.
            // Profiles with a ReplacementProfileId are left out, and DISTINCT drops repeats
            // reached through several ancestors or routes. Ordering by name keeps "none" first and
            // the rest alphabetical.
            foreach (var grantable in Read(connection, @"SELECT DISTINCT lc.Descendant, p.ID, p.Name FROM LocationsClosure lc
                    INNER JOIN (SELECT LocationId, ProfileId FROM Employees_Locations_Profiles WHERE EmployeeId = @granter
                        UNION SELECT glp.LocationId, glp.ProfileId FROM Groups_Locations_Profiles glp
                        INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId WHERE eg.EmployeeId = @granter) held ON held.LocationId = lc.Ancestor
                    INNER JOIN ProfilesGranting pg ON pg.GrantingProfileId = held.ProfileId
                    INNER JOIN Profiles p ON p.ID = pg.TargetProfileId AND p.ReplacementProfileId IS NULL
                    ORDER BY p.Name", readProfile, P("@granter", SqlDbType.Int, grantingEmployeeId)))
            {
                // Rows for deactivated locations have no picker and are skipped.
                if (pickers.TryGetValue(grantable.LocationId, out var picker))
                {
                    picker.GrantableProfiles.Add(grantable.Profile);
                }
            }
            // If the target holds several profiles at one location, the last row read becomes the
            // selection; the selected profile need not be among the grantable ones.
            foreach (var held in Read(connection, heldQuery, readProfile, P("@target", SqlDbType.Int, targetId)))
            {
                if (pickers.TryGetValue(held.LocationId, out var picker))
                {
                    picker.SelectedProfile = held.Profile;
                }
            }
            foreach (var picker in pickers.Values)
            {
                picker.SelectionChanged = selectionChanged;
            }
            // The pickers are returned in the dictionary's enumeration order; the tree shape is
            // carried by ParentId, not by list order.
            return pickers.Values.ToList();
        }

        /// <summary>
        /// Every active employee with the profiles the granting employee may give at the location and the one it holds there
        /// </summary>
        public List<ObjectProfilePicker> GetEmployeesProfilePickerForLocation(int locationId, int grantingEmployeeId, Action selectionChanged = null)
        {
            // One grantable list serves every employee, since it depends only on the location and
            // the granter.
            var grantable = GetGrantableProfiles(mDbConnection, locationId, grantingEmployeeId);
            // GroupBy with First keeps a single profile per employee when several rows exist at
            // the location.
            var held = Read(mDbConnection, @"SELECT elp.EmployeeId, p.ID, p.Name FROM Employees_Locations_Profiles elp
                    INNER JOIN Profiles p ON p.ID = elp.ProfileId WHERE elp.LocationId = @location",
                dr => (Id: Convert.ToInt32(dr[0]), Profile: new NameId(Convert.ToInt32(dr[1]), Convert.ToString(dr[2]))), P("@location", SqlDbType.Int, locationId))
                .GroupBy(h => h.Id).ToDictionary(h => h.Key, h => h.First().Profile);
            // Employees holding nothing at the location select grantable[0], the "none" entry that
            // GetGrantableProfiles always puts first.
            return new WcfEmployeeGetter(mDbConnection).GetAll().Where(e => !e.Deactivated)
                .Select(e => new ObjectProfilePicker(e.Id, e.DisplayName, grantable, held.TryGetValue(e.Id, out var p) ? p : grantable[0], selectionChanged)).ToList();
        }

        /// <summary>
        /// The profiles the granting employee may give at the location (what the profiles it holds there or above, own or
        /// through a group, may grant), after "none" (id -1)
        /// </summary>
        internal static List<NameId> GetGrantableProfiles(DbConnection connection, int locationId, int grantingEmployeeId)
        {
            // This is the tree picker's join narrowed to one descendant. Example: the granter
            // holds profile A at a location above location 4, and A may grant B and C, so the list
            // is none, then B and C by name.
            var profiles = new List<NameId> { new NameId(-1, GUIStrings.None) };
            profiles.AddRange(Read(connection, @"SELECT DISTINCT p.ID, p.Name FROM LocationsClosure lc
                    INNER JOIN (SELECT LocationId, ProfileId FROM Employees_Locations_Profiles WHERE EmployeeId = @granter
                        UNION SELECT glp.LocationId, glp.ProfileId FROM Groups_Locations_Profiles glp
                        INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId WHERE eg.EmployeeId = @granter) held ON held.LocationId = lc.Ancestor
                    INNER JOIN ProfilesGranting pg ON pg.GrantingProfileId = held.ProfileId
                    INNER JOIN Profiles p ON p.ID = pg.TargetProfileId AND p.ReplacementProfileId IS NULL
                    WHERE lc.Descendant = @location ORDER BY p.Name", dr => new NameId(Convert.ToInt32(dr[0]), Convert.ToString(dr[1])),
                P("@granter", SqlDbType.Int, grantingEmployeeId), P("@location", SqlDbType.Int, locationId)));
            return profiles;
        }

        /// <summary>
        /// Replaces the profiles of an employee (TargetID of each relation is the location)
        /// </summary>
        public List<WcfEventLog> UpdateLocationProfilesForEmployee(int employeeId, List<WcfProfileRelation> locationProfiles)
        {
            // Rows are [LocationId, ProfileId], so describe reads row[1] as the profile and row[0]
            // as the location.
            var changes = RelationTable.Replace(mDbConnection, "Employees_Locations_Profiles", "EmployeeId", employeeId, new[] { "LocationId", "ProfileId" },
                locationProfiles.Select(lp => new[] { lp.TargetID, lp.ProfileID }));
            return EmployeesGroupsDb.EmployeeChanges(mDbConnection, mLogInfo, employeeId, changes, row => $"Profile {row[1]} at location {row[0]}");
        }

        /// <summary>
        /// Replaces the employee profiles of a location (TargetID of each relation is the employee)
        /// </summary>
        public List<WcfEventLog> UpdateEmployeeProfilesForLocation(int locationId, WcfProfileRelation[] employeeProfiles)
        {
            var changes = RelationTable.Replace(mDbConnection, "Employees_Locations_Profiles", "LocationId", locationId, new[] { "EmployeeId", "ProfileId" },
                employeeProfiles.Select(ep => new[] { ep.TargetID, ep.ProfileID }));
            // Replace is keyed on the location and its rows are [EmployeeId, ProfileId]; the
            // changes are split per employee so each employee gets its own events. Example: Added
            // [5,2] with Removed [5,3] and [8,2] logs profile 2 added and profile 3 removed on
            // employee 5, and profile 2 removed on employee 8.
            return changes.Added.Concat(changes.Removed).Select(row => row[0]).Distinct()
                .SelectMany(employeeId => EmployeesGroupsDb.EmployeeChanges(mDbConnection, mLogInfo, employeeId,
                    (changes.Added.Where(r => r[0] == employeeId).ToList(), changes.Removed.Where(r => r[0] == employeeId).ToList()),
                    row => $"Profile {row[1]} at location {locationId}"))
                .ToList();
        }
    }

    /// <summary>
    /// Writes the Groups_Locations_Profiles table: the profile a group has at a location
    /// </summary>
    public class GroupsLocationsProfilesDb : IDbUpdaterBulk<WcfProfileToLocation>
    {
        private readonly DbConnection mDbConnection;
        private readonly LogInfo mLogInfo;

        public GroupsLocationsProfilesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfProfileToLocation> items)
        {
            // Here OwnerID fills the GroupId column, followed by location and profile.
            RelationTable.Insert(mDbConnection, "Groups_Locations_Profiles", new[] { "GroupId", "LocationId", "ProfileId" }, items.Select(r => new[] { r.OwnerID, r.LocationID, r.ProfileID }));
        }

        public GroupsLocationsProfilesDb(LogInfo logInfo)
            : this(logInfo.DbConnection)
        {
            mLogInfo = logInfo;
        }

        /// <summary>
        /// Every active location with the profiles the granting employee may give there and the profile the group holds there
        /// </summary>
        public List<LocationTreeProfilePicker> GetLocationsTreeProfilePickerForGroup(int groupId, int grantingEmployeeId, Action selectionChanged = null)
        {
            return EmployeeLocationProfilesDb.GetLocationsTreeProfilePicker(mDbConnection, @"SELECT glp.LocationId, p.ID, p.Name FROM Groups_Locations_Profiles glp
                    INNER JOIN Profiles p ON p.ID = glp.ProfileId WHERE glp.GroupId = @target", groupId, grantingEmployeeId, selectionChanged);
        }

        /// <summary>
        /// Every active group with the profiles the granting employee may give at the location and the one it holds there
        /// </summary>
        public List<ObjectProfilePicker> GetGroupsProfilePickerForLocation(int locationId, int grantingEmployeeId, Action selectionChanged = null)
        {
            // Reuses the employee picker's grantable list, which depends on the granter and the
            // location, not on who receives the profile.
            var grantable = EmployeeLocationProfilesDb.GetGrantableProfiles(mDbConnection, locationId, grantingEmployeeId);
            var held = Read(mDbConnection, @"SELECT glp.GroupId, p.ID, p.Name FROM Groups_Locations_Profiles glp
                    INNER JOIN Profiles p ON p.ID = glp.ProfileId WHERE glp.LocationId = @location",
                dr => (Id: Convert.ToInt32(dr[0]), Profile: new NameId(Convert.ToInt32(dr[1]), Convert.ToString(dr[2]))), P("@location", SqlDbType.Int, locationId))
                .GroupBy(h => h.Id).ToDictionary(h => h.Key, h => h.First().Profile);
            // Groups holding nothing at the location get the "none" entry as their selection.
            return new WcfGroupGetter(mDbConnection).GetAll().Where(g => !g.Deactivated)
                .Select(g => new ObjectProfilePicker(g.Id, g.DisplayName, grantable, held.TryGetValue(g.Id, out var p) ? p : grantable[0], selectionChanged)).ToList();
        }

        /// <summary>
        /// Replaces the location profiles of a group (TargetID of each relation is the location); logged on the group
        /// </summary>
        public List<WcfEventLog> UpdateLocationProfilesForGroup(int groupId, List<WcfProfileRelation> locationProfiles)
        {
            // The rows are replaced before the LogInfo check, so the write always happens; only
            // the events depend on it.
            var changes = RelationTable.Replace(mDbConnection, "Groups_Locations_Profiles", "GroupId", groupId, new[] { "LocationId", "ProfileId" },
                locationProfiles.Select(lp => new[] { lp.TargetID, lp.ProfileID }));
            if (mLogInfo == null)
            {
                return new List<WcfEventLog>();
            }
            // Group events are placed at the group's home location; rows are [LocationId,
            // ProfileId], and Item2 is the word "added" or "removed".
            var homeLocationId = Convert.ToInt32(Scalar(mDbConnection, "SELECT HomeLocationID FROM Groups WHERE ID = @id", P("@id", SqlDbType.Int, groupId)));
            return changes.Added.Select(row => (row, "added")).Concat(changes.Removed.Select(row => (row, "removed")))
                .Select(c => GroupLogBuilder.Changed(mLogInfo.LogTime, mLogInfo.EmployeeId, groupId, homeLocationId, $"Profile {c.row[1]} at location {c.row[0]} {c.Item2}"))
                .ToList();
        }

        /// <summary>
        /// Replaces the group profiles of a location (TargetID of each relation is the group)
        /// </summary>
        public List<WcfEventLog> UpdateGroupProfilesForLocation(int locationId, WcfProfileRelation[] groupProfiles)
        {
            var changes = RelationTable.Replace(mDbConnection, "Groups_Locations_Profiles", "LocationId", locationId, new[] { "GroupId", "ProfileId" },
                groupProfiles.Select(gp => new[] { gp.TargetID, gp.ProfileID }));
            if (mLogInfo == null)
            {
                return new List<WcfEventLog>();
            }
            // Location events carry the parent id that LocationTreeDb returns for logging; rows
            // here are [GroupId, ProfileId].
            var parentId = new LocationTreeDb(mDbConnection).GetParentLocationLoggingForLocationId(locationId);
            return changes.Added.Select(row => (row, "added")).Concat(changes.Removed.Select(row => (row, "removed")))
                .Select(c => LocationLogBuilder.Changed(mLogInfo.LogTime, mLogInfo.EmployeeId, locationId, parentId, $"Group {c.row[0]} profile {c.row[1]} {c.Item2}"))
                .ToList();
        }
    }

    /// <summary>
    /// Writes the AuditTypes_Locations table: the audit types a location uses
    /// </summary>
    public class AuditTypesLocationsDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;
        private readonly LogInfo mLogInfo;

        public AuditTypesLocationsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfIdRelation> items)
        {
            // The column order AuditTypeID, LocationID matches Id1 and Id2.
            RelationTable.Insert(mDbConnection, "AuditTypes_Locations", new[] { "AuditTypeID", "LocationID" }, items.Select(r => new[] { r.Id1, r.Id2 }));
        }

        public AuditTypesLocationsDb(LogInfo logInfo)
            : this(logInfo.DbConnection)
        {
            mLogInfo = logInfo;
        }

        public List<WcfEventLog> UpdateAuditTypesForLocation(int locationId, int[] auditTypeIds)
        {
            // Keyed on the location, so each changed row holds only an AuditTypeID; the replace
            // happens whether or not events follow.
            var changes = RelationTable.Replace(mDbConnection, "AuditTypes_Locations", "LocationID", locationId, new[] { "AuditTypeID" }, auditTypeIds.Select(a => new[] { a }));
            if (mLogInfo == null)
            {
                return new List<WcfEventLog>();
            }
            // Events go on the location with its logging parent, one per audit type added or
            // removed.
            var parentId = new LocationTreeDb(mDbConnection).GetParentLocationLoggingForLocationId(locationId);
            return changes.Added.Select(row => (row, "added")).Concat(changes.Removed.Select(row => (row, "removed")))
                .Select(c => LocationLogBuilder.Changed(mLogInfo.LogTime, mLogInfo.EmployeeId, locationId, parentId, $"Audit type {c.row[0]} {c.Item2}"))
                .ToList();
        }
    }
}
