/*
 * Lets one fetch build items from a main query and then enrich them from extra queries sent in the
 * same batch, each as its own result set. Subclasses declare the extras as MultiQuery entries
 * during construction. GetDbQueries puts the main statement first and the extras after it, in that
 * order. Get reads the first result set into items, then steps through each later set in the same
 * order. Every row of a later set goes to that entry's Extractor, along with the items keyed by
 * GetPrimaryKey.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Interfaces;

namespace ToolControl.Database.Getters
{
    public abstract class AbstractMultiQueryGetter<T_GET> : AbstractGetter<T_GET>
        where T_GET : class, ILoggable
    {
        protected IUserDefinedFieldCacheProvider mUserDefinedFieldCache;

        public AbstractMultiQueryGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider userDefinedFieldCache = null)
            : base(dbConnection)
        {
            mUserDefinedFieldCache = userDefinedFieldCache;
            // Runs before any subclass constructor body, so implementations can use only state
            // that already exists at this point.
            MultiQueries = GetMultiQueryJoinedGetter();
        }

        public override void RefreshDbConnection(DbConnection newConnection)
        {
            foreach (var mq in MultiQueries)
                foreach (var jg in mq.JoinedGetters)
                    jg.RefreshDbConnection(newConnection);

            base.RefreshDbConnection(newConnection);
        }

        protected abstract List<MultiQuery> GetMultiQueryJoinedGetter();

        public override string JoinToParent
        {
            get
            {
                // Returns null when no parent join is configured; any configured parent join
                // throws, so this getter works only at top level.
                if (base.JoinToParent == null)
                    return null;

                throw new NotSupportedException("Multi-query getters cannot be joined to a parent");
            }
        }

        protected virtual List<MultiQuery> MultiQueries { get; set; }

        protected class MultiQuery
        {
            public List<IQueryBuilder> JoinedGetters;
            /// <summary>
            /// Takes the reader on the current row, the main items by primary key, and the item
            /// returned for the previous row (null at first); its result becomes the next previous
            /// item.
            /// </summary>
            public Func<ValueTuple<DbDataReader, IDictionary<int, T_GET>, T_GET>, T_GET> Extractor;
            public string OrderByOverride;
        }

        protected List<(string Query, string OrderBy)> GetDbQueries(List<string> filters = null, string additionalJoins = null)
        {
            List<(string Query, string OrderBy)> queries = new List<(string query, string orderBy)>()
            {
                GetDbQuerySplitOrderBy(filters, additionalJoins)
            };

            if (MultiQueries != null)
                queries.AddRange(MultiQueries.Select(jg =>
                    (
                        BuildQuery(SelectsGet(jg.JoinedGetters), JoinsGet(jg.JoinedGetters), additionalJoins, filters),
                        jg.OrderByOverride ?? OrderBy
                    )));

            return queries;
        }

        protected override string GetDbQuery(List<string> filters = null, string additionalJoins = null, string orderByOverride = null)
        {
            // With two extra queries this gives three statements, each followed by its own
            // order-by; a non-null orderByOverride replaces all three.
            return string.Join("; \n\n", GetDbQueries(filters, additionalJoins).Select(q => q.Query + " \n\n" + (orderByOverride ?? q.OrderBy)));
        }

        protected override List<T_GET> GetAll(int offset, int limit, out int count, string orderByOverride = null, List<string> filters = null, string additionalJoins = null, List<DbParameter>? parameters = null)
        {
            var paginatedQueries = GetDbQueries(filters, additionalJoins).Select(dbQuery => GetPagingQuery_MultiRowItemRead(dbQuery.Query, dbQuery.OrderBy, PrimaryKey, orderByOverride));
            var paginatedQuery = string.Join("; ", paginatedQueries);
            return Get(paginatedQuery, parameters, offset, limit, out count);
        }

        protected override List<T_GET> Get(string dbQuery, List<DbParameter>? parameters, Action<DbDataReader>? additionalExtract = null)
        {
            return Get(DalFactory.WrapQueryInTransaction(dbQuery, preventConcurrency: false), parameters, additionalExtract, (dr, items) =>
            {
                // ToDictionary throws on duplicate keys, so items of the first result set need
                // distinct primary keys.
                var itemDictionary = items.ToDictionary(GetPrimaryKey);

                MultiQueries?.ForEach(mq =>
                    {
                        dr.NextResult();
                        // Reset for each result set, so the first row of each set starts fresh.
                        T_GET lastItem = null;
                        while (dr.Read())
                        {
                            try
                            {
                                lastItem = mq.Extractor((dr, itemDictionary, lastItem));
                            }
                            catch
                            {
                                // Logs the failing row, then rethrows the original exception.
                                Common.Log.Write(Common.Log.Type.ERROR, DataExtractionHelper.LogInfo(dr));
                                throw;
                            }
                        }
                    });
            });
        }

        protected abstract int GetPrimaryKey(T_GET item);
    }
}
