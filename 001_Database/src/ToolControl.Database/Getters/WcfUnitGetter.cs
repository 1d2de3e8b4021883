/*
 * Reads Units rows together with each unit's custom text, and can look up the unit a master tool
 * is issued in. GetJoinedGetters creates the text getter and keeps it in a field.
 * ExtractFromDataReader then reads the text columns from the same reader row through that field,
 * so the joins must be built before any row is extracted.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Units table with the unit's text
    /// </summary>
    public class WcfUnitGetter : AbstractGetter<WcfUnit>
    {
        /// <summary>
        /// Null until GetJoinedGetters runs.
        /// </summary>
        private WcfCustomTextGetter mCustomTextGetter;

        public WcfUnitGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Units";

        protected override string LocalAlias => "unit";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "AllowDecimals" };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The text row is joined where its ID equals this unit's CustomTextID, with this
            // getter's alias passed as the parent alias.
            mCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");
            return new List<IQueryBuilder> { mCustomTextGetter };
        }

        /// <summary>
        /// The unit a master tool is issued in, null when it has none
        /// </summary>
        public WcfUnit GetByMasterToolId(int masterToolId, ToolControlSystem.Interfaces.IUserDefinedFieldCacheProvider udfCache)
        {
            // This takes two reads: the master tool first, then the unit by its IssueUnit. A
            // missing master tool or an empty IssueUnit gives null without the second query.
            var issueUnit = new WcfMasterToolGetter(mDbConnection, udfCache).GetByPrimaryKey(masterToolId)?.IssueUnit;
            return issueUnit.HasValue ? GetByPrimaryKey(issueUnit.Value) : null;
        }

        public override WcfUnit ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID means the reader row holds no unit, so null is returned.
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfUnit
            {
                Id = id.Value,
                AllowDecimals = ReadBoolean(dr, "AllowDecimals"),
                CustomText = mCustomTextGetter.ExtractFromDataReader(dr)
            };
        }
    }
}
