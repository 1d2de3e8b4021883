/*
 * Reads DefaultTools rows into WcfNewToolMasterInfo objects through the query machinery of
 * AbstractGetter, joined to MasterTools for each row's issue unit. GetJoinedGetters adds the join,
 * ColumnNames lists the base columns, and ExtractFromDataReader turns each row into one object.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the DefaultTools table with the issue unit of each default's master tool
    /// </summary>
    public class WcfNewToolMasterInfoGetter : AbstractGetter<WcfNewToolMasterInfo>
    {
        public WcfNewToolMasterInfoGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "DefaultTools";

        protected override string LocalAlias => "ntmi";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "PartNumber", "Description", "MasterIdDefault", "IssueBehavior" };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // A LEFT JOIN, so a default tool whose MasterIdDefault matches no MasterTools row
            // still comes back, with a null issue unit.
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN MasterTools {Alias}_mt ON {Alias}_mt.ID = {Alias}.MasterIdDefault", $"{Alias}_mt.IssueUnit AS {Alias}_IssueUnit")
            };
        }

        /// <summary>
        /// The default tools a device made itself for master tools it made itself: part numbers the service does not know yet
        /// </summary>
        public List<WcfNewToolMasterInfo> FilterByLocalIdAndLocalMasterIdDefault()
        {
            // Both ids must lie below LOCAL_RESERVED_ID_LIMIT, the range a device numbers its own
            // rows in; ids from the limit up belong to the service.
            return Get(GetDbQuery($"{Alias}.ID < {TableCreation.LOCAL_RESERVED_ID_LIMIT} AND {Alias}.MasterIdDefault < {TableCreation.LOCAL_RESERVED_ID_LIMIT}"), null);
        }

        public override WcfNewToolMasterInfo ExtractFromDataReader(DbDataReader dr)
        {
            // A row without an ID gives null instead of an object, and its other columns are not
            // read.
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfNewToolMasterInfo(id.Value, ReadString(dr, "PartNumber"), ReadString(dr, "Description"),
                ReadInt(dr, "MasterIdDefault"), (IssueBehavior)ReadInt(dr, "IssueBehavior"), ReadNullableInt(dr, "IssueUnit"));
        }
    }
}
