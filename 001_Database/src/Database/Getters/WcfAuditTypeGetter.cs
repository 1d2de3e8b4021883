/*
 * Reads audit types by exact name or by the locations they apply to. Each audit type comes with
 * its custom text, pulled in through a join on CustomTextID. Both lookups build a condition list
 * and parameters for the base Get, and ExtractFromDataReader maps each row to a WcfAuditType.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    public class WcfAuditTypeGetter : AbstractGetter<WcfAuditType>
    {
        private WcfCustomTextGetter mWcfCustomTextGetter;
        public override string Table { get; } = "AuditTypes";
        protected override string LocalAlias { get; } = "at";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Name",
            "ConfirmationType",
            "ToolType",
            "DualUser",
            "AssumeConfirm"
        };

        public WcfAuditTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The custom text getter takes this getter's alias as its parent, so the join reads ID
            // = <alias>.CustomTextID.
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");
            return new List<IQueryBuilder>
            {
                mWcfCustomTextGetter
            };
        }

        /// <summary>
        /// Returns the first match, or null when nothing matches.
        /// </summary>
        public WcfAuditType GetByName(string name)
        {
            List<string> conditions = new List<string>
            {
                Alias + ".Name = @name"
            };
            
            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty)
            };

            return Get(GetDbQuery(conditions), parameters, null).FirstOrDefault();
        }

        /// <summary>
        /// Finds audit types assigned to the given location or to any of its ancestors. For
        /// example, an audit type linked to location 2 is returned for location 5 when the closure
        /// table holds the pair (Ancestor 2, Descendant 5).
        /// </summary>
        public List<WcfAuditType> FilterByLocation(int locationId)
        {
            List<string> conditions = new List<string>
            {
                Alias + ".ID IN (" + @"
                    SELECT AuditTypeID FROM AuditTypes_Locations
                    INNER JOIN LocationsClosure as " + Alias + $@"_lc ON {Alias}_lc.Ancestor = LocationID
                    WHERE {Alias}_lc.Descendant = @locationId
                )"
            };

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId)
            };

            return Get(GetDbQuery(conditions), parameters, null);
        }

        public override WcfAuditType ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID means the row has no audit type, for example when this getter is reached
            // through an empty left join, and yields null.
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }

            return new WcfAuditType
            {
                Id = id.Value,
                Name = ReadString(dr, "Name"),
                ConfirmationType = (ToolControlSystem.Enums.AuditConfirmationTypes)ReadInt(dr, "ConfirmationType"),
                ToolType = (ToolControlSystem.Enums.AuditToolTypes)ReadInt(dr, "ToolType"),
                DualUser = ReadBoolean(dr, "DualUser"),
                AssumeConfirm = ReadBoolean(dr, "AssumeConfirm"),
                CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr)
            };
        }
    }
}
