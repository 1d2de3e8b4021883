/*
 * Reads DefaultTools rows into WcfDefaultTool objects and offers lookups by part number and issue
 * behavior. It also finds the service-issued default tools that tools in this database point to.
 * Each lookup builds its WHERE conditions through GetDbQuery and runs them with Get, binding
 * values as parameters except the ID limit constant.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the DefaultTools table
    /// </summary>
    public class WcfDefaultToolGetter : AbstractGetter<WcfDefaultTool>
    {
        public WcfDefaultToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "DefaultTools";

        protected override string LocalAlias => "deft";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "PartNumber", "Description", "MasterIdDefault", "IssueBehavior" };

        /// <summary>
        /// Runs the same query as FilterByPartNumberAndIssueBehavior but keeps only the first
        /// match, or null when there is none. The issue behavior is bound as its int value.
        /// </summary>
        public WcfDefaultTool GetByPartNumberAndIssueBehavior(string partNumber, IssueBehavior issueBehavior)
        {
            return Get(GetDbQuery(new List<string> { Alias + ".PartNumber = @partNumber", Alias + ".IssueBehavior = @issueBehavior" }),
                new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber),
                    DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, (int)issueBehavior)
                }).FirstOrDefault();
        }

        public List<WcfDefaultTool> FilterByPartNumberAndIssueBehavior(string partNumber, IssueBehavior issueBehavior)
        {
            return Get(GetDbQuery(new List<string> { Alias + ".PartNumber = @partNumber", Alias + ".IssueBehavior = @issueBehavior" }),
                new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber),
                    DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, (int)issueBehavior)
                });
        }

        /// <summary>
        /// The default tools with the service's ids that the device's tools use
        /// </summary>
        public List<WcfDefaultTool> FilterByNonLocalIdsAssignedToTools()
        {
            // IDs at or above LOCAL_RESERVED_ID_LIMIT came from the service. EXISTS keeps each
            // default tool once however many tools reference it. The limit is written into the SQL
            // text, so no parameters are passed.
            return Get(GetDbQuery($"{Alias}.ID >= {TableCreation.LOCAL_RESERVED_ID_LIMIT} AND EXISTS (SELECT 1 FROM Tools t WHERE t.DefaultToolID = {Alias}.ID)"), null);
        }

        public override WcfDefaultTool ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // MasterIdDefault and IssueBehavior are read as non-null ints, and IssueBehavior is
            // cast to the enum without a range check.
            return new WcfDefaultTool(id.Value, ReadString(dr, "PartNumber"), ReadString(dr, "Description"),
                ReadInt(dr, "MasterIdDefault"), (IssueBehavior)ReadInt(dr, "IssueBehavior"));
        }
    }
}
