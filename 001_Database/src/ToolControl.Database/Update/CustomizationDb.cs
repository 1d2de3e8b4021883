/*
 * Writes rows of the Customizations table and of the two tables that record each employee's and
 * each location's default customization per customization type. Add, Update and Delete build
 * column/parameter pairs with Values and pass them to the DbAccess helpers on the shared
 * connection. Every change to a default table goes through SetDefault, ClearDefault or
 * UpdateRelationships, parameterized only by table name and owner column. SetDefault deletes
 * before it inserts, so an owner keeps at most one default row per type through these methods. A
 * customization must already have its ID before it is used as a default, because every relation
 * row is built from customization.ID.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Customizations table and the defaults employees and locations use (EmployeeDefaultCustomizations,
    /// LocationDefaultCustomizations: one customization per owner and type)
    /// </summary>
    public class CustomizationDb : IDbUpdaterBulk<WcfCustomization>
    {
        /// <summary>
        /// Table names are put straight into the SQL text, so they must match the database schema
        /// exactly.
        /// </summary>
        private const string EMPLOYEE_DEFAULTS = "EmployeeDefaultCustomizations";
        private const string LOCATION_DEFAULTS = "LocationDefaultCustomizations";

        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Passed on to InsertWithId, which decides how new rows get their ID.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public CustomizationDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfCustomization customization)
        {
            // The ID that InsertWithId returns is written back to the object, so callers can use
            // it right away, for example in SetEmployeeDefault.
            customization.ID = InsertWithId(mDbConnection, mUseDbIdentity, "Customizations", Values(customization), customization.ID);
        }

        public void Add(List<WcfCustomization> customizations)
        {
            customizations.ForEach(Add);
        }

        public void Update(WcfCustomization customization)
        {
            DbAccess.Update(mDbConnection, "Customizations", Values(customization), "ID = @id", P("@id", SqlDbType.Int, customization.ID));
        }

        public void Delete(int id)
        {
            // Only the Customizations row is removed; the default tables are not touched here.
            NonQuery(mDbConnection, "DELETE FROM Customizations WHERE ID = @id", P("@id", SqlDbType.Int, id));
        }

        public int? GetEmployeeDefaultIdForType(int employeeId, CustomizationTypes type)
        {
            // Null when the employee has no default row for this type.
            return new WcfEmployeeCustomizationRelationGetter(mDbConnection).GetByPrimaryKey((employeeId, type))?.CustomizationId;
        }

        public int? GetLocationDefaultIdForType(int locationId, CustomizationTypes type)
        {
            return new WcfLocationCustomizationRelationGetter(mDbConnection).GetByPrimaryKey((locationId, type))?.CustomizationId;
        }

        public void SetEmployeeDefault(WcfCustomization customization, int employeeId)
        {
            // Replaces any default of the same type the employee already had, whichever
            // customization it pointed to.
            SetDefault(EMPLOYEE_DEFAULTS, "EmployeeID", new WcfCustomizationRelation(employeeId, customization.ID, customization.CustomizationType));
        }

        public void ClearEmployeeDefault(WcfCustomization customization, int employeeId)
        {
            // Deletes only when this very customization is the employee's default, so a default
            // that points to another customization stays.
            ClearDefault(EMPLOYEE_DEFAULTS, "EmployeeID", customization, employeeId);
        }

        public void SetLocationDefault(WcfCustomization customization, int locationId)
        {
            SetDefault(LOCATION_DEFAULTS, "LocationID", new WcfCustomizationRelation(locationId, customization.ID, customization.CustomizationType));
        }

        public void ClearLocationDefault(WcfCustomization customization, int locationId)
        {
            ClearDefault(LOCATION_DEFAULTS, "LocationID", customization, locationId);
        }

        /// <summary>
        /// Makes the customization the default of exactly these employees (none when null)
        /// </summary>
        public void UpdateEmployeeRelationships(WcfCustomization customization, List<int> employeeIds)
        {
            UpdateRelationships(EMPLOYEE_DEFAULTS, "EmployeeID", customization, employeeIds);
        }

        /// <summary>
        /// Makes the customization the default of exactly these locations (none when null)
        /// </summary>
        public void UpdateLocationRelationships(WcfCustomization customization, List<int> locationIds)
        {
            UpdateRelationships(LOCATION_DEFAULTS, "LocationID", customization, locationIds);
        }

        public void AddEmployeeRelations(List<WcfCustomizationRelation> relations)
        {
            // A null list writes nothing; each relation replaces the owner's current default of
            // its type.
            relations?.ForEach(r => SetDefault(EMPLOYEE_DEFAULTS, "EmployeeID", r));
        }

        public void AddLocationRelations(List<WcfCustomizationRelation> relations)
        {
            relations?.ForEach(r => SetDefault(LOCATION_DEFAULTS, "LocationID", r));
        }

        private void UpdateRelationships(string table, string ownerColumn, WcfCustomization customization, List<int> ownerIds)
        {
            // Every owner that had this customization as its default loses it first. For example,
            // if customization 7 is the default of employees 1 and 2 and ownerIds is [2, 3], all
            // rows for 7 are deleted, then rows for 2 and 3 are inserted, so employee 1 ends with
            // no default of that type.
            NonQuery(mDbConnection, $"DELETE FROM {table} WHERE CustomizationID = @id", P("@id", SqlDbType.Int, customization.ID));
            // A null list leaves the customization as nobody's default.
            foreach (var ownerId in ownerIds ?? Enumerable.Empty<int>())
            {
                SetDefault(table, ownerColumn, new WcfCustomizationRelation(ownerId, customization.ID, customization.CustomizationType));
            }
        }

        private void SetDefault(string table, string ownerColumn, WcfCustomizationRelation relation)
        {
            // The delete comes first so the insert never adds a second row for the same owner and
            // type.
            NonQuery(mDbConnection, $"DELETE FROM {table} WHERE {ownerColumn} = @owner AND CustomizationType = @type",
                P("@owner", SqlDbType.Int, relation.OwnerId), P("@type", SqlDbType.Int, (int)relation.CustomizationType));
            NonQuery(mDbConnection, $"INSERT INTO {table} ({ownerColumn}, CustomizationType, CustomizationID) VALUES (@owner, @type, @id)",
                P("@owner", SqlDbType.Int, relation.OwnerId), P("@type", SqlDbType.Int, (int)relation.CustomizationType), P("@id", SqlDbType.Int, relation.CustomizationId));
        }

        private void ClearDefault(string table, string ownerColumn, WcfCustomization customization, int ownerId)
        {
            // Matching on both owner and customization ID leaves other owners and other types
            // alone.
            NonQuery(mDbConnection, $"DELETE FROM {table} WHERE {ownerColumn} = @owner AND CustomizationID = @id",
                P("@owner", SqlDbType.Int, ownerId), P("@id", SqlDbType.Int, customization.ID));
        }

        private static List<(string, DbParameter)> Values(WcfCustomization c)
        {
            // ID is not in this list; Add passes it to InsertWithId separately, and Update uses it
            // in the WHERE clause.
            return new List<(string, DbParameter)>
            {
                ("CustomizationType", P("@customizationType", SqlDbType.Int, (int)c.CustomizationType)),
                ("Name", P("@name", SqlDbType.NVarChar, c.Name)),
                ("OwnerId", P("@ownerId", SqlDbType.Int, c.OwnerId)),
                ("SerializedData", P("@serializedData", SqlDbType.NVarChar, c.SerializedData)),
            };
        }
    }
}
