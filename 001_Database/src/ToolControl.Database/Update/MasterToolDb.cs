/*
 * Writes master tool rows together with their tags. Add and Update both build one list of columns
 * and parameters from the tool and its user-defined field values, write the MasterTools row, and
 * then set the tool's tag keyed on MasterToolID. Delete clears that tag before it removes the row.
 * The bulk Add sends each item through the single Add in list order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControl.Database.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the MasterTools table with the master tool's tag and user-defined field values
    /// </summary>
    public class MasterToolDb : IDbUpdaterBulk<WcfMasterTool>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Passed unchanged to InsertWithId on every Add.
        /// </summary>
        private readonly bool mUseDbIdentity;
        /// <summary>
        /// Used only in Values, to turn the tool's user-defined fields into extra columns.
        /// </summary>
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public MasterToolDb(DbConnection dbConnection, bool useDbIdentity, IUserDefinedFieldCacheProvider udfCache)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
            mUdfCache = udfCache;
        }

        public void Add(WcfMasterTool masterTool)
        {
            var values = Values(masterTool);
            // The id that InsertWithId returns is written back onto masterTool before SetTag runs,
            // so the tag is stored against the row's final id and the caller's object carries that
            // id.
            masterTool.Id = InsertWithId(mDbConnection, mUseDbIdentity, "MasterTools", values, masterTool.Id);
            TagsTable.SetTag(mDbConnection, "MasterToolID", masterTool.Id, masterTool.Tag);
        }

        public void Add(List<WcfMasterTool> items)
        {
            // Each item gets its own insert and tag write, and each object in the list receives
            // its id.
            items.ForEach(Add);
        }

        public void Update(WcfMasterTool masterTool)
        {
            DbAccess.Update(mDbConnection, "MasterTools", Values(masterTool), "ID = @id", P("@id", SqlDbType.Int, masterTool.Id));
            TagsTable.SetTag(mDbConnection, "MasterToolID", masterTool.Id, masterTool.Tag);
        }

        public void Delete(int masterToolId)
        {
            // A null tag is set first, while the master tool row still exists.
            TagsTable.SetTag(mDbConnection, "MasterToolID", masterToolId, null);
            NonQuery(mDbConnection, "DELETE FROM MasterTools WHERE ID = @id", P("@id", SqlDbType.Int, masterToolId));
        }

        public void ClearTagNotAssignedToMasterTool(int masterToolId, string tag)
        {
            TagsTable.ClearTagNotAssignedTo(mDbConnection, "MasterToolID", masterToolId, tag);
        }

        /// <summary>
        /// Add and Update both use this list, so a column added here is written by both.
        /// IssueBehavior is stored as its int value.
        /// </summary>
        private List<(string, DbParameter)> Values(WcfMasterTool m)
        {
            var values = new List<(string, DbParameter)>
            {
                ("Deactivated", P("@deactivated", SqlDbType.Bit, m.Deactivated)),
                ("PartNumber", P("@partNumber", SqlDbType.NVarChar, m.PartNumber)),
                ("Description", P("@description", SqlDbType.NVarChar, m.Description)),
                ("IssueBehavior", P("@issueBehavior", SqlDbType.Int, (int)m.IssueBehavior)),
                ("ImageUpdated", P("@imageUpdated", SqlDbType.DateTime, m.ImageUpdated)),
                ("IssueUnit", P("@issueUnit", SqlDbType.Int, m.IssueUnit)),
                ("ReturnVerify", P("@returnVerify", SqlDbType.Int, m.ReturnVerify)),
                ("IssueVerify", P("@issueVerify", SqlDbType.Int, m.IssueVerify)),
                ("DefaultTolerance", P("@defaultTolerance", SqlDbType.Int, m.DefaultTolerance)),
                ("RecordChildEvents", P("@recordChildEvents", SqlDbType.Bit, m.RecordChildEvents)),
                ("StatusOnTemplateMismatch", P("@statusOnTemplateMismatch", SqlDbType.Bit, m.StatusOnTemplateMismatch)),
            };
            // The user-defined field columns for the MasterTool target follow the fixed columns.
            values.AddRange(UserDefinedFieldColumns.Values(mDbConnection, mUdfCache, UserDefinedFieldTargets.MasterTool, m.UserDefinedFields));
            return values;
        }
    }
}
