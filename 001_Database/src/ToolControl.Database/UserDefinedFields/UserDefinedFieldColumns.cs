/*
 * Maps user-defined fields to real columns named "UDF" plus the field id on MasterTools or Tools,
 * and adds or drops them with ALTER TABLE. Values pairs the i-th value of an object with the i-th
 * field of GetFields' list, which the table query orders by ID. So an object's values have to
 * follow that order; values beyond the field count are ignored, and fewer values fill only the
 * first fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.UserDefinedFields
{
    /// <summary>
    /// A user-defined field is a column UDF{ID} of its target table; the values of an object
    /// (its UserDefinedFields) follow the fields of that table in ID order
    /// </summary>
    public static class UserDefinedFieldColumns
    {
        public static string ColumnName(this WcfUserDefinedField field)
        {
            return "UDF" + field.ID;
        }

        public static string TableName(this UserDefinedFieldTargets target)
        {
            // Every target other than MasterTool maps to "Tools".
            return target == UserDefinedFieldTargets.MasterTool ? "MasterTools" : "Tools";
        }

        public static void AddColumn(this WcfUserDefinedField field, DbConnection dbConnection)
        {
            // Table and column names go into the SQL text because ALTER TABLE does not take them
            // as parameters. Example: Number field 5 on MasterTool gives "ALTER TABLE MasterTools
            // ADD UDF5 float".
            NonQuery(dbConnection, $"ALTER TABLE {field.TargetTable.TableName()} ADD {field.ColumnName()} {SqlType(field.DataType)}");
        }

        public static void DropColumn(this WcfUserDefinedField field, DbConnection dbConnection)
        {
            NonQuery(dbConnection, $"ALTER TABLE {field.TargetTable.TableName()} DROP COLUMN {field.ColumnName()}");
        }

        /// <summary>
        /// Drops every user-defined field column (UDF and the field id) of the target tables, whatever UserDefinedFields holds
        /// </summary>
        public static void DropAllUserDefinedFields(this DbConnection dbConnection)
        {
            foreach (var table in new[] { UserDefinedFieldTargets.Tool.TableName(), UserDefinedFieldTargets.MasterTool.TableName() })
            {
                var columns = new List<string>();
                // WHERE 1 = 0 returns no rows, only the column names.
                using (var cmd = DalFactory.GetDbCommand($"SELECT * FROM {table} WHERE 1 = 0", dbConnection))
                using (var dr = cmd.ExecuteReader())
                {
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        columns.Add(dr.GetName(i));
                    }
                }
                // Columns are collected first and dropped only after the reader is closed. Only
                // "UDF" followed by digits matches: "UDF12" is dropped, while "UDF" and "UDFX" are
                // kept.
                foreach (var column in columns.Where(c => c.StartsWith("UDF") && c.Length > 3 && c.Substring(3).All(char.IsDigit)))
                {
                    NonQuery(dbConnection, $"ALTER TABLE {table} DROP COLUMN {column}");
                }
            }
        }

        /// <summary>
        /// The fields of a target table, from the cache when there is one
        /// </summary>
        internal static List<WcfUserDefinedField> GetFields(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, UserDefinedFieldTargets target)
        {
            // When there is no cache, or it returns null, the fields are read from the table in ID
            // order with only ID, target and DataType filled.
            return udfCache?.GetUserDefinedFieldCache(target) ?? Read(dbConnection,
                "SELECT ID, DataType FROM UserDefinedFields WHERE TargetTable = @target ORDER BY ID",
                dr => new WcfUserDefinedField { ID = Convert.ToInt32(dr[0]), TargetTable = target, DataType = (UserDefinedFieldDataTypes)Convert.ToInt32(dr[1]) },
                P("@target", SqlDbType.Int, (int)target));
        }

        /// <summary>
        /// Column values to write for an object's user-defined field values
        /// </summary>
        internal static List<(string Column, DbParameter Parameter)> Values(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, UserDefinedFieldTargets target, object[] values)
        {
            if (values == null)
            {
                return new List<(string, DbParameter)>();
            }
            // Example: fields 3, 8 and 9 with values [a, b] give UDF3 = a and UDF8 = b, with
            // parameters named "@UDF3" and "@UDF8".
            return GetFields(dbConnection, udfCache, target).Take(values.Length)
                .Select((field, i) => (field.ColumnName(), P("@" + field.ColumnName(), DbType(field.DataType), values[i])))
                .ToList();
        }

        /// <summary>
        /// Kept in step with DbType so that a column and its parameter agree; any other data type
        /// becomes an nvarchar of 255.
        /// </summary>
        private static string SqlType(UserDefinedFieldDataTypes dataType)
        {
            switch (dataType)
            {
                case UserDefinedFieldDataTypes.Number:
                    return "float";
                case UserDefinedFieldDataTypes.Date:
                    return "datetime";
                case UserDefinedFieldDataTypes.Boolean:
                    return "bit";
                default:
                    return DalFactory.NVARCHAR_CI(255);
            }
        }

        private static SqlDbType DbType(UserDefinedFieldDataTypes dataType)
        {
            switch (dataType)
            {
                case UserDefinedFieldDataTypes.Number:
                    return SqlDbType.Float;
                case UserDefinedFieldDataTypes.Date:
                    return SqlDbType.DateTime;
                case UserDefinedFieldDataTypes.Boolean:
                    return SqlDbType.Bit;
                default:
                    return SqlDbType.NVarChar;
            }
        }
    }
}
