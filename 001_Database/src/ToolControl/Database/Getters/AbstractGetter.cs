/*
 * Fixes the key type of the two-parameter getter base to int and adds integer-ID queries against
 * the derived class's Table, using the shared mDbConnection. Primary-key lookups filter on the
 * alias's ID column through a single @targetId parameter. The max-ID and next-local-ID helpers
 * each run one scalar command and convert its result to int.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace ToolControl.Database.Getters
{
    public abstract class AbstractGetter<T_GET> : AbstractGetter<T_GET, int> where T_GET : class
    {
        protected AbstractGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
		{
        }

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>()
            {
                new Tuple<string, DbParameter>(Alias + ".ID = @targetId", DalFactory.GetDbParameter("@targetId", System.Data.SqlDbType.Int, key))
            };
        }

        internal override string PrimaryKey => Alias + "_ID";

		public virtual int GetMaxId()
        {
            return GetMaxId("ID");
        }

        protected int GetMaxId(string idColumnName)
        {
            // MAX over no rows is NULL, and COALESCE turns that into 0, so an empty table reports
            // 0.
            var query = "SELECT COALESCE(MAX(" + idColumnName + "),0) FROM " + Table;
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        public virtual int GetNextAvailableLocalId()
        {
            return GetNextAvailableLocalId("ID");
        }

        protected int GetNextAvailableLocalId(string idColumnName)
        {
            using (var cmd = DalFactory.GetDbCommand(Update.QueryStrings.NextAvailableLocalizedIDQuery(Table, idColumnName), mDbConnection))
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        public int? ExtractIdFromDataReader(DbDataReader dr)
        {
            return ReadNullableInt(dr, "ID");
        }
    }
}
