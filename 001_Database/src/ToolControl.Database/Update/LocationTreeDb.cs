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
    /// The location tree as a closure table (LocationsClosure: every ancestor of every location, with its depth)
    /// </summary>
    public class LocationTreeDb : IDbUpdaterBulk<WcfLocationClosure>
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
        /// The locations right under a location
        /// </summary>
        public List<int> GetListOfChildrenIds(int locationId)
        {
            return Read(mDbConnection, "SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id AND Depth = 1 ORDER BY Descendant",
                dr => Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, locationId));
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
        /// True when the employee may do that at the location (the permissions of the profiles held there, combined)
        /// </summary>
        public bool PermissionCheck(int employeeId, int locationId, Permissions permission)
        {
            return new ProfileDb(mDbConnection).GetEmployeeCombinedPermissions(employeeId, locationId)[(int)permission];
        }

        /// <summary>
        /// True when the employee may do that at some location: a profile held there, directly or through a group, allows it
        /// </summary>
        public bool PermissionCheck(int employeeId, Permissions permission)
        {
            var locationIds = Read(mDbConnection, @"SELECT LocationId FROM Employees_Locations_Profiles WHERE EmployeeId = @employeeId
                UNION SELECT glp.LocationId FROM Groups_Locations_Profiles glp INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
                    WHERE eg.EmployeeId = @employeeId",
                dr => Convert.ToInt32(dr[0]), P("@employeeId", SqlDbType.Int, employeeId));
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

        private void LinkUnder(int locationId, int parentId)
        {
            NonQuery(mDbConnection, @"INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                SELECT Ancestor, @id, Depth + 1 FROM LocationsClosure WHERE Descendant = @parent",
                P("@id", SqlDbType.Int, locationId), P("@parent", SqlDbType.Int, parentId));
        }
    }
}
