/*
 * Reads EmployeePins rows into WcfEmployeePin objects holding an employee's pin hash and salt. It
 * tells the shared base to look one up by employee id instead of an ID column.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the EmployeePins table, keyed by employee
    /// </summary>
    public class WcfEmployeePinGetter : AbstractGetter<WcfEmployeePin>
    {
        public WcfEmployeePinGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "EmployeePins";

        protected override string LocalAlias => "pin";

        protected override List<string> ColumnNames { get; } = new List<string> { "EmployeeId", "Hash", "Salt" };

        /// <summary>
        /// The key column is EmployeeId in the alias_column form of the select list, e.g.
        /// pin_EmployeeId.
        /// </summary>
        internal override string PrimaryKey => Alias + "_EmployeeId";

        /// <summary>
        /// Gives the base the one condition and parameter that find a pin by its employee id.
        /// </summary>
        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<System.Tuple<string, DbParameter>>
            {
                new System.Tuple<string, DbParameter>(Alias + ".EmployeeId = @employeeId", DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, key))
            };
        }

        public override WcfEmployeePin ExtractFromDataReader(DbDataReader dr)
        {
            int? employeeId = ReadNullableInt(dr, "EmployeeId");
            // Null means no pin row stands behind the reader, as with an unmatched join.
            if (!employeeId.HasValue)
            {
                return null;
            }
            return new WcfEmployeePin { EmployeeId = employeeId.Value, Hash = ReadString(dr, "Hash"), Salt = ReadString(dr, "Salt") };
        }
    }
}
