using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// The location tree as a closure table (LocationsClosure: every ancestor of every location, with its depth)
    /// </summary>
    public partial class LocationTreeDb : IDbUpdaterBulk<WcfLocationClosure>
    {
        private readonly DbConnection mDbConnection;

        public LocationTreeDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Puts location Id2 under parent Id1 (Id1 == Id2 adds the location as a root of its own)
        /// </summary>
        public void Add(WcfIdRelation parentChild)
        {
            AddSelfRelation(parentChild.Id2);
            if (parentChild.Id1 != parentChild.Id2)
            {
                LinkUnder(parentChild.Id2, parentChild.Id1);
            }
        }

        public void Add(List<WcfLocationClosure> rows)
        {
            foreach (var row in rows)
            {
                NonQuery(mDbConnection, "INSERT INTO LocationsClosure (Ancestor, Descendant, Depth) VALUES (@ancestor, @descendant, @depth)",
                    P("@ancestor", SqlDbType.Int, row.Ancestor), P("@descendant", SqlDbType.Int, row.Descendant), P("@depth", SqlDbType.Int, row.Depth));
            }
        }

        /// <summary>
        /// Every row of the tree: each ancestor of each location, with its depth
        /// </summary>
        public List<WcfLocationClosure> GetCompleteLinkList()
        {
            return Read(mDbConnection, "SELECT Ancestor, Descendant, Depth FROM LocationsClosure",
                dr => new WcfLocationClosure { Ancestor = Convert.ToInt32(dr[0]), Descendant = Convert.ToInt32(dr[1]), Depth = Convert.ToInt32(dr[2]) });
        }

        /// <summary>
        /// The locations right under a location
        /// </summary>
        public List<int> GetListOfChildrenIds(int locationId)
        {
            return Read(mDbConnection, "SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id AND Depth = 1 ORDER BY Descendant",
                dr => Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// The locations right under a location whose type passes the filter
        /// </summary>
        public List<int> GetListOfChildrenIds(int locationId, Func<LocationTypes, bool> typeFilter)
        {
            return Read(mDbConnection, @"SELECT c.Descendant, l.LocationType FROM LocationsClosure c INNER JOIN Locations l ON l.ID = c.Descendant
                WHERE c.Ancestor = @id AND c.Depth = 1 ORDER BY c.Descendant",
                dr => (Id: Convert.ToInt32(dr[0]), Type: (LocationTypes)Convert.ToInt32(dr[1])), P("@id", SqlDbType.Int, locationId))
                .Where(c => typeFilter(c.Type)).Select(c => c.Id).ToList();
        }

        /// <summary>
        /// The location takes a new id in the tree, keeping its place and everything under it
        /// </summary>
        public void RemapSubTree(int oldLocationId, int newLocationId)
        {
            NonQuery(mDbConnection, "UPDATE LocationsClosure SET Ancestor = @newId WHERE Ancestor = @oldId", P("@newId", SqlDbType.Int, newLocationId), P("@oldId", SqlDbType.Int, oldLocationId));
            NonQuery(mDbConnection, "UPDATE LocationsClosure SET Descendant = @newId WHERE Descendant = @oldId", P("@newId", SqlDbType.Int, newLocationId), P("@oldId", SqlDbType.Int, oldLocationId));
        }

        public void AddSelfRelation(int locationId)
        {
            NonQuery(mDbConnection, @"INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                SELECT @id, @id, 0 WHERE NOT EXISTS (SELECT 1 FROM LocationsClosure WHERE Ancestor = @id AND Descendant = @id)",
                P("@id", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// True when Id1 is the parent of Id2
        /// </summary>
        public bool DoesRelationExist(WcfIdRelation parentChild)
        {
            return Scalar(mDbConnection, "SELECT 1 FROM LocationsClosure WHERE Ancestor = @parent AND Descendant = @child AND Depth = 1",
                P("@parent", SqlDbType.Int, parentChild.Id1), P("@child", SqlDbType.Int, parentChild.Id2)) != null;
        }

        /// <summary>
        /// True when the employee may do that at the location (the permissions of the profiles held there, combined);
        /// for None, when it holds any profile there
        /// </summary>
        public bool PermissionCheck(int employeeId, int locationId, Permissions permission)
        {
            var profileDb = new ProfileDb(mDbConnection);
            return permission == Permissions.None
                ? profileDb.GetEmployeeProfileIds(employeeId, locationId).Count > 0
                : profileDb.GetEmployeeCombinedPermissions(employeeId, locationId)[(int)permission];
        }

        /// <summary>
        /// True when the employee may do that at some location: at one where it, or a group of it, holds a profile
        /// </summary>
        public bool PermissionCheck(int employeeId, Permissions permission)
        {
            var locationIds = Read(mDbConnection, @"SELECT LocationId FROM Employees_Locations_Profiles WHERE EmployeeId = @id
                UNION SELECT glp.LocationId FROM Groups_Locations_Profiles glp INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId WHERE eg.EmployeeId = @id",
                dr => Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, employeeId));
            return locationIds.Any(locationId => PermissionCheck(employeeId, locationId, permission));
        }

        /// <summary>
        /// The location an event of this location is filed under: its parent, or itself at the top
        /// </summary>
        public int GetParentLocationLoggingForLocationId(int locationId)
        {
            return NullableInt(Scalar(mDbConnection, "SELECT Ancestor FROM LocationsClosure WHERE Descendant = @id AND Depth = 1",
                P("@id", SqlDbType.Int, locationId))) ?? locationId;
        }

        /// <summary>
        /// The device this location is or is inside, -1 when none
        /// </summary>
        public int GetDeviceAncestorId(int locationId)
        {
            var ancestors = Read(mDbConnection, @"SELECT l.ID, l.LocationType FROM LocationsClosure lc INNER JOIN Locations l ON l.ID = lc.Ancestor
                WHERE lc.Descendant = @id ORDER BY lc.Depth", dr => (Id: Convert.ToInt32(dr[0]), Type: (LocationTypes)Convert.ToInt32(dr[1])),
                P("@id", SqlDbType.Int, locationId));
            return ancestors.Where(a => a.Type.IsDevice()).Select(a => a.Id).DefaultIfEmpty(-1).First();
        }

        /// <summary>
        /// The nearest organisation location holding the location (or the location itself), -1 if none
        /// </summary>
        public int GetAdminAncestorId(int locationId)
        {
            return Convert.ToInt32(Scalar(mDbConnection, @"SELECT l.ID FROM LocationsClosure lc INNER JOIN Locations l ON l.ID = lc.Ancestor
                WHERE lc.Descendant = @id AND l.LocationType = @type ORDER BY lc.Depth", P("@id", SqlDbType.Int, locationId), P("@type", SqlDbType.Int, (int)LocationTypes.OrgLocation)) ?? -1);
        }

        /// <summary>
        /// SQL true for a location (by its alias) that files its own events under itself: a device
        /// </summary>
        public static string GenerateNonMoveableLocationTypesSqlFilter(string alias)
        {
            var deviceTypes = Enum.GetValues(typeof(LocationTypes)).Cast<LocationTypes>().Where(t => t.IsDevice()).Select(t => (int)t).Distinct();
            return $"{alias}.LocationType IN ({string.Join(", ", deviceTypes)})";
        }

        public bool IsNewParentCircularReference(int locationId, int newParentId)
        {
            return Scalar(mDbConnection, "SELECT 1 FROM LocationsClosure WHERE Ancestor = @id AND Descendant = @newParent",
                P("@id", SqlDbType.Int, locationId), P("@newParent", SqlDbType.Int, newParentId)) != null;
        }

        /// <summary>
        /// Moves a location that has no children under a new parent
        /// </summary>
        public void MoveLeaf(int locationId, int newParentId)
        {
            NonQuery(mDbConnection, "DELETE FROM LocationsClosure WHERE Descendant = @id AND Ancestor <> @id", P("@id", SqlDbType.Int, locationId));
            AddSelfRelation(locationId);
            LinkUnder(locationId, newParentId);
        }

        /// <summary>
        /// Moves a location with everything under it to a new parent
        /// </summary>
        public void MoveSubTree(int locationId, int newParentId)
        {
            NonQuery(mDbConnection, @"DELETE FROM LocationsClosure
                WHERE Descendant IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id)
                AND Ancestor NOT IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id)", P("@id", SqlDbType.Int, locationId));
            NonQuery(mDbConnection, @"INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                SELECT above.Ancestor, below.Descendant, above.Depth + below.Depth + 1
                FROM LocationsClosure above CROSS JOIN LocationsClosure below
                WHERE above.Descendant = @newParent AND below.Ancestor = @id",
                P("@newParent", SqlDbType.Int, newParentId), P("@id", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// Hands the children of a location to its parent
        /// </summary>
        public void MoveChildrenUpOneLevel(int locationId)
        {
            var parentId = GetParentLocationLoggingForLocationId(locationId);
            var children = Read(mDbConnection, "SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id AND Depth = 1",
                dr => Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, locationId));
            foreach (var childId in children)
            {
                MoveSubTree(childId, parentId);
            }
        }

        /// <summary>
        /// Replaces the whole tree with the closure rows given (a device takes the service's tree)
        /// </summary>
        public void ReplaceTree(List<WcfLocationClosure> tree)
        {
            NonQuery(mDbConnection, "DELETE FROM LocationsClosure");
            foreach (var row in tree)
            {
                NonQuery(mDbConnection, "INSERT INTO LocationsClosure (Ancestor, Descendant, Depth) VALUES (@ancestor, @descendant, @depth)",
                    P("@ancestor", SqlDbType.Int, row.Ancestor), P("@descendant", SqlDbType.Int, row.Descendant), P("@depth", SqlDbType.Int, row.Depth));
            }
        }

        /// <summary>
        /// True when the employee holds a profile, own or through a group, at the location or above it
        /// </summary>
        public bool ProfileCheck(int employeeId, int locationId)
        {
            return Scalar(mDbConnection, @"SELECT 1 FROM LocationsClosure lc WHERE lc.Descendant = @locationId AND (
                EXISTS (SELECT 1 FROM Employees_Locations_Profiles elp WHERE elp.EmployeeId = @employeeId AND elp.LocationId = lc.Ancestor)
                OR EXISTS (SELECT 1 FROM Groups_Locations_Profiles glp INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
                    WHERE eg.EmployeeId = @employeeId AND glp.LocationId = lc.Ancestor))",
                P("@employeeId", SqlDbType.Int, employeeId), P("@locationId", SqlDbType.Int, locationId)) != null;
        }

        /// <summary>
        /// The active locations at and under a location, each with its parent (the top location is its own parent)
        /// </summary>
        public List<LocationTreeDisplay> GetLocationTreeDisplay(int rootLocationId, bool includeToolCribSubLocations = true)
        {
            return ReadTreeDisplays("INNER JOIN LocationsClosure below ON below.Descendant = l.ID AND below.Ancestor = @root",
                P("@root", SqlDbType.Int, rootLocationId))
                .Where(l => includeToolCribSubLocations || l.LocationType != LocationTypes.ToolCribSub).ToList();
        }

        /// <summary>
        /// The locations that can hold others (the organisation), where an employee or a group can have its home
        /// </summary>
        public List<LocationTreeDisplay> GetOrgLocationTreeForGeneralHomeLocation()
        {
            return GetOrgLocationTreeForLocationTypeCondition(type => false);
        }

        /// <summary>
        /// The organisation's locations with the locations of the types the condition takes
        /// </summary>
        public List<LocationTreeDisplay> GetOrgLocationTreeForLocationTypeCondition(Func<LocationTypes, bool> locationTypeCondition)
        {
            return ReadTreeDisplays(string.Empty).Where(l => !l.LocationType.IsLeafOnly() || locationTypeCondition(l.LocationType)).ToList();
        }

        /// <summary>
        /// The organisation's locations without the location and what is under it (where it can move to)
        /// </summary>
        public List<LocationTreeDisplay> GetOrgLocationTreeExcludeTargetBranch(int locationId, bool includeToolCribAndSubLocs)
        {
            var branch = new HashSet<int>(Read(mDbConnection, "SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id",
                dr => Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, locationId)));
            return GetOrgLocationTreeForLocationTypeCondition(type => includeToolCribAndSubLocs && (type == LocationTypes.ToolCrib || type == LocationTypes.ToolCribSub))
                .Where(l => !branch.Contains(l.Id)).ToList();
        }

        /// <summary>
        /// Where a tool crib sub-location can stand: the organisation's locations, tool cribs and their sub-locations
        /// (without the sub-location's own branch when excludeTargetBranch)
        /// </summary>
        public List<LocationTreeDisplay> GetOrgLocationTreeForToolCribSub(int locationId, bool excludeTargetBranch)
        {
            return excludeTargetBranch ? GetOrgLocationTreeExcludeTargetBranch(locationId, true)
                : GetOrgLocationTreeForLocationTypeCondition(type => type == LocationTypes.ToolCrib || type == LocationTypes.ToolCribSub);
        }

        public List<LocationTreeDisplay> GetOrgLocationTreeForLockerHub()
        {
            return GetOrgLocationTreeForLocationTypeCondition(type => type == LocationTypes.LockerHub);
        }

        public LocationTreeDisplay GetSingleLocationTreeDisplay(int locationId)
        {
            return ReadTreeDisplays("", "l.ID = @id", P("@id", SqlDbType.Int, locationId)).FirstOrDefault();
        }

        /// <summary>
        /// The active locations right under a location
        /// </summary>
        public List<LocationTreeDisplay> GetChildLocationTreeDisplayNoParent(int parentId)
        {
            return ReadTreeDisplays("", "lc.Ancestor = @parent AND l.ID <> @parent", P("@parent", SqlDbType.Int, parentId));
        }

        public int GetCountOfWorkLocationsUnderLocationId(int locationId)
        {
            return Convert.ToInt32(Scalar(mDbConnection, @"SELECT COUNT(*) FROM LocationsClosure below INNER JOIN Locations l ON l.ID = below.Descendant
                WHERE below.Ancestor = @id AND below.Depth > 0 AND l.LocationType = @workLocation AND l.Deactivated = 0",
                P("@id", SqlDbType.Int, locationId), P("@workLocation", SqlDbType.Int, (int)LocationTypes.WorkLocation)));
        }

        /// <summary>
        /// The active locations where the employee holds a profile, own or through a group
        /// </summary>
        public List<LocationTreeDisplay> GetWorkLocationRootDisplay(int employeeId)
        {
            return ReadTreeDisplays("", @"(l.ID IN (SELECT LocationId FROM Employees_Locations_Profiles WHERE EmployeeId = @employeeId)
                OR l.ID IN (SELECT glp.LocationId FROM Groups_Locations_Profiles glp INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
                    WHERE eg.EmployeeId = @employeeId))", P("@employeeId", SqlDbType.Int, employeeId));
        }

        /// <summary>
        /// True when the employee may move to some active work location
        /// </summary>
        public bool ValidWorkLocationCheck(int employeeId)
        {
            return Read(mDbConnection, "SELECT ID FROM Locations WHERE LocationType = @workLocation AND Deactivated = 0",
                dr => Convert.ToInt32(dr[0]), P("@workLocation", SqlDbType.Int, (int)LocationTypes.WorkLocation))
                .Any(id => PermissionCheck(employeeId, id, Permissions.MoveToWorkLocation));
        }

        private List<LocationTreeDisplay> ReadTreeDisplays(string join, params DbParameter[] parameters)
        {
            return ReadTreeDisplays(join, "1 = 1", parameters);
        }

        private List<LocationTreeDisplay> ReadTreeDisplays(string join, string where, params DbParameter[] parameters)
        {
            return Read(mDbConnection, $@"SELECT l.ID, COALESCE(lc.Ancestor, l.ID), l.Name, l.LocationType, l.CustomerID FROM Locations l {join}
                LEFT JOIN LocationsClosure lc ON lc.Descendant = l.ID AND lc.Depth = 1 WHERE l.Deactivated = 0 AND {where} ORDER BY l.Name",
                dr => new LocationTreeDisplay
                {
                    Id = Convert.ToInt32(dr[0]),
                    ParentId = Convert.ToInt32(dr[1]),
                    Name = Convert.ToString(dr[2]),
                    LocationType = (LocationTypes)Convert.ToInt32(dr[3]),
                    CustomerId = dr[4] == DBNull.Value ? null : Convert.ToString(dr[4]),
                    Enabled = true,
                }, parameters);
        }

        private void LinkUnder(int locationId, int parentId)
        {
            NonQuery(mDbConnection, @"INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                SELECT Ancestor, @id, Depth + 1 FROM LocationsClosure WHERE Descendant = @parent",
                P("@id", SqlDbType.Int, locationId), P("@parent", SqlDbType.Int, parentId));
        }
    }
}
