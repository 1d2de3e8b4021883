/*
 * Reads rows of ToolStatus, the statuses applied to tools, into WcfToolStatus objects, either
 * every status of one tool or the single row for one tool and status pair. Each query method gives
 * the base class alias-qualified conditions and typed int parameters, and ExtractFromDataReader
 * turns each returned row into an object.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the ToolStatus table: the statuses set on a tool
    /// </summary>
    public class WcfToolStatusGetter : AbstractGetter<WcfToolStatus>
    {
        public WcfToolStatusGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "ToolStatus";

        protected override string LocalAlias => "ts";

        /// <summary>
        /// The key combines the tool column and the status column; with an alias of ts it reads
        /// "ts_ToolID, ts_StatusID".
        /// </summary>
        internal override string PrimaryKey => Alias + "_ToolID, " + Alias + "_StatusID";

        protected override List<string> ColumnNames { get; } = new List<string> { "ToolID", "StatusID", "Info", "EmployeeID", "DateApplied" };

        public List<WcfToolStatus> FilterByToolId(int toolId)
        {
            return Get(GetDbQuery(Alias + ".ToolID = @toolId"), new List<DbParameter> { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) });
        }

        public WcfToolStatus GetByToolIdAndStatusId(int toolId, int statusId)
        {
            // Both conditions go to the base query builder as one list, and FirstOrDefault returns
            // null when the pair has no row.
            return Get(GetDbQuery(new List<string> { Alias + ".ToolID = @toolId", Alias + ".StatusID = @statusId" }),
                new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId),
                    DalFactory.GetDbParameter("@statusId", SqlDbType.Int, statusId)
                }).FirstOrDefault();
        }

        public override WcfToolStatus ExtractFromDataReader(DbDataReader dr)
        {
            int? toolId = ReadNullableInt(dr, "ToolID");
            // A null ToolID means the reader row holds no ToolStatus row, as when this getter is
            // joined to a parent and nothing matched, so null is returned instead of an empty
            // status.
            if (!toolId.HasValue)
            {
                return null;
            }
            // DateApplied is read as nullable and then unwrapped, so a row that has a ToolID must
            // also have a DateApplied, or .Value throws InvalidOperationException.
            return new WcfToolStatus
            {
                ToolID = toolId.Value,
                StatusID = ReadInt(dr, "StatusID"),
                Info = ReadNullableInt(dr, "Info"),
                EmployeeID = ReadNullableInt(dr, "EmployeeID"),
                DateApplied = ReadNullableDateTime(dr, "DateApplied").Value,
            };
        }
    }
}
