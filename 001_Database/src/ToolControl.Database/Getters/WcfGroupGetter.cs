/*
 * Reads Groups rows into WcfGroup objects and finds groups by where their home location sits in
 * the location tree. Both tree lookups share HomeLocationUnderFilter, which tests membership in
 * LocationsClosure through the @ancestorId parameter, so each caller must bind that name.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Groups table
    /// </summary>
    public class WcfGroupGetter : AbstractGetter<WcfGroup>
    {
        public WcfGroupGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Groups";

        protected override string LocalAlias => "grp";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Deactivated", "Name", "HomeLocationID" };

        /// <summary>
        /// The groups whose home location is the location or under it
        /// </summary>
        public List<WcfGroup> FilterByHomeLocationAncestor(int ancestorLocationId)
        {
            return Get(GetDbQuery(new List<string> { HomeLocationUnderFilter }),
                new List<DbParameter> { DalFactory.GetDbParameter("@ancestorId", System.Data.SqlDbType.Int, ancestorLocationId) });
        }

        /// <summary>
        /// The group when its home location is the location or under it, else null
        /// </summary>
        public WcfGroup GetByIdAndHomeLocationAncestor(int groupId, int ancestorLocationId)
        {
            // Both conditions apply, so a group is returned only when its id matches and its home
            // location lies in the subtree.
            var groups = Get(GetDbQuery(new List<string> { Alias + ".ID = @id", HomeLocationUnderFilter }), new List<DbParameter>
            {
                DalFactory.GetDbParameter("@id", System.Data.SqlDbType.Int, groupId),
                DalFactory.GetDbParameter("@ancestorId", System.Data.SqlDbType.Int, ancestorLocationId)
            });
            // Null covers both an unknown group id and a group outside the subtree, and the caller
            // cannot tell them apart.
            return groups.Count > 0 ? groups[0] : null;
        }

        private string HomeLocationUnderFilter => Alias + ".HomeLocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @ancestorId)";

        public override WcfGroup ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfGroup
            {
                Id = id.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                Name = ReadString(dr, "Name"),
                HomeLocationId = ReadInt(dr, "HomeLocationID"),
            };
        }
    }
}
