/*
 * Keeps Locations rows and their tags in step. Add and Update write the same column set from
 * Values, then set the tag for the location's id through TagsTable. The other methods clear a
 * template or customer id from rows, check for active locations of a type, or ask the location
 * getter for the next local id.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Locations table (and the location's tag)
    /// </summary>
    public class LocationDb : IDbUpdaterBulk<WcfLocation>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Passed to InsertWithId on each Add to choose how the new row's id is given.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public LocationDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfLocation location)
        {
            var values = Values(location);
            // The returned id is written back before the tag is set, so the tag is stored against
            // the row just inserted.
            location.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Locations", values, location.Id);
            TagsTable.SetTag(mDbConnection, "LocationID", location.Id, location.Tag);
        }

        public void Add(List<WcfLocation> items)
        {
            items.ForEach(Add);
        }

        /// <summary>
        /// The next id a device may give a location of its own (below the service's ids)
        /// </summary>
        public int GetNextAvailableId()
        {
            return new Getters.WcfLocationGetter(mDbConnection).GetNextAvailableLocalId();
        }

        public void Update(WcfLocation location)
        {
            // Sends the same columns as Add, keyed by ID; the id itself is not changed.
            DbAccess.Update(mDbConnection, "Locations", Values(location), "ID = @id", P("@id", SqlDbType.Int, location.Id));
            TagsTable.SetTag(mDbConnection, "LocationID", location.Id, location.Tag);
        }

        public void ClearTemplateFromAllLocations(int templateId)
        {
            // Every location using the template is left with no template; other locations are
            // untouched.
            NonQuery(mDbConnection, "UPDATE Locations SET TemplateID = NULL WHERE TemplateID = @templateId", P("@templateId", SqlDbType.Int, templateId));
        }

        public bool HasActiveLocationType(LocationTypes locationType)
        {
            // Only rows with Deactivated = 0 count; a non-null scalar means at least one such row
            // exists.
            return Scalar(mDbConnection, "SELECT 1 FROM Locations WHERE LocationType = @type AND Deactivated = 0",
                P("@type", SqlDbType.Int, (int)locationType)) != null;
        }

        public void ClearTagNotAssignedToLocation(int locationId, string tag)
        {
            TagsTable.ClearTagNotAssignedTo(mDbConnection, "LocationID", locationId, tag);
        }

        /// <summary>
        /// Frees the customer id from any other location (on a device, the service has already moved it)
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int locationId, string customerId)
        {
            // A null customer id is skipped: CustomerID = NULL would match no row in SQL anyway.
            if (customerId != null)
            {
                NonQuery(mDbConnection, "UPDATE Locations SET CustomerID = NULL WHERE CustomerID = @customerId AND ID <> @id",
                    P("@customerId", SqlDbType.NVarChar, customerId), P("@id", SqlDbType.Int, locationId));
            }
        }

        /// <summary>
        /// Column list shared by Add and Update; LocationType goes in as the enum's int value.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfLocation location)
        {
            return new List<(string, DbParameter)>
            {
                ("Deactivated", P("@deactivated", SqlDbType.Bit, location.Deactivated)),
                ("CustomerID", P("@customerId", SqlDbType.NVarChar, location.CustomerId)),
                ("Name", P("@name", SqlDbType.NVarChar, location.Name)),
                ("TemplateID", P("@templateId", SqlDbType.Int, location.TemplateId)),
                ("LocationType", P("@locationType", SqlDbType.Int, (int)location.LocationType)),
                ("Notes", P("@notes", SqlDbType.NVarChar, location.Notes)),
            };
        }
    }
}
