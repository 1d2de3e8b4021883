/*
 * Three small writers for tables keyed on locations. LocationsContactsDb.Add replaces a location's
 * contact by deleting before inserting. LocationsFavoritesDb inserts pairs and deletes them with
 * -1 as a wildcard. ToolQuantityMonitorsDb reads and writes stock limits keyed by location and
 * master tool, reaching a location's subtree through LocationsClosure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the LocationsContacts table: Id1 is the location, Id2 its contact employee (-1 removes the contact)
    /// </summary>
    public class LocationsContactsDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public LocationsContactsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// The employee who is the contact of the location, -1 when none
        /// </summary>
        public int GetContactIdForLocationId(int locationId)
        {
            // -1 stands for no contact, the same value Add takes to remove one.
            return NullableInt(Scalar(mDbConnection, "SELECT EmployeeID FROM LocationsContacts WHERE LocationID = @locationId", P("@locationId", SqlDbType.Int, locationId))) ?? -1;
        }

        public void Add(WcfIdRelation locationContact)
        {
            // The old contact row is deleted first, so afterwards the location has only the
            // contact given or, for -1, none: Id1 5 with Id2 -1 just empties location 5's contact.
            NonQuery(mDbConnection, "DELETE FROM LocationsContacts WHERE LocationID = @locationId", P("@locationId", SqlDbType.Int, locationContact.Id1));
            if (locationContact.Id2 != -1)
            {
                NonQuery(mDbConnection, "INSERT INTO LocationsContacts (LocationID, EmployeeID) VALUES (@locationId, @employeeId)",
                    P("@locationId", SqlDbType.Int, locationContact.Id1), P("@employeeId", SqlDbType.Int, locationContact.Id2));
            }
        }

        public void Add(List<WcfIdRelation> items)
        {
            items.ForEach(Add);
        }
    }

    /// <summary>
    /// Writes the LocationsFavorites table: Id1 is the location, Id2 its favorite; -1 in either stands for all
    /// </summary>
    public class LocationsFavoritesDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public LocationsFavoritesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfIdRelation favorite)
        {
            // No check is made for an existing pair; each call inserts a row.
            NonQuery(mDbConnection, "INSERT INTO LocationsFavorites (LocationID, FavoriteID) VALUES (@locationId, @favoriteId)",
                P("@locationId", SqlDbType.Int, favorite.Id1), P("@favoriteId", SqlDbType.Int, favorite.Id2));
        }

        public void Add(List<WcfIdRelation> items)
        {
            items.ForEach(Add);
        }

        public void Delete(WcfIdRelation favorite)
        {
            // -1 in a field drops that condition: Id1 4 with Id2 -1 removes all favorites of
            // location 4, and -1 in both empties the table.
            NonQuery(mDbConnection, "DELETE FROM LocationsFavorites WHERE (@locationId = -1 OR LocationID = @locationId) AND (@favoriteId = -1 OR FavoriteID = @favoriteId)",
                P("@locationId", SqlDbType.Int, favorite.Id1), P("@favoriteId", SqlDbType.Int, favorite.Id2));
        }
    }

    /// <summary>
    /// Writes the ToolQuantityMonitors table: stock limits of a master tool at a location
    /// </summary>
    public class ToolQuantityMonitorsDb
    {
        /// <summary>
        /// The INSERT's VALUES list follows this column order, and the SELECTs return these columns
        /// for ReadMonitor.
        /// </summary>
        private const string COLUMNS = "LocationID, MasterToolID, Minimum, Maximum, ReorderPoint, ReorderQuantity";
        private readonly DbConnection mDbConnection;

        public ToolQuantityMonitorsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public WcfToolQuantityMonitor GetByIds(int locationId, int masterToolId)
        {
            // Find with an always-true predicate returns the first row read, or null when the pair
            // has no monitor.
            return Read(mDbConnection, $"SELECT {COLUMNS} FROM ToolQuantityMonitors WHERE LocationID = @locationId AND MasterToolID = @masterToolId", ReadMonitor,
                P("@locationId", SqlDbType.Int, locationId), P("@masterToolId", SqlDbType.Int, masterToolId)).Find(m => true);
        }

        /// <summary>
        /// The monitors of a location and of every location under it
        /// </summary>
        public List<WcfToolQuantityMonitor> GetListOfAllForLocation(int locationId)
        {
            // The subquery takes every Descendant recorded under the location in LocationsClosure.
            return Read(mDbConnection, $@"SELECT {COLUMNS} FROM ToolQuantityMonitors
                WHERE LocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @locationId)", ReadMonitor,
                P("@locationId", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// The monitors of one master tool at a location and every location under it
        /// </summary>
        public List<WcfToolQuantityMonitor> GetListOfAllForLocation(int locationId, int masterToolId)
        {
            // Reads the monitors of the whole subtree, then filters in memory by master tool.
            return GetListOfAllForLocation(locationId).FindAll(m => m.MasterToolID == masterToolId);
        }

        public void Add(WcfToolQuantityMonitor monitor)
        {
            NonQuery(mDbConnection, $"INSERT INTO ToolQuantityMonitors ({COLUMNS}) VALUES (@locationId, @masterToolId, @minimum, @maximum, @reorderPoint, @reorderQuantity)", Parameters(monitor));
        }

        public void Update(WcfToolQuantityMonitor monitor)
        {
            // LocationID and MasterToolID are the key here, so only the four limits change; a
            // monitor's location or tool is not changed by Update.
            NonQuery(mDbConnection, @"UPDATE ToolQuantityMonitors SET Minimum = @minimum, Maximum = @maximum, ReorderPoint = @reorderPoint, ReorderQuantity = @reorderQuantity
                WHERE LocationID = @locationId AND MasterToolID = @masterToolId", Parameters(monitor));
        }

        public void Delete(WcfToolQuantityMonitor monitor)
        {
            NonQuery(mDbConnection, "DELETE FROM ToolQuantityMonitors WHERE LocationID = @locationId AND MasterToolID = @masterToolId",
                P("@locationId", SqlDbType.Int, monitor.LocationID), P("@masterToolId", SqlDbType.Int, monitor.MasterToolID));
        }

        /// <summary>
        /// The same six parameters serve Add and Update; the UPDATE uses all six names, the two ids
        /// in its WHERE.
        /// </summary>
        private static DbParameter[] Parameters(WcfToolQuantityMonitor m)
        {
            return new[]
            {
                P("@locationId", SqlDbType.Int, m.LocationID), P("@masterToolId", SqlDbType.Int, m.MasterToolID),
                P("@minimum", SqlDbType.Decimal, m.Minimum), P("@maximum", SqlDbType.Decimal, m.Maximum),
                P("@reorderPoint", SqlDbType.Decimal, m.ReorderPoint), P("@reorderQuantity", SqlDbType.Decimal, m.ReorderQuantity),
            };
        }

        private static WcfToolQuantityMonitor ReadMonitor(DbDataReader dr)
        {
            // Limits may be null in the table and come back as null decimals; the two ids are
            // converted directly.
            return new WcfToolQuantityMonitor
            {
                LocationID = Convert.ToInt32(dr["LocationID"]),
                MasterToolID = Convert.ToInt32(dr["MasterToolID"]),
                Minimum = dr["Minimum"] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(dr["Minimum"]),
                Maximum = dr["Maximum"] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(dr["Maximum"]),
                ReorderPoint = dr["ReorderPoint"] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(dr["ReorderPoint"]),
                ReorderQuantity = dr["ReorderQuantity"] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(dr["ReorderQuantity"]),
            };
        }
    }
}
