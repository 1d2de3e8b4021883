using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the UserDefinedFields table with the field's name text
    /// </summary>
    public class WcfUserDefinedFieldGetter : AbstractGetter<WcfUserDefinedField>
    {
        private WcfCustomTextGetter mNameTextGetter;

        public WcfUserDefinedFieldGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "UserDefinedFields";

        protected override string LocalAlias => "udf";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "TargetTable", "DataType" };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mNameTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".NameTextID");
            return new List<IQueryBuilder> { mNameTextGetter };
        }

        public override WcfUserDefinedField ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfUserDefinedField
            {
                ID = id.Value,
                TargetTable = (UserDefinedFieldTargets)ReadInt(dr, "TargetTable"),
                DataType = (UserDefinedFieldDataTypes)ReadInt(dr, "DataType"),
                NameText = mNameTextGetter.ExtractFromDataReader(dr),
            };
        }
    }
}
