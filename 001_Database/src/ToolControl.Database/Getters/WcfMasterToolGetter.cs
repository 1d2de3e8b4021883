using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the MasterTools table with the master tool's tag
    /// </summary>
    public class WcfMasterToolGetter : AbstractGetter<WcfMasterTool>
    {
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public WcfMasterToolGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
            mUdfCache = udfCache;
        }

        public override string Table => "MasterTools";

        protected override string LocalAlias => "mt";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Deactivated", "PartNumber", "Description", "IssueBehavior", "ImageUpdated", "IssueUnit", "ReturnVerify", "IssueVerify",
            "DefaultTolerance", "RecordChildEvents", "StatusOnTemplateMismatch"
        };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags {Alias}_tag ON {Alias}_tag.MasterToolID = {Alias}.ID", $"{Alias}_tag.Tag AS {Alias}_Tag")
            };
        }

        public override WcfMasterTool ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfMasterTool
            {
                Id = id.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                PartNumber = ReadString(dr, "PartNumber"),
                Description = ReadString(dr, "Description"),
                IssueBehavior = (IssueBehavior)ReadInt(dr, "IssueBehavior"),
                ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                IssueUnit = ReadNullableInt(dr, "IssueUnit"),
                ReturnVerify = ReadNullableInt(dr, "ReturnVerify"),
                IssueVerify = ReadNullableInt(dr, "IssueVerify"),
                DefaultTolerance = ReadNullableInt(dr, "DefaultTolerance"),
                RecordChildEvents = ReadBoolean(dr, "RecordChildEvents"),
                StatusOnTemplateMismatch = ReadBoolean(dr, "StatusOnTemplateMismatch"),
                Tag = ReadString(dr, "Tag"),
            };
        }
    }
}
