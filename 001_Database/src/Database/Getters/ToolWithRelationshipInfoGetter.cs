/*
 * Loads tools together with relationship flags and their parent and child links, using one main
 * query and two follow-up queries. GetJoinedGetters sets up the tool getter and the issued-tool,
 * parent and child getters. The main extractor folds consecutive rows for one tool into a single
 * item and collects its children. GetMultiQueryJoinedGetter pairs the tool getter with the
 * maintenance and status getters, whose extractors find each tool by ID and set HasMaintenances or
 * HasStatus. Filtering on issued or master tools adds extra getters for one query and returns
 * cleanup actions that remove them again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using ToolControl.Database.DataObjects;
using ToolControl.Database.Filtering;
using WcfTool = ToolControlSystem.Wcf.WcfTool;
using WcfToolsParentChild = ToolControlSystem.Wcf.WcfToolsParentChild;
using WcfIssuedTool = ToolControlSystem.Wcf.WcfIssuedTool;

namespace ToolControl.Database.Getters
{
    public class ToolWithRelationshipInfoGetter : AbstractMultiQueryGetter<ToolWithRelationshipInfo>
    {
        /// <summary>
        /// Created in GetJoinedGetters. Table, PrimaryKey, the ID lookups and every join condition
        /// below read it, so none of them work before that method has run.
        /// </summary>
        private WcfToolGetter mWcfToolGetter;
        private WcfIssuedToolDisplayGetter mWcfIssuedToolDisplayGetter;
        /// <summary>
        /// Non-null only while an issued-tool filter is active, which also marks it as already
        /// added to the multi-query joins.
        /// </summary>
        private IQueryBuilder mIssuedToolFilterGetter;
        private WcfToolStatusGetter mWcfToolStatusGetter;
        private WcfToolMaintenanceGetter mWcfToolMaintenanceGetter;
        /// <summary>
        /// These are two instances of the same getter with different aliases. The parent instance
        /// joins on ChildID, which gives the links where this tool is the child. The child instance
        /// joins on ParentID.
        /// </summary>
        private WcfToolsParentChildGetter mWcfToolsParentGetter;
        private WcfToolsParentChildGetter mWcfToolsChildGetter;
        /// <summary>
        /// Stays null until a master-tool filter asks for it, so the master-tools join is only
        /// added to queries that filter on it.
        /// </summary>
        private WcfMasterToolGetter mWcfMasterToolGetter;
        /// <summary>
        /// Empty, because this getter selects no columns of its own; each row is read through the
        /// joined getters' extractors.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>();
        public ToolWithRelationshipInfoGetter(DbConnection dbConnection)
            : base(dbConnection, null)
        { }

        public override string Table { get { return mWcfToolGetter.Table; } }
        protected override string LocalAlias { get { return "twr"; } }
        protected override string TableWithAlias { get { return Table + " AS " + mWcfToolGetter.Alias; } }

        internal override string PrimaryKey { get { return mWcfToolGetter.PrimaryKey; } }
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return mWcfToolGetter.GetPrimaryKeyFilters(key);
        }
        /// <summary>
        /// The key is the tool's ID, the same value the extractors read from each row to group rows
        /// and look items up.
        /// </summary>
        protected override int GetPrimaryKey(ToolWithRelationshipInfo item)
        {
            return item.Tool.ID;
        }

        public override int GetMaxId()
        {
            return mWcfToolGetter.GetMaxId();
        }
        public override int GetNextAvailableLocalId()
        {
            return mWcfToolGetter.GetNextAvailableLocalId();
        }

        /// <summary>
        /// Assigns the shared getter fields as it builds the list. The other getters are given join
        /// conditions written against the tool getter's alias, so the tool getter must be created
        /// first.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfToolGetter = new WcfToolGetter(mDbConnection, Alias);
            mWcfIssuedToolDisplayGetter = new WcfIssuedToolDisplayGetter(mDbConnection, Alias, "ToolID = " + mWcfToolGetter.Alias + ".ID");
            // The "_parent" and "_child" alias suffixes keep the two joins on the same
            // parent/child table from clashing.
            mWcfToolsParentGetter = new WcfToolsParentChildGetter(mDbConnection, Alias + "_parent", "ChildID = " + mWcfToolGetter.Alias + ".ID");
            mWcfToolsChildGetter = new WcfToolsParentChildGetter(mDbConnection, Alias + "_child", "ParentID = " + mWcfToolGetter.Alias + ".ID");
            return new List<IQueryBuilder>
            {
                mWcfToolGetter,
                mWcfIssuedToolDisplayGetter,
                mWcfToolsParentGetter,
                mWcfToolsChildGetter
            };
        }
        /// <summary>
        /// Reads mWcfToolGetter, so it depends on GetJoinedGetters having run first.
        /// </summary>
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            mWcfToolStatusGetter = new WcfToolStatusGetter(mDbConnection, Alias, "ToolID = " + mWcfToolGetter.Alias + ".ID");
            mWcfToolMaintenanceGetter = new WcfToolMaintenanceGetter(mDbConnection, Alias, "ToolID = " + mWcfToolGetter.Alias + ".ID");
            return new List<MultiQuery>
            {
                new MultiQuery
                {
                    // Each follow-up query joins the tool getter again so its extractor can read
                    // the tool ID and match the row to an item from the main query. The extractor
                    // receives the reader, the items keyed by ID, and the last item.
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfToolGetter,
                        mWcfToolMaintenanceGetter
                    },
                    Extractor = x => ExtractFromDataReader_HasMaintenances(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = null
                },

                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfToolGetter,
                        mWcfToolStatusGetter
                    },
                    Extractor = x => ExtractFromDataReader_HasStatus(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = null
                }
            };
        }

        /// <summary>
        /// Sorting by tool ID keeps all rows for one tool together, and the extractors rely on that
        /// because they only merge a row with the item before it.
        /// </summary>
        protected override string OrderBy { get { return "ORDER BY " + mWcfToolGetter.Alias + "_ID"; } }

        /// <summary>
        /// Adds the master-tool join to the main query and to every follow-up query on first use.
        /// It returns an action that undoes this.
        /// </summary>
        private Action IncludeMasterToolsFilteringGetter()
        {
            if (mWcfMasterToolGetter == null)
            {
                mWcfMasterToolGetter = new WcfMasterToolGetter(mDbConnection, null, Alias, "ID = " + mWcfToolGetter.Alias + ".MasterToolID");
                JoinedGetters.Add(mWcfMasterToolGetter);
                MultiQueries.ForEach(q =>
                {
                    q.JoinedGetters.Add(mWcfMasterToolGetter);
                });

                // The null check makes a second run of the cleanup do nothing.
                return () =>
                {
                    if (mWcfMasterToolGetter != null)
                    {
                        JoinedGetters.Remove(mWcfMasterToolGetter);
                        MultiQueries.ForEach(q =>
                        {
                            q.JoinedGetters.Remove(mWcfMasterToolGetter);
                        });
                        mWcfMasterToolGetter = null;
                    }
                };
            }

            // Returns null when the getter is already included, so only the call that added it can
            // remove it.
            return null;
        }

        /// <summary>
        /// Adds the issued-tool filtering join to the follow-up queries only, so they apply the
        /// same restriction as the main query. The main query already joins the issued-tool display
        /// getter.
        /// </summary>
        private Action IncludeIssuedToolsFilteringGetter()
        {
            if (mIssuedToolFilterGetter == null)
            {
                mIssuedToolFilterGetter = mWcfIssuedToolDisplayGetter.GetIssuedToolQueryBuilderForFiltering(mWcfToolGetter);
                MultiQueries.ForEach(q =>
                {
                    q.JoinedGetters.Add(mIssuedToolFilterGetter);
                });

                return () =>
                {
                    if (mIssuedToolFilterGetter != null)
                    {
                        MultiQueries.ForEach(q =>
                        {
                            q.JoinedGetters.Remove(mIssuedToolFilterGetter);
                        });
                        mIssuedToolFilterGetter = null;
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// Runs getter with the issued-tool filter join in place and removes that join in finally,
        /// even if the query throws.
        /// </summary>
        private (List<ToolWithRelationshipInfo>, int) IncludeIssuedToolsFilteringGetterWrapper(Func<(List<ToolWithRelationshipInfo>, int)> getter)
        {
            Action cleanupTasks = null;
            try
            {
                cleanupTasks = IncludeIssuedToolsFilteringGetter();
                return getter();
            }
            finally
            {
                if (cleanupTasks != null)
                {
                    cleanupTasks();
                }
            }
        }

        /// <summary>
        /// Routes an extended filter by its first path segment to the matching joined getter,
        /// passing on the rest of the path. An unknown root returns null.
        /// </summary>
        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath, string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks)
        {
            switch (parameterRoot)
            {
                case "issuedtool":
                    cleanupTasks.Add(IncludeIssuedToolsFilteringGetter());
                    return mWcfIssuedToolDisplayGetter.GetExtendedFilteringHandler(parameterResidualPath, filterValue, filters, parameters, additionalJoins, cleanupTasks);
                case "mastertool":
                    cleanupTasks.Add(IncludeMasterToolsFilteringGetter());
                    // Must follow the include call above, which is what creates
                    // mWcfMasterToolGetter.
                    return mWcfMasterToolGetter.GetExtendedFilteringHandler(parameterResidualPath, filterValue, filters, parameters, additionalJoins, cleanupTasks);
                default:
                    return null;
            }
        }

        public List<ToolWithRelationshipInfo> FilterBy(int offset, int limit, out int count, string customerId = null, string serialNumber = null, string user01 = null, string user02 = null, string tag = null, int? colorTag = null, int? locationId = null, bool? isIssued = null, List<KeyValuePair<string, string>> extendedFiltering = null)
        {
            List<string> additionalJoins = new List<string>();
            List<string> filters = new List<string>();
            List<DbParameter> parameters = new List<DbParameter>();
            // The root location adds no condition, so every tool matches.
            if (locationId.HasValue && locationId.Value != ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID)
            {
                // The closure table pairs each location with all of its ancestors. Joining the
                // home location as Descendant and requiring Ancestor = @locationId matches tools
                // homed at that location or anywhere beneath it.
                additionalJoins.Add("INNER JOIN LocationsClosure as " + Alias + "_lc ON " + Alias + "_lc.Descendant = " + mWcfToolGetter.Alias + ".HomeLocationID");
                filters.Add(Alias + "_lc.Ancestor = @locationId");
                parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
            }
            if (customerId != null)
            {
                filters.Add(mWcfToolGetter.Alias + ".CustomerID = @customerId");
                parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId));
            }
            if (serialNumber != null)
            {
                filters.Add(mWcfToolGetter.Alias + ".SerialNumber = @serialNumber");
                parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.NVarChar, serialNumber));
            }
            if (user01 != null)
            {
                filters.Add(mWcfToolGetter.Alias + ".User01 = @user01");
                parameters.Add(DalFactory.GetDbParameter("@user01", SqlDbType.NVarChar, user01));
            }
            if (user02 != null)
            {
                filters.Add(mWcfToolGetter.Alias + ".User02 = @user02");
                parameters.Add(DalFactory.GetDbParameter("@user02", SqlDbType.NVarChar, user02));
            }
            if (tag != null)
            {
                // The tag condition uses the tool getter's tag alias rather than its main alias.
                filters.Add(mWcfToolGetter.TagAlias + ".Tag = @tag");
                parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag));
            }
            if (colorTag.HasValue)
            {
                filters.Add(mWcfToolGetter.Alias + ".ColorTag = @colorTag");
                parameters.Add(DalFactory.GetDbParameter("@colorTag", SqlDbType.Int, colorTag));
            }
            (List<ToolWithRelationshipInfo> toolsFound, int total) results;
            // The issued condition goes into the shared filter list, and the wrapper adds the
            // matching join to the follow-up queries for this call only.
            if (isIssued.HasValue)
            {
                filters.Add(mWcfIssuedToolDisplayGetter.GetIsIssuedFilterString(isIssued.Value));
                (List<ToolWithRelationshipInfo> toolsFound, int total) results2 = IncludeIssuedToolsFilteringGetterWrapper(() => ExtendedFilteringWrapper(extendedFiltering, () => GetAll(offset, limit, additionalJoins, null, filters, parameters), filters, parameters, additionalJoins));
                results.toolsFound = results2.Item1;
                results.total = results2.Item2;
            }
            else
            {
                (List<ToolWithRelationshipInfo> toolsFound, int total) results2 = ExtendedFilteringWrapper(extendedFiltering, () => GetAll(offset, limit, additionalJoins, null, filters, parameters), filters, parameters, additionalJoins);
                results.toolsFound = results2.Item1;
                results.total = results2.Item2;
            }
            count = results.total;
            return results.toolsFound;
        }

        /// <summary>
        /// Set because one item is built from several rows, one for each joined parent, child or
        /// issued record.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads { get { return true; } }

        public override ToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr)
        {
            // A single reader row cannot produce a complete item, so only the overload with the
            // item list and last item is used.
            throw new NotSupportedException();
        }
        /// <summary>
        /// Starts a new item when the tool ID changes and otherwise adds to the last one.
        /// HasMaintenances and HasStatus start as false here and are set by the follow-up queries.
        /// </summary>
        public override ToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<ToolWithRelationshipInfo> items, ToolWithRelationshipInfo lastItem)
        {
            ToolWithRelationshipInfo item;
            int? id = mWcfToolGetter.ExtractIdFromDataReader(dr);
            // When there is no previous item, a new one is created only if the row has an ID. For
            // example, rows with IDs 7, 7, 9 give a new item for 7, reuse 7, then a new item for
            // 9.
            if ((lastItem == null) ? id.HasValue : ((lastItem.Tool.ID != id.GetValueOrDefault()) || (id == null)))
            {
                // The issued flag is true when the issued-tool join produced a record for this
                // row. The parent link comes from the first row of the tool.
                item = new ToolWithRelationshipInfo(
                    mWcfToolGetter.ExtractFromDataReader(dr),
                    mWcfIssuedToolDisplayGetter.ExtractFromDataReader(dr) != null,
                    false,
                    false,
                    mWcfToolsParentGetter.ExtractFromDataReader(dr),
                    new WcfToolsParentChild[0]);
                items.Add(item);
            }
            else
            {
                item = lastItem;
            }

            // The child join repeats rows, so a child is appended only when it is non-null and no
            // existing entry in Children matches it.
            WcfToolsParentChild childTool = mWcfToolsChildGetter.ExtractFromDataReader(dr);
            if (childTool != null && !item.Children.Any(c => c.Id == childTool.ChildId))
            {
                // Children is an array, so it is copied to a list, extended, and reassigned.
                List<WcfToolsParentChild> children = item.Children.ToList();
                children.Add(childTool);
                item.Children = children.ToArray();
            }

            return item;
        }

        /// <summary>
        /// Runs over the maintenance query's rows. It sets HasMaintenances from the first row of
        /// each tool and returns the current item unchanged for the rest of that tool's rows.
        /// </summary>
        private ToolWithRelationshipInfo ExtractFromDataReader_HasMaintenances(DbDataReader dr, IDictionary<int, ToolWithRelationshipInfo> itemDictionary, ToolWithRelationshipInfo lastItem)
        {
            ToolWithRelationshipInfo item;
            int? id = mWcfToolGetter.ExtractIdFromDataReader(dr);
            if ((lastItem == null) ? id.HasValue : ((lastItem.Tool.ID != id.GetValueOrDefault()) || (id == null)))
            {
                // Expects the main query to have loaded this tool already; a missing key throws
                // KeyNotFoundException.
                item = itemDictionary[id.Value];
                item.HasMaintenances = mWcfToolMaintenanceGetter.ExtractFromDataReader(dr) != null;
            }
            else
            {
                item = lastItem;
            }
            return item;
        }

        /// <summary>
        /// Works the same way as the maintenance extractor, but sets HasStatus from the status
        /// join.
        /// </summary>
        private ToolWithRelationshipInfo ExtractFromDataReader_HasStatus(DbDataReader dr, IDictionary<int, ToolWithRelationshipInfo> itemDictionary, ToolWithRelationshipInfo lastItem)
        {
            ToolWithRelationshipInfo item;
            int? id = mWcfToolGetter.ExtractIdFromDataReader(dr);
            if ((lastItem == null) ? id.HasValue : ((lastItem.Tool.ID != id.GetValueOrDefault()) || (id == null)))
            {
                item = itemDictionary[id.Value];
                item.HasStatus = mWcfToolStatusGetter.ExtractFromDataReader(dr) != null;
            }
            else
            {
                item = lastItem;
            }
            return item;
        }
    }
}
