/*
 * Reads work shifts from the Shifts table into WcfShift objects, one per row.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Shifts table
    /// </summary>
    public class WcfShiftGetter : AbstractGetter<WcfShift>
    {
        public WcfShiftGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Shifts";

        protected override string LocalAlias => "shift";

        /// <summary>
        /// These five names are the only columns selected, and ExtractFromDataReader reads each of
        /// them.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Name", "StartTime", "EndTime", "DayCode" };

        public override WcfShift ExtractFromDataReader(DbDataReader dr)
        {
            // A NULL ID gives null rather than a shift. StartTime, EndTime and DayCode keep their
            // stored integer values with no conversion.
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfShift
            {
                Id = id.Value,
                Name = ReadString(dr, "Name"),
                StartTime = ReadInt(dr, "StartTime"),
                EndTime = ReadInt(dr, "EndTime"),
                DayCode = ReadInt(dr, "DayCode"),
            };
        }
    }
}
