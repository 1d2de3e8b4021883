using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Profiles table: one bit column per permission
    /// </summary>
    public class ProfileDb : IDbUpdater<WcfProfile>
    {
        /// <summary>
        /// One column per permission, named by the first name the Permissions enum declares for it
        /// </summary>
        public static readonly IReadOnlyList<(Permissions Permission, string Column)> PermissionColumns =
            typeof(Permissions).GetFields(BindingFlags.Public | BindingFlags.Static)
                .GroupBy(field => (Permissions)field.GetValue(null))
                .OrderBy(group => group.Key)
                .Select(group => (group.Key, group.First().Name))
                .ToList();

        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        private readonly LogInfo mLogInfo;

        public ProfileDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public ProfileDb(LogInfo logInfo)
            : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        /// <summary>
        /// Id of the active profile of that name, -1 when there is none
        /// </summary>
        public int GetActiveIdByName(string name)
        {
            return NullableInt(Scalar(mDbConnection, "SELECT ID FROM Profiles WHERE Name = @name AND ReplacementProfileId IS NULL",
                P("@name", SqlDbType.NVarChar, name))) ?? -1;
        }

        /// <summary>
        /// What the employee may do at the location, indexed by Permissions: the permissions of every profile the employee, or a
        /// group of the employee, holds at the location or at a location above it, combined
        /// </summary>
        public bool[] GetEmployeeCombinedPermissions(int employeeId, int locationId)
        {
            var profileIds = GetEmployeeProfileIds(employeeId, locationId);
            var combined = new bool[(int)PermissionColumns.Max(c => c.Permission) + 1];
            var getter = new WcfProfileGetter(mDbConnection);
            foreach (var permission in profileIds.Select(getter.GetByPrimaryKey).SelectMany(p => p.Permissions).Where(p => p.Allowed))
            {
                combined[(int)permission.Task] = true;
            }
            return combined;
        }

        /// <summary>
        /// The profiles the employee, or a group of the employee, holds at the location or at a location above it
        /// </summary>
        public List<int> GetEmployeeProfileIds(int employeeId, int locationId)
        {
            return Read(mDbConnection, @"SELECT elp.ProfileId FROM Employees_Locations_Profiles elp
                    INNER JOIN LocationsClosure lc ON lc.Ancestor = elp.LocationId
                    WHERE elp.EmployeeId = @employeeId AND lc.Descendant = @locationId
                UNION SELECT glp.ProfileId FROM Groups_Locations_Profiles glp
                    INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
                    INNER JOIN LocationsClosure lc ON lc.Ancestor = glp.LocationId
                    WHERE eg.EmployeeId = @employeeId AND lc.Descendant = @locationId",
                dr => Convert.ToInt32(dr[0]), P("@employeeId", SqlDbType.Int, employeeId), P("@locationId", SqlDbType.Int, locationId));
        }

        public void Add(WcfProfile profile)
        {
            var values = Values(profile);
            profile.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Profiles", values, profile.Id);
        }

        public void Update(WcfProfile profile)
        {
            DbAccess.Update(mDbConnection, "Profiles", Values(profile), "ID = @id", P("@id", SqlDbType.Int, profile.Id));
        }

        /// <summary>
        /// Retires any other active profile of that name (on a device, the service has already renamed or deleted it)
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int profileId, string name)
        {
            NonQuery(mDbConnection, "UPDATE Profiles SET Protected = 0, ReplacementProfileId = ID WHERE Name = @name AND ID <> @id AND ReplacementProfileId IS NULL",
                P("@name", SqlDbType.NVarChar, name), P("@id", SqlDbType.Int, profileId));
        }

        /// <summary>
        /// Retires a profile: the employees and groups holding it get the replacement (or lose it), and the profile keeps its row
        /// pointing at the replacement
        /// </summary>
        public List<WcfEventLog> Delete(WcfProfile profile, WcfProfile replacement)
        {
            foreach (var table in new[] { "Employees_Locations_Profiles", "Groups_Locations_Profiles" })
            {
                if (replacement == null)
                {
                    NonQuery(mDbConnection, $"DELETE FROM {table} WHERE ProfileId = @id", P("@id", SqlDbType.Int, profile.Id));
                }
                else
                {
                    NonQuery(mDbConnection, $"UPDATE {table} SET ProfileId = @replacementId WHERE ProfileId = @id",
                        P("@replacementId", SqlDbType.Int, replacement.Id), P("@id", SqlDbType.Int, profile.Id));
                }
            }
            NonQuery(mDbConnection, "UPDATE Profiles SET ReplacementProfileId = @replacementId WHERE ID = @id",
                P("@replacementId", SqlDbType.Int, replacement?.Id ?? profile.Id), P("@id", SqlDbType.Int, profile.Id));
            var logs = new List<WcfEventLog>();
            if (mLogInfo != null)
            {
                logs.Add(ProfileLogBuilder.Deleted(mLogInfo.LogTime, mLogInfo.EmployeeId, profile.Id, replacement?.Id));
            }
            return logs;
        }

        private static List<(string, DbParameter)> Values(WcfProfile profile)
        {
            var values = new List<(string, DbParameter)>
            {
                ("Protected", P("@protected", SqlDbType.Bit, profile.Protected)),
                ("Name", P("@name", SqlDbType.NVarChar, profile.Name)),
                ("ReplacementProfileId", P("@replacementProfileId", SqlDbType.Int, profile.ReplacementProfileId)),
            };
            foreach (var column in PermissionColumns)
            {
                var allowed = profile.Permissions?.FirstOrDefault(p => p.Task == column.Permission)?.Allowed ?? false;
                values.Add(($"[{column.Column}]", P("@p" + (int)column.Permission, SqlDbType.Bit, allowed)));
            }
            return values;
        }
    }

    /// <summary>
    /// Writes the ProfilesGranting table: which profiles a profile may hand out
    /// </summary>
    public class ProfilesGrantingDb : IDbUpdaterBulk<WcfProfileGranting>
    {
        private readonly DbConnection mDbConnection;

        public ProfilesGrantingDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfProfileGranting> items)
        {
            RelationTable.Insert(mDbConnection, "ProfilesGranting", new[] { "GrantingProfileId", "TargetProfileId" }, items.Select(g => new[] { g.GrantingProfileId, g.TargetProfileId }));
        }

        public List<WcfProfileGranting> GetProfilesGrantingForId(int profileId)
        {
            return ReadGranting("SELECT GrantingProfileId, TargetProfileId FROM ProfilesGranting WHERE GrantingProfileId = @id", profileId);
        }

        /// <summary>
        /// The grants of a profile whose target is a protected profile
        /// </summary>
        public List<WcfProfileGranting> GetProtectedProfilesGranting(int profileId)
        {
            return ReadGranting(@"SELECT pg.GrantingProfileId, pg.TargetProfileId FROM ProfilesGranting pg
                INNER JOIN Profiles p ON p.ID = pg.TargetProfileId WHERE pg.GrantingProfileId = @id AND p.Protected <> 0", profileId);
        }

        public void RemoveAllProfilesGranting(int profileId)
        {
            NonQuery(mDbConnection, "DELETE FROM ProfilesGranting WHERE GrantingProfileId = @id OR TargetProfileId = @id", P("@id", SqlDbType.Int, profileId));
        }

        /// <summary>
        /// Replaces the grants of a profile
        /// </summary>
        public void UpdateProfilesGrantingForMaster(int profileId, WcfProfileGranting[] profilesGranted)
        {
            NonQuery(mDbConnection, "DELETE FROM ProfilesGranting WHERE GrantingProfileId = @id", P("@id", SqlDbType.Int, profileId));
            foreach (var targetId in profilesGranted.Select(pg => pg.TargetProfileId).Distinct())
            {
                NonQuery(mDbConnection, "INSERT INTO ProfilesGranting (GrantingProfileId, TargetProfileId) VALUES (@id, @targetId)",
                    P("@id", SqlDbType.Int, profileId), P("@targetId", SqlDbType.Int, targetId));
            }
        }

        private List<WcfProfileGranting> ReadGranting(string sql, int profileId)
        {
            return Read(mDbConnection, sql, dr => new WcfProfileGranting { GrantingProfileId = Convert.ToInt32(dr[0]), TargetProfileId = Convert.ToInt32(dr[1]) },
                P("@id", SqlDbType.Int, profileId));
        }
    }
}
