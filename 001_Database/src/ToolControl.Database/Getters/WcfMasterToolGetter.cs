/*
 * Reads MasterTools rows into WcfMasterTool objects, with the tag from a left join on Tags, and
 * builds filters for master tool searches. AddFiltering only appends conditions and parameters to
 * lists the caller owns and later passes to a query of this getter. Two lookups split master tools
 * by LOCAL_RESERVED_ID_LIMIT: ids below it were made on the device, and ids at or above it came
 * from the service.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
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

        /// <summary>
        /// The tag column is selected as alias_Tag so ExtractFromDataReader reads it as Tag. The
        /// join alias alias_tag is the name the tag filter in AddFiltering refers to.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags {Alias}_tag ON {Alias}_tag.MasterToolID = {Alias}.ID", $"{Alias}_tag.Tag AS {Alias}_Tag")
            };
        }

        /// <summary>
        /// Adds the conditions (and joins) of the filters given to a query of this getter
        /// </summary>
        public void AddFiltering(List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, bool? deactivated, string partNumber,
            int? issueBehavior, int? returnVerify, int? issueVerify, string tag, string descriptionSearch)
        {
            // Adds a condition and its parameter together so the two lists stay in step.
            void Add(string condition, string name, SqlDbType type, object value)
            {
                filters.Add(condition);
                parameters.Add(DalFactory.GetDbParameter(name, type, value));
            }
            // A null argument adds no condition, while an empty string still does, e.g. partNumber
            // "" filters on PartNumber = ''. The @mt prefix keeps these parameter names apart from
            // names such as @partNumber used by other queries.
            if (deactivated.HasValue) Add($"{Alias}.Deactivated = @mtDeactivated", "@mtDeactivated", SqlDbType.Bit, deactivated.Value);
            if (partNumber != null) Add($"{Alias}.PartNumber = @mtPartNumber", "@mtPartNumber", SqlDbType.NVarChar, partNumber);
            if (issueBehavior.HasValue) Add($"{Alias}.IssueBehavior = @mtIssueBehavior", "@mtIssueBehavior", SqlDbType.Int, issueBehavior.Value);
            if (returnVerify.HasValue) Add($"{Alias}.ReturnVerify = @mtReturnVerify", "@mtReturnVerify", SqlDbType.Int, returnVerify.Value);
            if (issueVerify.HasValue) Add($"{Alias}.IssueVerify = @mtIssueVerify", "@mtIssueVerify", SqlDbType.Int, issueVerify.Value);
            // Valid only in a query that includes this getter's Tags join, since it names the
            // alias_tag table.
            if (tag != null) Add($"{Alias}_tag.Tag = @mtTag", "@mtTag", SqlDbType.NVarChar, tag);
            // Matches anywhere in the description: "drill" becomes "%drill%", which matches "Twist
            // drill". Any % or _ inside the search text also acts as a wildcard.
            if (descriptionSearch != null) Add($"{Alias}.Description LIKE @mtDescription", "@mtDescription", SqlDbType.NVarChar, "%" + descriptionSearch + "%");
        }

        /// <summary>
        /// The master tools a device made itself that its tools use but no default tool names: part numbers the service does not know yet
        /// </summary>
        public List<WcfMasterTool> FilterByLocalIdsNotReferencedByDefaultAndAssignedToTools()
        {
            // All three conditions must hold: a local id, no DefaultTools row naming it as
            // MasterIdDefault, and at least one Tools row using it. EXISTS keeps each master tool
            // once.
            return Get(GetDbQuery($"{Alias}.ID < {TableCreation.LOCAL_RESERVED_ID_LIMIT}"
                + $" AND NOT EXISTS (SELECT 1 FROM DefaultTools d WHERE d.MasterIdDefault = {Alias}.ID)"
                + $" AND EXISTS (SELECT 1 FROM Tools t WHERE t.MasterToolID = {Alias}.ID)"), null);
        }

        /// <summary>
        /// The master tools with the service's ids that the device's tools use
        /// </summary>
        public List<WcfMasterTool> FilterByNonLocalIdsAssignedToTools()
        {
            // Uses the same tool-use test as above, but for ids at or above the limit and with no
            // check on DefaultTools.
            return Get(GetDbQuery($"{Alias}.ID >= {TableCreation.LOCAL_RESERVED_ID_LIMIT} AND EXISTS (SELECT 1 FROM Tools t WHERE t.MasterToolID = {Alias}.ID)"), null);
        }

        /// <summary>
        /// The master tool the tool is an instance of
        /// </summary>
        public WcfMasterTool GetByToolId(int toolId)
        {
            // The tool id is an int written into the SQL text, so no parameters are passed. An
            // unknown tool makes the subquery NULL and the result null.
            return Get(GetDbQuery($"{Alias}.ID = (SELECT t.MasterToolID FROM Tools t WHERE t.ID = {toolId})"), null).FirstOrDefault();
        }

        public override WcfMasterTool ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // IssueBehavior is cast from a non-null int. IssueUnit, ReturnVerify, IssueVerify and
            // DefaultTolerance stay null when unset, and Tag stays null when no tag row was
            // joined.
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
