/*
 * Reads rows of the link table that pairs master tools with certifications, as WcfIdRelation
 * values where Id1 is the master tool ID and Id2 is the certification ID. A row can be found by
 * its two-column key, by master tool, by certification, or by every master tool used in one
 * top-level tool assembly. Each query builds its filter text and parameters, then passes them to
 * the base class's GetDbQuery and Get.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    public class MasterTools_CertificationsGetter : AbstractGetter<WcfIdRelation, WcfIdRelation>
    {
        public override string Table { get; } = "MasterTools_Certifications";
        protected override string LocalAlias { get; } = "mc";
        protected override List<string> ColumnNames { get; } = new List<string>() { "MasterToolID", "CertificationID" };

        public MasterTools_CertificationsGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>
        /// The key has two columns: neither ID alone identifies a row.
        /// </summary>
        internal override string PrimaryKey => Alias + "_MasterToolID, " + Alias + "_CertificationID";

        /// <summary>
        /// A null key becomes 0 for both parameters, so it is queried rather than rejected.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(WcfIdRelation key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".MasterToolID = @masterToolID", DalFactory.GetDbParameter("@masterToolID", SqlDbType.Int, key?.Id1 ?? 0)),
                new Tuple<string, DbParameter>(Alias + ".CertificationID = @certificationID", DalFactory.GetDbParameter("@certificationID", SqlDbType.Int, key?.Id2 ?? 0))
            };
        }

        public List<WcfIdRelation> FilterByMasterToolId(int includedMasterToolId)
        {
            var filters = new List<string>() { $"{Alias}.MasterToolID = @masterToolId" };
            var dbParams = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, includedMasterToolId)
            };

            return Get(GetDbQuery(filters), dbParams);
        }

        /// <summary>
        /// Finds the certification links for every master tool in the tree under topParentTool,
        /// plus that tool's own master tool. A null tool returns an empty list without querying.
        /// </summary>
        public List<WcfIdRelation> FilterByTopParentTool(WcfTool topParentTool)
        {
            if (topParentTool == null)
                return new List<WcfIdRelation>(0);

            // The text is passed as a join clause rather than a WHERE filter. It restricts the
            // rows through an inner join on a derived table of master tool IDs.
            var filterBuilder = new StringBuilder();
            filterBuilder.Append($"{Environment.NewLine}INNER JOIN");
            filterBuilder.Append($"{Environment.NewLine}(");
            filterBuilder.Append($"{Environment.NewLine}\tSELECT DISTINCT t.MasterToolID");
            filterBuilder.Append($"{Environment.NewLine}\tFROM Tools t");
            // Collects the master tool of each tool whose parent/child row names @topParentId as
            // its top parent; DISTINCT removes repeats when several tools share a master tool.
            filterBuilder.Append($"{Environment.NewLine}\tINNER JOIN ToolsParentChild tpc ON tpc.ChildId = t.ID AND tpc.TopParentId = @topParentId");
            filterBuilder.Append($"{Environment.NewLine}");
            filterBuilder.Append($"{Environment.NewLine}\tUNION");
            filterBuilder.Append($"{Environment.NewLine}    ");
            // The UNION adds the top parent's own master tool, which has no parent/child row of
            // its own. For example, a top tool with master 3 and children on masters 8 and 8 gives
            // the set {8, 3}.
            filterBuilder.Append($"{Environment.NewLine}\tSELECT @topParentMasterId");
            filterBuilder.Append($"{Environment.NewLine}) masters ON masters.MasterToolID = {Alias}.MasterToolID");
            var dbParams = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@topParentId", SqlDbType.Int, topParentTool.ID),
                DalFactory.GetDbParameter("@topParentMasterId", SqlDbType.Int, topParentTool.MasterToolID)
            };

            // The cast to string picks the GetDbQuery overload that takes a single filter string,
            // here null, so that the join text is the only restriction.
            return Get(GetDbQuery((string)null, filterBuilder.ToString()), dbParams);
        }

        public List<WcfIdRelation> FilterByCertificationId(int includedCertificationId)
        {
            var filters = new List<string>() { $"{Alias}.CertificationID = @certificationID" };
            var dbParams = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@certificationID", SqlDbType.Int, includedCertificationId)
            };

            return Get(GetDbQuery(filters), dbParams);
        }

        public override WcfIdRelation ExtractFromDataReader(DbDataReader dr)
        {
            // A null MasterToolID means the left join to a parent found no row, so null is
            // returned rather than a relation.
            var masterToolId = ReadNullableInt(dr, "MasterToolID");
            if (masterToolId == null)
                return null;

            return new WcfIdRelation()
            {
                Id1 = masterToolId.Value,
                Id2 = ReadInt(dr, "CertificationID"),
            };
        }
    }
}
