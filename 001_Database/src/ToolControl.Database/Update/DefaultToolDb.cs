/*
 * Inserts, updates and deletes rows of the DefaultTools table on one shared connection, building
 * each row's column/parameter pairs in Values.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the DefaultTools table
    /// </summary>
    public class DefaultToolDb : IDbUpdaterBulk<WcfDefaultTool>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Passed to InsertWithId, which decides whether the database or defaultTool.Id supplies a
        /// new row's ID.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public DefaultToolDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfDefaultTool defaultTool)
        {
            var values = Values(defaultTool);
            // The ID that InsertWithId returns replaces defaultTool.Id, so the caller's object
            // holds the stored row's ID afterwards.
            defaultTool.Id = InsertWithId(mDbConnection, mUseDbIdentity, "DefaultTools", values, defaultTool.Id);
        }

        public void Add(List<WcfDefaultTool> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfDefaultTool defaultTool)
        {
            DbAccess.Update(mDbConnection, "DefaultTools", Values(defaultTool), "ID = @id", P("@id", SqlDbType.Int, defaultTool.Id));
        }

        public void Delete(int defaultToolId)
        {
            NonQuery(mDbConnection, "DELETE FROM DefaultTools WHERE ID = @id", P("@id", SqlDbType.Int, defaultToolId));
        }

        private static List<(string, DbParameter)> Values(WcfDefaultTool defaultTool)
        {
            // Both Add and Update use this list, so a new column added here is written on insert
            // and on update alike. IssueBehavior is stored as its integer enum value.
            return new List<(string, DbParameter)>
            {
                ("PartNumber", P("@partNumber", SqlDbType.NVarChar, defaultTool.PartNumber)),
                ("Description", P("@description", SqlDbType.NVarChar, defaultTool.Description)),
                ("MasterIdDefault", P("@masterIdDefault", SqlDbType.Int, defaultTool.MasterIdDefault)),
                ("IssueBehavior", P("@issueBehavior", SqlDbType.Int, (int)defaultTool.IssueBehavior)),
            };
        }
    }
}
