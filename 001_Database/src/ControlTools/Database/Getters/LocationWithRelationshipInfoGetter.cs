/*
 * Loads locations together with their direct parent id, their direct child ids and the employee
 * and group profiles assigned to them. The main query joins the location table to LocationsClosure
 * twice at depth 1, giving one row per child. ExtractFromDataReader folds consecutive rows of one
 * location into a single item. Two extra queries share the main query's filters and joins and fill
 * EmployeeProfiles and GroupProfiles, finding each item through its location id.
 * mWcfLocationGetter is created in GetJoinedGetters and backs the table, key and id members as
 * well as both extra queries.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControl.Database;
using ToolControl.Database.DataObjects;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    public class LocationWithRelationshipInfoGetter : AbstractMultiQueryGetter<LocationWithRelationshipInfo>
    {
        protected override string LocalAlias { get; } = "lwr";
        /// <summary>
        /// Selected columns come from the joined builders instead.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>(0); //Not necessary for this getter
        public override string Table => mWcfLocationGetter.Table;
        protected override string TableWithAlias => Table + " AS " + mWcfLocationGetter.Alias;
        internal override string PrimaryKey => mWcfLocationGetter.PrimaryKey;
        /// <summary>
        /// Adds the child column, so the rows of one location come back in child-id order.
        /// </summary>
        protected override string OrderBy => base.OrderBy + ", " + Alias + "_ChildId";
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mWcfLocationGetter.GetPrimaryKeyFilters(key);

        /// <summary>
        /// Set in GetJoinedGetters; every member that reads it needs that call to have happened
        /// first.
        /// </summary>
        private WcfLocationGetter mWcfLocationGetter;

        public LocationWithRelationshipInfoGetter(DbConnection dbConnection)
            : base(dbConnection) { }

        protected override int GetPrimaryKey(LocationWithRelationshipInfo item) => item.Location.Id;
        public override int GetMaxId() => mWcfLocationGetter.GetMaxId();
        public override int GetNextAvailableLocalId() => mWcfLocationGetter.GetNextAvailableLocalId();

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfLocationGetter = new WcfLocationGetter(mDbConnection, Alias);
            // The parent join keeps depth-1 ancestors, which gives the direct parent. The child
            // join keeps depth-1 descendants, so a location with three children yields three rows
            // and a leaf yields one row with a null ChildId.
            return new List<IQueryBuilder>()
            {
                mWcfLocationGetter,
                new BasicQueryBuilder("LEFT JOIN LocationsClosure tree_prnt ON tree_prnt.Descendant = " + mWcfLocationGetter.Alias + ".Id AND tree_prnt.Depth = 1",
                    "tree_prnt.Ancestor AS " + Alias + "_ParentId"),
                new BasicQueryBuilder("LEFT JOIN LocationsClosure tree_chld ON tree_chld.Ancestor = " + mWcfLocationGetter.Alias + ".Id AND tree_chld.Depth = 1",
                    "tree_chld.Descendant AS " + Alias + "_ChildId")
            };
        }

        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            return new List<MultiQuery>
            {
                new MultiQuery()
                {
                    // Ordered by base.OrderBy only, because these rows do not select the ChildId
                    // column that OrderBy adds.
                    JoinedGetters = new List<IQueryBuilder>()
                    {
                        mWcfLocationGetter,
                        new BasicQueryBuilder($@"LEFT JOIN Employees_Locations_Profiles elp ON elp.LocationId = {mWcfLocationGetter.Alias}.Id",
                            $@"
                                elp.EmployeeId as {Alias}_EmployeeId,
                                elp.ProfileId as {Alias}_ProfileId"
                            )
                    },
                    Extractor = x => ExtractFromDataReader_EmployeeProfiles(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = base.OrderBy
                },
                new MultiQuery()
                {
                    JoinedGetters = new List<IQueryBuilder>()
                    {
                        mWcfLocationGetter,
                        new BasicQueryBuilder($@"LEFT JOIN Groups_Locations_Profiles glp ON glp.LocationId = {mWcfLocationGetter.Alias}.Id",
                            $@"
                                glp.GroupId as {Alias}_GroupId,
                                glp.ProfileId as {Alias}_ProfileId"
                            )
                    },
                    Extractor = x => ExtractFromDataReader_GroupProfiles(x.Item1, x.Item2, x.Item3),
                    OrderByOverride = base.OrderBy
                }
            };
        }

        public List<LocationWithRelationshipInfo> FilterBy(int offset, int limit, out int count,
            bool? deactivated = null, string customerId = null, int? templateId = null, int? locationType = null, int? locationId = null)
        {
            // Holds an extra join clause passed to GetAll, not a WHERE clause.
            string where = string.Empty;

            List<string> filters = new List<string>() { };
            List<DbParameter> parameters = new List<DbParameter>() { };

            // Each given argument adds one filter and its matching parameter; a null argument
            // leaves the result unfiltered on that column.
            if (deactivated.HasValue)
            {
                filters.Add(mWcfLocationGetter.Alias + $".{nameof(WcfLocation.Deactivated)} = @deactivated");
                parameters.Add(DalFactory.GetDbParameter("@deactivated", System.Data.SqlDbType.Bit, deactivated));
            }
            if (customerId != null)
            {
                filters.Add(mWcfLocationGetter.Alias + $".{nameof(WcfLocation.CustomerId)} = @customerId");
                parameters.Add(DalFactory.GetDbParameter("@customerId", System.Data.SqlDbType.NVarChar, customerId));
            }
            if (templateId.HasValue)
            {
                filters.Add(mWcfLocationGetter.Alias + $".{nameof(WcfLocation.TemplateId)} = @templateId");
                parameters.Add(DalFactory.GetDbParameter("@templateId", System.Data.SqlDbType.Int, templateId));
            }
            if (locationType.HasValue)
            {
                filters.Add(mWcfLocationGetter.Alias + $".{nameof(WcfLocation.LocationType)} = @locationType");
                parameters.Add(DalFactory.GetDbParameter("@locationType", System.Data.SqlDbType.Int, locationType));
            }
            // Limits results to locations listed under the given ancestor in LocationsClosure. The
            // root location id skips this, so it returns locations without the tree restriction.
            if (locationId.HasValue && locationId != EventLog.ROOT_LOCATION_ID)
            {
                where = $"LEFT JOIN LocationsClosure AS tree ON tree.Descendant = {mWcfLocationGetter.Alias}.ID";
                filters.Add($"tree.Ancestor = @locationId");
                parameters.Add(DalFactory.GetDbParameter("@locationId", System.Data.SqlDbType.Int, locationId));
            }
            return GetAll(offset, limit, out count, filters: filters, additionalJoins: where, parameters: parameters);
        }

        #region Get
        /// <summary>
        /// One location spans several rows, one per child.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        /// <summary>
        /// Single-row extraction is unsupported; items are built by the overload that merges rows.
        /// </summary>
        public override LocationWithRelationshipInfo ExtractFromDataReader(DbDataReader dr) { throw new NotSupportedException(); }

        public override LocationWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<LocationWithRelationshipInfo> items, LocationWithRelationshipInfo lastItem)
        {
            // A row with no location id yields null.
            var locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);

            if (!locationId.HasValue)
                return null;

            LocationWithRelationshipInfo location;
            // A new item starts only when the id changes, so rows must arrive grouped by location.
            // Example: rows (5, child 7), (5, child 9), (6, no child) give location 5 with
            // children [7, 9] and location 6 with none.
            if (lastItem == null || lastItem.Location.Id != locationId)
            {
                location = new LocationWithRelationshipInfo(
                    mWcfLocationGetter.ExtractFromDataReader(dr, locationId.Value),
                    ReadNullableInt(dr, "ParentId"),
                    new List<int>(),
                    new List<WcfProfileRelation>(),
                    new List<WcfProfileRelation>()
                    );
                // Added once, when the location is first seen; later rows only extend ChildIds.
                items.Add(location);
            }
            else
            {
                location = lastItem;
            }

            var childId = ReadNullableInt(dr, "ChildId");
            if (childId.HasValue)
                location.ChildIds.Add(childId.Value);

            return location;
        }

        public LocationWithRelationshipInfo ExtractFromDataReader_EmployeeProfiles(DbDataReader dr,
            IDictionary<int, LocationWithRelationshipInfo> itemDictionary, LocationWithRelationshipInfo lastItem)
        {
            var locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);

            if (!locationId.HasValue)
                return null;

            LocationWithRelationshipInfo location;
            if (lastItem == null || lastItem.Location.Id != locationId)
            {
                // The indexer throws if the main result set had no item with this id.
                location = itemDictionary[locationId.Value];
            }
            else
            {
                location = lastItem;
            }

            // A null employee id means the LEFT JOIN found no profile for this location.
            var empId = ReadNullableInt(dr, "EmployeeId");
            if (empId.HasValue)
            {
                location.EmployeeProfiles.Add(new WcfProfileRelation()
                {
                    TargetID = empId.Value,
                    ProfileID = ReadInt(dr, "ProfileId")
                });
            }

            return location;
        }

        public LocationWithRelationshipInfo ExtractFromDataReader_GroupProfiles(DbDataReader dr,
            IDictionary<int, LocationWithRelationshipInfo> itemDictionary, LocationWithRelationshipInfo lastItem)
        {
            var locationId = mWcfLocationGetter.ExtractIdFromDataReader(dr);

            if (!locationId.HasValue)
                return null;

            LocationWithRelationshipInfo location;
            if (lastItem == null || lastItem.Location.Id != locationId)
            {
                location = itemDictionary[locationId.Value];
            }
            else
            {
                location = lastItem;
            }

            // Mirrors the employee-profile extractor, adding group profiles instead.
            var groupId = ReadNullableInt(dr, "GroupId");
            if (groupId.HasValue)
            {
                location.GroupProfiles.Add(new WcfProfileRelation()
                {
                    TargetID = groupId.Value,
                    ProfileID = ReadInt(dr, "ProfileId")
                });
            }

            return location;
        }
        #endregion
    }
}
