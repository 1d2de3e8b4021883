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
