/*
 * Loads master tools together with their maintenance records and their kit children and kit
 * parents, as MasterToolWithRelationshipInfo objects. A first query joins the master-tool getter
 * with the maintenance getter. Its rows are ordered by master tool ID, so each run of rows with
 * the same ID is folded into one item. Two further queries then join the master tool to
 * parent/child rows, once as parent and once as child. Their extractors find the item built by the
 * first pass in a dictionary keyed by ID and fill KitTemplate and KitParents. GetJoinedGetters
 * must run before anything that reads mWcfMasterToolGetter, since that method is where the field
 * is created.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControl.Database.DataObjects;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    public class MasterToolWithRelationshipInfoGetter : AbstractMultiQueryGetter<MasterToolWithRelationshipInfo>
    {
        /// <summary>
        /// Null until GetJoinedGetters runs. Table, PrimaryKey, OrderBy and the ID helpers below
        /// all read it, so they can't be used before then.
        /// </summary>
        private WcfMasterToolGetter mWcfMasterToolGetter;
        private WcfMasterMaintenanceGetter mWcfMasterMaintenanceGetter;
        /// <summary>
        /// Joined on ParentId, so its rows are the children of each master tool and go into
        /// KitTemplate.
        /// </summary>
        private WcfMasterToolParentChildGetter mWcfMasterToolParentChildGetter_Children;
        /// <summary>
        /// Joined on ChildId, so its rows are the kits that contain each master tool and go into
        /// KitParents.
        /// </summary>
        private WcfMasterToolParentChildGetter mWcfMasterToolParentChildGetter_Parents;

        /// <summary>
        /// Left empty because the joined getters supply the selected columns.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>();
        
        public MasterToolWithRelationshipInfoGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache) : base(dbConnection, udfCache) { }

        public override string Table => mWcfMasterToolGetter.Table;

        protected override string LocalAlias => "mtwr";

        protected override string TableWithAlias => Table + " AS " + mWcfMasterToolGetter.Alias;

        internal override string PrimaryKey => mWcfMasterToolGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mWcfMasterToolGetter.GetPrimaryKeyFilters(key);

        protected override int GetPrimaryKey(MasterToolWithRelationshipInfo item) => item.MasterTool.Id;

        public override int GetMaxId() => mWcfMasterToolGetter.GetMaxId();

        public override int GetNextAvailableLocalId() => mWcfMasterToolGetter.GetNextAvailableLocalId();

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfMasterToolGetter = new WcfMasterToolGetter(mDbConnection, mUserDefinedFieldCache, Alias);
            // Left join, so a master tool with no maintenance still yields a row; its maintenance
            // columns are then null.
            mWcfMasterMaintenanceGetter = new WcfMasterMaintenanceGetter(mDbConnection, leftJoinToParent: "MasterToolID = " + mWcfMasterToolGetter.Alias + ".ID", inheritedAlias: Alias);
            return new List<IQueryBuilder>() { mWcfMasterToolGetter, mWcfMasterMaintenanceGetter };
        }

        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            // Created here, not in GetJoinedGetters, so that parent/child rows run as separate
            // queries instead of multiplying the maintenance rows of the first one.
            mWcfMasterToolParentChildGetter_Children = new WcfMasterToolParentChildGetter(mDbConnection, Alias, leftJoinToParent: "ParentId = " + mWcfMasterToolGetter.Alias + ".ID");
            mWcfMasterToolParentChildGetter_Parents = new WcfMasterToolParentChildGetter(mDbConnection, Alias, leftJoinToParent: "ChildId = " + mWcfMasterToolGetter.Alias + ".ID");
            return new List<MultiQuery>()
            {
                new MultiQuery()
                {
                    // The master-tool getter is joined again so that each row carries the master
                    // tool ID the extractor uses to find its item.
                    JoinedGetters = new List<IQueryBuilder>() { mWcfMasterToolGetter, mWcfMasterToolParentChildGetter_Children },
                    Extractor = x => ExtractFromDataReader_KitTemplate(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = OrderBy + ", " + mWcfMasterToolParentChildGetter_Children.Alias + "_ChildId, " + mWcfMasterToolParentChildGetter_Children.Alias + "_LocationGenericsId"
                },
                new MultiQuery()
                {
                    JoinedGetters = new List<IQueryBuilder>() { mWcfMasterToolGetter, mWcfMasterToolParentChildGetter_Parents },
                    Extractor = x => ExtractFromDataReader_KitParents(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = OrderBy + ", " + mWcfMasterToolParentChildGetter_Parents.Alias + "_ParentId, " + mWcfMasterToolParentChildGetter_Parents.Alias + "_LocationGenericsId"
                }
            };
        }

        /// <summary>
        /// Each extractor groups rows by comparing them with the previous row, so the results must
        /// be sorted by master tool ID.
        /// </summary>
        protected override string OrderBy => "ORDER BY " + mWcfMasterToolGetter.Alias + "_ID";

        public List<MasterToolWithRelationshipInfo> FilterBy(int offset, int limit, out int count,
            bool? deactivated = null, string partNumber = null, int? issueBehavior = null, int? returnVerify = null, 
            int? issueVerify = null, string tag = null, string description_search = null)
        {
            var filters = new List<string>();
            var filterBuilder = new List<string>();
            var dbParams = new List<DbParameter>();

            // The master-tool getter turns the optional arguments into filter clauses and
            // parameters. Arguments left null presumably add no condition.
            mWcfMasterToolGetter.AddFiltering(filterBuilder, dbParams, filters, deactivated, partNumber, issueBehavior, returnVerify, issueVerify, tag, description_search);

            return GetAll(offset, limit, out count, filters, null, filterBuilder, dbParams);
        }

        /// <summary>
        /// Tells the base class that one item can span several rows and several queries, so it
        /// reads them through the list-based extractors below.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        /// <summary>
        /// Throws NotSupportedException because one row can't yield a whole item; callers use the
        /// overload that takes the list and the previous item.
        /// </summary>
        public override MasterToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr) => throw new NotSupportedException();

        public override MasterToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<MasterToolWithRelationshipInfo> items, MasterToolWithRelationshipInfo lastItem)
        {
            var id = mWcfMasterToolGetter.ExtractIdFromDataReader(dr);
            MasterToolWithRelationshipInfo item;
            // A new item starts when the ID changes. Example: rows with IDs 5, 5, 7 create item 5
            // and add two maintenances to it, then create item 7. If lastItem is null, a row with
            // an ID starts the first item.
            if (lastItem == null ? id.HasValue : lastItem.MasterTool.Id != id)
            {
                item = new MasterToolWithRelationshipInfo()
                {
                    MasterTool = mWcfMasterToolGetter.ExtractFromDataReader(dr),
                    MasterMaintenances = new List<WcfMasterMaintenance>(),
                    KitParents = new List<WcfMasterToolParentChild>(),
                    KitTemplate = new List<WcfMasterToolParentChild>()
                };

                // Added to the list as soon as it is built; rows that follow only add to the same
                // object.
                items.Add(item);
            }
            else
            {
                item = lastItem;
            }

            // Returns null for a row whose left join found no maintenance, so no empty entry is
            // added.
            var master = mWcfMasterMaintenanceGetter.ExtractFromDataReader(dr);
            if (master != null)
                item.MasterMaintenances.Add(master);

            return item;
        }

        /// <summary>
        /// Fills KitTemplate with child rows. The item must already be in itemDictionary from the
        /// first query; an ID missing there makes the indexer throw KeyNotFoundException.
        /// </summary>
        private MasterToolWithRelationshipInfo ExtractFromDataReader_KitTemplate(DbDataReader dr, IDictionary<int, MasterToolWithRelationshipInfo> itemDictionary, MasterToolWithRelationshipInfo lastItem)
        {
            var id = mWcfMasterToolGetter.ExtractIdFromDataReader(dr);
            MasterToolWithRelationshipInfo item;
            if (lastItem == null ? id.HasValue : lastItem.MasterTool.Id != id)
            {
                // Looks the item up, because this query builds no new items; it only adds to items
                // that exist.
                item = itemDictionary[id.Value];
            }
            else
            {
                item = lastItem;
            }

            // Null when the left join found no child, which leaves KitTemplate empty for that
            // tool.
            var parentChild = mWcfMasterToolParentChildGetter_Children.ExtractFromDataReader(dr);
            if (parentChild != null)
                item.KitTemplate.Add(parentChild);

            return item;
        }

        /// <summary>
        /// Same pattern as ExtractFromDataReader_KitTemplate, but uses the parents join and fills
        /// KitParents.
        /// </summary>
        private MasterToolWithRelationshipInfo ExtractFromDataReader_KitParents(DbDataReader dr, IDictionary<int, MasterToolWithRelationshipInfo> itemDictionary, MasterToolWithRelationshipInfo lastItem)
        {
            var id = mWcfMasterToolGetter.ExtractIdFromDataReader(dr);
            MasterToolWithRelationshipInfo item;
            if (lastItem == null ? id.HasValue : lastItem.MasterTool.Id != id)
            {
                item = itemDictionary[id.Value];
            }
            else
            {
                item = lastItem;
            }

            var parentChild = mWcfMasterToolParentChildGetter_Parents.ExtractFromDataReader(dr);
            if (parentChild != null)
                item.KitParents.Add(parentChild);

            return item;
        }
    }
}
