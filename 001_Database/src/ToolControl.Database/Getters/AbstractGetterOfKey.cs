/*
 * Builds SELECT statements from a table's column list plus any joined getters, runs them on one
 * connection and turns each row into an item through ExtractFromDataReader. Every column is
 * selected as Alias_Column and read back under that name, so several getters can share one query,
 * a joined getter's alias being prefixed by its parent's. The ORDER BY is kept apart from the
 * query so the paging wrappers can put it outside a subquery; paging adds @pagingOffset and
 * @pagingLimit and reads the total from a count column added to every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Common;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads T_GET from its table (and the tables of its joined getters) by key T_KEY.
    /// Each column is selected as Alias_Column, so getters can be joined into one query.
    /// </summary>
    public abstract class AbstractGetter<T_GET, T_KEY> : IQueryBuilder where T_GET : class
    {
        protected const string TOTAL_COUNT_COLUMN = "PagingTotalCount";

        protected DbConnection mDbConnection;
        private readonly string mInheritedAlias;
        private readonly string mLeftJoinToParent;

        /// <summary>
        /// GetJoinedGetters runs inside this constructor, so an override sees the subclass's field
        /// initializers and the values set here, but nothing set in the subclass's constructor
        /// body.
        /// </summary>
        protected AbstractGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
        {
            mDbConnection = dbConnection;
            mInheritedAlias = inheritedAlias;
            mLeftJoinToParent = leftJoinToParent;
            JoinedGetters = GetJoinedGetters();
        }

        public abstract string Table { get; }

        protected abstract string LocalAlias { get; }

        protected abstract List<string> ColumnNames { get; }

        internal abstract string PrimaryKey { get; }

        internal abstract List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(T_KEY key);

        public abstract T_GET ExtractFromDataReader(DbDataReader dr);

        /// <summary>
        /// With inherited alias "loc" and local alias "cfg" this is "loc_cfg", and the LocationID
        /// column is then selected as loc_cfg_LocationID.
        /// </summary>
        public string Alias => string.IsNullOrEmpty(mInheritedAlias) ? LocalAlias : mInheritedAlias + "_" + LocalAlias;

        protected virtual string TableWithAlias => Table + " AS " + Alias;

        protected virtual string OrderBy => "ORDER BY " + PrimaryKey;

        /// <summary>
        /// True when one item is read from several rows (joined lists), so paging counts items, not rows
        /// </summary>
        protected virtual bool SingleItemRequiresMutipleReads => false;

        protected List<IQueryBuilder> JoinedGetters { get; }

        protected virtual List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>();
        }

        /// <summary>
        /// The stored text follows "Alias.", so it must complete the ON condition; without it the
        /// getter has no join to a parent and this is null.
        /// </summary>
        public virtual string JoinToParent => mLeftJoinToParent == null ? null : $"LEFT JOIN {TableWithAlias} ON {Alias}.{mLeftJoinToParent}";

        public string InnerJoin => $"INNER JOIN {TableWithAlias} ON {Alias}";

        /// <summary>
        /// Own columns first, then those of the joined getters; blank parts are dropped so no stray
        /// comma appears when a getter has no joins.
        /// </summary>
        public virtual string Selects => string.Join(", ", new[] { string.Join(", ", ColumnNames.Select(c => $"{Alias}.[{c}] AS {Alias}_{c}")), SelectsGet(JoinedGetters) }.Where(s => !string.IsNullOrWhiteSpace(s)));

        public virtual string Joins => JoinsGet(JoinedGetters);

        public virtual void RefreshDbConnection(DbConnection newConnection)
        {
            mDbConnection = newConnection;
            foreach (var joinedGetter in JoinedGetters)
            {
                joinedGetter.RefreshDbConnection(newConnection);
            }
        }

        #region Query building

        protected static string SelectsGet(List<IQueryBuilder> builders)
        {
            return string.Join(", ", builders.Select(b => b.Selects).Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        protected static string JoinsGet(List<IQueryBuilder> builders)
        {
            // Each joined getter adds its join to this table followed by its own nested joins, so
            // a table is always joined before the getters that join onto it.
            return string.Join("\n", builders.SelectMany(b => new[] { b.JoinToParent, b.Joins }).Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        protected string BuildQuery(string selects, string joins, string additionalJoins, List<string> filters)
        {
            var query = $"SELECT {selects}\nFROM {TableWithAlias}\n{joins}\n{additionalJoins}";
            // Blank filters are dropped and each remaining one is wrapped in parentheses: ["a =
            // 1", "b = 2 OR c = 3"] becomes WHERE (a = 1) AND (b = 2 OR c = 3), so an OR cannot
            // widen the other conditions.
            var conditions = filters?.Where(f => !string.IsNullOrWhiteSpace(f)).ToList();
            if (conditions != null && conditions.Count > 0)
            {
                query += "\nWHERE (" + string.Join(") AND (", conditions) + ")";
            }
            return query;
        }

        /// <summary>
        /// The ordering is returned apart because the paging wrappers use the query as a subquery
        /// and place the ORDER BY outside it.
        /// </summary>
        protected (string Query, string OrderBy) GetDbQuerySplitOrderBy(List<string> filters = null, string additionalJoins = null)
        {
            return (BuildQuery(Selects, Joins, additionalJoins, filters), OrderBy);
        }

        protected virtual string GetDbQuery(List<string> filters = null, string additionalJoins = null, string orderByOverride = null)
        {
            var query = GetDbQuerySplitOrderBy(filters, additionalJoins);
            return query.Query + "\n" + (orderByOverride ?? query.OrderBy);
        }

        protected string GetDbQuery(string filters, string additionalJoins = null)
        {
            return GetDbQuery(filters == null ? null : new List<string> { filters }, additionalJoins);
        }

        /// <summary>
        /// Pages by item: the rows of the items whose keys fall in the page, with the count of all items in every row
        /// </summary>
        protected string GetPagingQuery_MultiRowItemRead(string query, string orderBy, string primaryKey, string orderByOverride)
        {
            // PrimaryKey may list several comma-separated columns, given in Alias_Column form
            // since those are the names the wrapped query exposes.
            var keys = primaryKey.Split(',').Select(k => k.Trim()).ToList();
            var keyList = string.Join(", ", keys);
            // The inner query groups by key, so COUNT(*) OVER() counts items, and takes one page
            // of keys in key order; the join then brings back every row of those items. With items
            // of 2, 1 and 4 rows, offset 0 and limit 2 return the 3 rows of the first two keys,
            // each with a total of 3.
            return $@"SELECT pq.*, pk.{TOTAL_COUNT_COLUMN} FROM ({query}) pq
INNER JOIN (SELECT {keyList}, COUNT(*) OVER() AS {TOTAL_COUNT_COLUMN} FROM ({query}) pkq GROUP BY {keyList} ORDER BY {keyList} {LimitOffset()}) pk
ON {string.Join(" AND ", keys.Select(k => $"pq.{k} = pk.{k}"))}
{orderByOverride ?? orderBy}";
        }

        protected string GetPagingQuery(string query, string orderBy)
        {
            // The window count is taken over all rows before the offset and limit apply, so it is
            // the full result size; SQL Server's OFFSET form needs orderBy to be a real ORDER BY.
            return $"SELECT pq.*, COUNT(*) OVER() AS {TOTAL_COUNT_COLUMN} FROM ({query}) pq {orderBy} {LimitOffset()}";
        }

        private static string LimitOffset()
        {
            return DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLServer
                ? "OFFSET @pagingOffset ROWS FETCH NEXT @pagingLimit ROWS ONLY"
                : "LIMIT @pagingLimit OFFSET @pagingOffset";
        }

        #endregion

        #region Get

        public T_GET GetByPrimaryKey(T_KEY key)
        {
            var keyFilters = GetPrimaryKeyFilters(key);
            return Get(GetDbQuery(keyFilters.Select(f => f.Item1).ToList()), keyFilters.Select(f => f.Item2).ToList()).FirstOrDefault();
        }

        public DbCache<T_GET, T_KEY> GetPrimaryKeyCache()
        {
            // Each call makes a new cache with its own dictionary; a key with no row is stored as
            // null and not read again.
            return new DbCache<T_GET, T_KEY>(GetByPrimaryKey);
        }

        public List<T_GET> FilterByPrimaryKeys(IEnumerable<T_KEY> keys)
        {
            // Runs one query per key; keys with no row are dropped, order follows the keys, and a
            // repeated key yields its item twice.
            return keys.Select(GetByPrimaryKey).Where(item => item != null).ToList();
        }

        public List<T_GET> GetAll()
        {
            return Get(GetDbQuery(), null);
        }

        public List<T_GET> GetAll(int offset, int limit, out int count)
        {
            return GetAll(offset, limit, out count, null);
        }

        protected virtual List<T_GET> GetAll(int offset, int limit, out int count, string orderByOverride = null, List<string> filters = null, string additionalJoins = null, List<DbParameter> parameters = null)
        {
            var query = GetDbQuerySplitOrderBy(filters, additionalJoins);
            // Multi-row items are paged by key, others by row; orderByOverride takes the place of
            // the default ordering in either case.
            var pagingQuery = SingleItemRequiresMutipleReads
                ? GetPagingQuery_MultiRowItemRead(query.Query, query.OrderBy, PrimaryKey, orderByOverride)
                : GetPagingQuery(query.Query, orderByOverride ?? query.OrderBy);
            return Get(pagingQuery, parameters, offset, limit, out count);
        }

        protected List<T_GET> GetAll(int offset, int limit, out int count, List<string> additionalJoins, string orderByOverride, List<string> filters, List<DbParameter> parameters)
        {
            return GetAll(offset, limit, out count, orderByOverride, filters, string.Join("\n", additionalJoins ?? new List<string>()), parameters);
        }

        protected (List<T_GET>, int) GetAll(int offset, int limit, List<string> additionalJoins, string orderByOverride, List<string> filters, List<DbParameter> parameters)
        {
            var items = GetAll(offset, limit, out int count, additionalJoins, orderByOverride, filters, parameters);
            return (items, count);
        }

        protected List<T_GET> Get(string dbQuery, List<DbParameter> parameters, int offset, int limit, out int count)
        {
            // The paging parameters go into a copy, so the caller's list is left unchanged.
            var pagingParameters = new List<DbParameter>(parameters ?? new List<DbParameter>())
            {
                DalFactory.GetDbParameter("@pagingOffset", SqlDbType.Int, offset),
                DalFactory.GetDbParameter("@pagingLimit", SqlDbType.Int, limit)
            };
            int total = 0;
            // Every row carries the same total, so keeping the last one read is enough; with no
            // rows, as when offset is past the end, count stays 0.
            var items = Get(dbQuery, pagingParameters, dr => total = Convert.ToInt32(dr[TOTAL_COUNT_COLUMN]));
            count = total;
            return items;
        }

        protected virtual List<T_GET> Get(string dbQuery, List<DbParameter> parameters, Action<DbDataReader> additionalExtract = null)
        {
            return Get(dbQuery, parameters, additionalExtract, null);
        }

        protected List<T_GET> Get(string dbQuery, List<DbParameter> parameters, Action<DbDataReader> additionalExtract, Action<DbDataReader, List<T_GET>> afterRead)
        {
            var items = new List<T_GET>();
            using (var cmd = DalFactory.GetDbCommand(dbQuery, mDbConnection))
            {
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters.ToArray());
                }
                using (var dr = cmd.ExecuteReader())
                {
                    T_GET lastItem = null;
                    while (dr.Read())
                    {
                        try
                        {
                            // lastItem starts null and lets an override fold a row into the item
                            // begun on an earlier row instead of adding a new one.
                            lastItem = ExtractFromDataReader(dr, items, lastItem);
                            additionalExtract?.Invoke(dr);
                        }
                        catch
                        {
                            // The failing row's contents are logged before the exception is
                            // rethrown unchanged.
                            Log.Write(Log.Type.ERROR, DataExtractionHelper.LogInfo(dr));
                            throw;
                        }
                    }
                    // Runs once after the last row, with the reader still open and the whole list
                    // built.
                    afterRead?.Invoke(dr, items);
                }
                // Clearing before the command is disposed detaches the caller's parameter objects
                // from it.
                cmd.Parameters.Clear();
            }
            return items;
        }

        public virtual T_GET ExtractFromDataReader(DbDataReader dr, List<T_GET> items, T_GET lastItem)
        {
            var item = ExtractFromDataReader(dr);
            // A null item, such as a row whose key column for this table is NULL, is left out of
            // the list but still returned as lastItem.
            if (item != null)
            {
                items.Add(item);
            }
            return item;
        }

        #endregion

        #region Column readers

        protected object ReadValue(DbDataReader dr, string columnName)
        {
            // The lookup name matches what Selects produces; a NULL comes back as null.
            var value = dr[Alias + "_" + columnName];
            return value == DBNull.Value ? null : value;
        }

        protected int ReadInt(DbDataReader dr, string columnName)
        {
            // Convert.ToInt32(null) is 0, so a NULL column reads as 0 here; ReadLong, ReadBoolean
            // and ReadDecimal likewise give 0 or false.
            return Convert.ToInt32(ReadValue(dr, columnName));
        }

        protected int? ReadNullableInt(DbDataReader dr, string columnName)
        {
            var value = ReadValue(dr, columnName);
            return value == null ? (int?)null : Convert.ToInt32(value);
        }

        protected long ReadLong(DbDataReader dr, string columnName)
        {
            return Convert.ToInt64(ReadValue(dr, columnName));
        }

        protected string ReadString(DbDataReader dr, string columnName)
        {
            // A value that is not a string reads as null rather than being converted.
            return ReadValue(dr, columnName) as string;
        }

        protected bool ReadBoolean(DbDataReader dr, string columnName)
        {
            return Convert.ToBoolean(ReadValue(dr, columnName));
        }

        protected decimal ReadDecimal(DbDataReader dr, string columnName)
        {
            return Convert.ToDecimal(ReadValue(dr, columnName));
        }

        protected decimal? ReadNullableDecimal(DbDataReader dr, string columnName)
        {
            var value = ReadValue(dr, columnName);
            return value == null ? (decimal?)null : Convert.ToDecimal(value);
        }

        protected DateTime? ReadNullableDateTime(DbDataReader dr, string columnName)
        {
            var value = ReadValue(dr, columnName);
            // SpecifyKind only marks the value as UTC; the clock time is not shifted.
            return value == null ? (DateTime?)null : DateTime.SpecifyKind(Convert.ToDateTime(value), DateTimeKind.Utc);
        }

        #endregion
    }
}
