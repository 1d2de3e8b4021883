/*
 * Reads certifications, each with its custom text joined through CustomTextID. One lookup returns
 * only the certifications linked to a given master tool through a link table.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    public class WcfCertificationGetter : AbstractGetter<WcfCertification>
    {
        private WcfCustomTextGetter mWcfCustomTextGetter;
        public override string Table { get; } = "Certifications";
        protected override string LocalAlias { get; } = "cert";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "PinRequired"
        };

        public WcfCertificationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The custom text is joined on this table's CustomTextID, using this getter's alias as
            // the parent.
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");
            return new List<IQueryBuilder>
            {
                mWcfCustomTextGetter
            };
        }

        public List<WcfCertification> FilterByMasterToolId(int masterToolId)
        {
            // Restricts results with an inner join on the link table instead of a WHERE condition,
            // so certifications not linked to the master tool drop out of the result.
            string linkTable = $@"INNER JOIN MasterTools_Certifications mtc ON {Alias}.ID = mtc.CertificationID AND mtc.MasterToolID = @masterToolID";
            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@masterToolID", SqlDbType.Int, masterToolId)
            };

            // No extra conditions are needed because the join above does all the filtering.
            string conditions = null;
            return Get(GetDbQuery(conditions, linkTable), parameters, null);
        }

        public override WcfCertification ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID means the row has no certification and yields null.
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfCertification
            {
                Id = id.Value,
                PinRequired = ReadBoolean(dr, "PinRequired"),
                CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr)
            };
        }
    }
}
