/*
 * Thin helpers that build a command on the caller's connection, attach parameters and run it,
 * returning the affected row count, one value or a list mapped row by row. The insert and update
 * helpers assemble their SQL from (column, parameter) pairs, so each column lines up with the
 * parameter at the same position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace ToolControl.Database
{
    /// <summary>
    /// Runs one statement with its parameters on a connection (null values go in as NULL)
    /// </summary>
    internal static class DbAccess
    {
        internal static DbParameter P(string name, SqlDbType type, object value)
        {
            // A null value becomes DBNull.Value, so the parameter is sent as SQL NULL rather than
            // left without a value.
            return DalFactory.GetDbParameter(name, type, value ?? DBNull.Value);
        }

        internal static int NonQuery(DbConnection connection, string sql, params DbParameter[] parameters)
        {
            using (var cmd = Command(connection, sql, parameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal static object Scalar(DbConnection connection, string sql, params DbParameter[] parameters)
        {
            using (var cmd = Command(connection, sql, parameters))
            {
                var value = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row comes back and DBNull for a NULL value;
                // both reach the caller as null.
                return value == DBNull.Value ? null : value;
            }
        }

        internal static List<T> Read<T>(DbConnection connection, string sql, Func<DbDataReader, T> read, params DbParameter[] parameters)
        {
            var items = new List<T>();
            using (var cmd = Command(connection, sql, parameters))
            using (var dr = cmd.ExecuteReader())
            {
                // The reader is disposed before the list is returned, so the read delegate must
                // copy what it needs out of each row rather than keep the reader.
                while (dr.Read())
                {
                    items.Add(read(dr));
                }
            }
            return items;
        }

        /// <summary>
        /// Inserts a row whose ID the database hands out, and returns that ID
        /// </summary>
        internal static int InsertIdentity(DbConnection connection, string table, string idColumn, IList<(string Column, DbParameter Parameter)> values)
        {
            // The column list and the VALUES list come from the same pairs in the same order;
            // DalFactory supplies the engine's clauses for returning the new ID, which Scalar
            // reads from the first column of the first row.
            var sql = $"INSERT INTO {table} ({string.Join(", ", values.Select(v => v.Column))}) {DalFactory.OutputInsertedValue(idColumn)} " +
                      $"VALUES ({string.Join(", ", values.Select(v => v.Parameter.ParameterName))}); {DalFactory.SELECT_LAST_INSERTED_ROW}";
            return Convert.ToInt32(Scalar(connection, sql, values.Select(v => v.Parameter).ToArray()));
        }

        /// <summary>
        /// Inserts a row whose ID the database hands out (useDbIdentity) or the caller gives; returns the ID it has
        /// </summary>
        internal static int InsertWithId(DbConnection connection, bool useDbIdentity, string table, List<(string Column, DbParameter Parameter)> values, int id)
        {
            if (useDbIdentity)
            {
                return InsertIdentity(connection, table, "ID", values);
            }
            // The ID pair is appended to the caller's list itself, then a plain insert runs and
            // the given ID is returned as it was.
            values.Add(("ID", P("@id", SqlDbType.Int, id)));
            Insert(connection, table, values);
            return id;
        }

        internal static int Insert(DbConnection connection, string table, IList<(string Column, DbParameter Parameter)> values)
        {
            var sql = $"INSERT INTO {table} ({string.Join(", ", values.Select(v => v.Column))}) VALUES ({string.Join(", ", values.Select(v => v.Parameter.ParameterName))})";
            return NonQuery(connection, sql, values.Select(v => v.Parameter).ToArray());
        }

        internal static int Update(DbConnection connection, string table, IList<(string Column, DbParameter Parameter)> values, string where, params DbParameter[] keyParameters)
        {
            // SET parameters come first and key parameters after them, so the where text must name
            // only parameters passed in keyParameters.
            var sql = $"UPDATE {table} SET {string.Join(", ", values.Select(v => v.Column + " = " + v.Parameter.ParameterName))} WHERE {where}";
            return NonQuery(connection, sql, values.Select(v => v.Parameter).Concat(keyParameters).ToArray());
        }

        internal static int? NullableInt(object value)
        {
            // Accepts both null and DBNull, so it takes Scalar results as well as raw reader
            // values.
            return value == null || value == DBNull.Value ? (int?)null : Convert.ToInt32(value);
        }

        private static DbCommand Command(DbConnection connection, string sql, DbParameter[] parameters)
        {
            var cmd = DalFactory.GetDbCommand(sql, connection);
            cmd.Parameters.AddRange(parameters);
            return cmd;
        }
    }
}
