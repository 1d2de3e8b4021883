/*
 * Reads MaintenanceTypes rows into WcfMaintenanceType objects whose text comes from a CustomText
 * row joined under this getter's alias. GetJoinedGetters creates the WcfCustomTextGetter that
 * ExtractFromDataReader later uses, so the joins must be built before any row is read.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the MaintenanceTypes table with the type's text
    /// </summary>
    public class WcfMaintenanceTypeGetter : AbstractGetter<WcfMaintenanceType>
    {
        private WcfCustomTextGetter mCustomTextGetter;

        public WcfMaintenanceTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "MaintenanceTypes";

        protected override string LocalAlias => "mtype";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID" };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The text getter inherits this alias and joins on its ID being equal to this row's
            // CustomTextID.
            mCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");
            return new List<IQueryBuilder> { mCustomTextGetter };
        }

        public override WcfMaintenanceType ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // CustomText is null when the type has no CustomText row, since the text getter
            // returns null for a missing ID.
            return new WcfMaintenanceType
            {
                Id = id.Value,
                CustomText = mCustomTextGetter.ExtractFromDataReader(dr),
            };
        }
    }
}
