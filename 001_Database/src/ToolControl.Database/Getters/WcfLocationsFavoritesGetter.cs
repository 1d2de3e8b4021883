/*
 * Reads LocationsFavorites rows as WcfIdRelation pairs and uses the pair itself as the key, so the
 * shared base identifies a row by both columns. Lookups return the favorites of one location, or
 * of every location above it in the tree via the LocationsClosure table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the LocationsFavorites table: Id1 the location, Id2 its favorite
    /// </summary>
    public class WcfLocationsFavoritesGetter : AbstractGetter<WcfIdRelation, WcfIdRelation>
    {
        public WcfLocationsFavoritesGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "LocationsFavorites";

        protected override string LocalAlias => "fav";

        protected override List<string> ColumnNames { get; } = new List<string> { "LocationID", "FavoriteID" };

        /// <summary>
        /// Two key columns joined by a comma, in the alias_column form of the select list, e.g.
        /// fav_LocationID, fav_FavoriteID.
        /// </summary>
        internal override string PrimaryKey => Alias + "_LocationID, " + Alias + "_FavoriteID";

        /// <summary>
        /// Both conditions are returned, so a lookup matches only the exact pair: Id1 binds
        /// LocationID and Id2 binds FavoriteID.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(WcfIdRelation key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".LocationID = @locationId", DalFactory.GetDbParameter("@locationId", SqlDbType.Int, key.Id1)),
                new Tuple<string, DbParameter>(Alias + ".FavoriteID = @favoriteId", DalFactory.GetDbParameter("@favoriteId", SqlDbType.Int, key.Id2))
            };
        }

        public List<WcfIdRelation> FilterByLocationId(int locationId)
        {
            return Get(GetDbQuery(Alias + ".LocationID = @locationId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) });
        }

        /// <summary>
        /// The favorites kept at the location and at the locations above it
        /// </summary>
        public List<WcfIdRelation> FilterByLocationTreeBranch(int locationId)
        {
            // Every Ancestor recorded for the location counts. For location 7 under 3 under 1, the
            // favorites of 3 and 1 come back, and those of 7 too if the closure holds a 7-to-7
            // row.
            return Get(GetDbQuery(Alias + ".LocationID IN (SELECT Ancestor FROM LocationsClosure WHERE Descendant = @locationId)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) });
        }

        public override WcfIdRelation ExtractFromDataReader(DbDataReader dr)
        {
            int? locationId = ReadNullableInt(dr, "LocationID");
            if (!locationId.HasValue)
            {
                return null;
            }
            return new WcfIdRelation { Id1 = locationId.Value, Id2 = ReadInt(dr, "FavoriteID") };
        }
    }
}
