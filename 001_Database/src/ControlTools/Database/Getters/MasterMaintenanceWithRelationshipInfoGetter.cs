/*
 * Loads master maintenances, each with a flag telling whether tool maintenances refer to it. The
 * master maintenance getter supplies the table, key and ids. The tool maintenance getter is joined
 * through its MasterMaintenanceID column, so one master can come back on several rows.
 * ExtractFromDataReader keeps one item per run of rows that share a master id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControl.Database;
using ToolControl.Database.DataObjects;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    public class MasterMaintenanceWithRelationshipInfoGetter : AbstractGetter<MasterMaintenanceWithRelationshipInfo>
    {
        /// <summary>
        /// Empty; columns come from the two joined getters.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>();

        private WcfMasterMaintenanceGetter mWcfMasterMaintenanceGetter;
        private WcfToolMaintenanceGetter mWcfToolMaintenanceGetter;

        public MasterMaintenanceWithRelationshipInfoGetter(DbConnection dbConnection)
            : base(dbConnection) { }
        public override string Table => mWcfMasterMaintenanceGetter.Table;
        protected override string LocalAlias => "mmwr";
        protected override string TableWithAlias => Table + " AS " + mWcfMasterMaintenanceGetter.Alias;
        internal override string PrimaryKey => mWcfMasterMaintenanceGetter.PrimaryKey;
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mWcfMasterMaintenanceGetter.GetPrimaryKeyFilters(key);

        public override int GetMaxId() => mWcfMasterMaintenanceGetter.GetMaxId();
        public override int GetNextAvailableLocalId() => mWcfMasterMaintenanceGetter.GetNextAvailableLocalId();

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfMasterMaintenanceGetter = new WcfMasterMaintenanceGetter(mDbConnection, Alias);
            // Joins tool maintenances by matching MasterMaintenanceID to the master's ID. Both
            // getters are created with this getter's Alias.
            mWcfToolMaintenanceGetter = new WcfToolMaintenanceGetter(mDbConnection, Alias, "MasterMaintenanceID = " + mWcfMasterMaintenanceGetter.Alias + ".ID");
            return new List<IQueryBuilder>()
            {
                mWcfMasterMaintenanceGetter,
                mWcfToolMaintenanceGetter
            };
        }

        /// <summary>
        /// Orders by master id so that all rows of one master are adjacent, which the row merging
        /// below needs.
        /// </summary>
        protected override string OrderBy => "ORDER BY " + mWcfMasterMaintenanceGetter.Alias + "_ID";

        #region Get
        /// <summary>
        /// Set because a master spans one row per joined tool maintenance.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        public override MasterMaintenanceWithRelationshipInfo ExtractFromDataReader(DbDataReader dr) { throw new NotSupportedException(); }

        public override MasterMaintenanceWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<MasterMaintenanceWithRelationshipInfo> items, MasterMaintenanceWithRelationshipInfo lastItem)
        {
            var masterMaintenanceId = mWcfMasterMaintenanceGetter.ExtractIdFromDataReader(dr);

            MasterMaintenanceWithRelationshipInfo masterMaintenance;
            // Only the first row of each master builds an item, and HasMaintenances comes from
            // that row. Later rows with the same id return the existing item unchanged.
            if (lastItem == null || lastItem.MasterMaintenance.Id != masterMaintenanceId)
            {
                masterMaintenance = new MasterMaintenanceWithRelationshipInfo()
                {
                    MasterMaintenance = mWcfMasterMaintenanceGetter.ExtractFromDataReader(dr),
                    HasMaintenances = mWcfToolMaintenanceGetter.ExtractFromDataReader(dr) != null
                };
                items.Add(masterMaintenance);
            }
            else
            {
                masterMaintenance = lastItem;
            }
            return masterMaintenance;
        }
        #endregion
    }
}
