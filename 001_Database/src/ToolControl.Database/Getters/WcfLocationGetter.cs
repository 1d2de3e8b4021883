/*
 * Reads Locations rows into WcfLocation objects, left-joining Tags and LocationsContacts to add
 * the location's tag and contact employee. GetByChildLocationId walks one step up the
 * LocationsClosure table. A second ExtractFromDataReader overload lets callers reuse the mapping
 * with an id they have already read.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Locations table with the location's tag and contact
    /// </summary>
    public class WcfLocationGetter : AbstractGetter<WcfLocation>
    {
        public WcfLocationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Locations";

        protected override string LocalAlias => "loc";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Deactivated", "CustomerID", "Name", "TemplateID", "LocationType", "Notes" };

        /// <summary>
        /// The joined columns are named alias_Tag and alias_ContactID so the reader finds them as
        /// Tag and ContactID. A location with several tags or contacts yields one row per
        /// combination.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags {Alias}_tag ON {Alias}_tag.LocationID = {Alias}.ID", $"{Alias}_tag.Tag AS {Alias}_Tag"),
                new BasicQueryBuilder($"LEFT JOIN LocationsContacts {Alias}_ctc ON {Alias}_ctc.LocationID = {Alias}.ID", $"{Alias}_ctc.EmployeeID AS {Alias}_ContactID")
            };
        }

        /// <summary>
        /// The parent of a location
        /// </summary>
        public WcfLocation GetByChildLocationId(int childLocationId)
        {
            // Depth = 1 picks the direct parent. A root location has no such row, so the subquery
            // gives NULL and the result is null.
            return Get(GetDbQuery($"{Alias}.ID = (SELECT Ancestor FROM LocationsClosure WHERE Descendant = @childId AND Depth = 1)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@childId", SqlDbType.Int, childLocationId) }).FirstOrDefault();
        }

        /// <summary>
        /// The location of a row whose location id the caller has already read
        /// </summary>
        public WcfLocation ExtractFromDataReader(DbDataReader dr, int locationId)
        {
            var location = ExtractFromDataReader(dr);
            // Requires a non-null ID column in the row, since the inner call returns null
            // otherwise. The caller's id then replaces the one that was read.
            location.Id = locationId;
            return location;
        }

        public override WcfLocation ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // The location type goes to the constructor, and Tag and ContactID stay null when the
            // joins found nothing.
            return new WcfLocation((LocationTypes)ReadInt(dr, "LocationType"))
            {
                Id = id.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                CustomerId = ReadString(dr, "CustomerID"),
                Name = ReadString(dr, "Name"),
                TemplateId = ReadNullableInt(dr, "TemplateID"),
                Notes = ReadString(dr, "Notes"),
                Tag = ReadString(dr, "Tag"),
                ContactId = ReadNullableInt(dr, "ContactID"),
            };
        }
    }
}
