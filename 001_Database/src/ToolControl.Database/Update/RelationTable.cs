/*
 * Syncs and fills link tables made only of integer columns. Replace turns each wanted row and each
 * stored row for one owner into a comma-joined string, diffs the two sets, deletes the stored rows
 * that are not wanted, inserts the wanted rows that are missing, and returns both sets parsed back
 * to int arrays. Insert writes every row it is given, with no diff and no duplicate check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// A link table whose rows for one owner are replaced as a set; tells which rows came and went
    /// </summary>
    internal static class RelationTable
    {
        internal static (List<int[]> Added, List<int[]> Removed) Replace(DbConnection connection, string table, string ownerColumn, int ownerId,
            string[] columns, IEnumerable<int[]> rows)
        {
            // Rows are compared as strings such as "4,7" because int arrays compare by reference,
            // so Distinct and Except would never match two equal rows. Duplicate wanted rows
            // collapse to one here.
            var wanted = rows.Select(r => string.Join(",", r)).Distinct().ToList();
            // Stored rows are encoded the same way from the given columns, in their order, so each
            // wanted row must list its values in that same column order. The owner column is not
            // part of the encoding.
            var existing = Read(connection, $"SELECT {string.Join(", ", columns)} FROM {table} WHERE {ownerColumn} = @ownerId",
                dr => string.Join(",", columns.Select((c, i) => Convert.ToInt32(dr[i]))), P("@ownerId", SqlDbType.Int, ownerId));
            // Example: stored {"1,2","3,4"} and wanted {"3,4","5,6"} give removed {"1,2"} and
            // added {"5,6"}; "3,4" is left untouched.
            var removed = existing.Except(wanted).ToList();
            var added = wanted.Except(existing).ToList();
            foreach (var row in removed.Select(Parse))
            {
                // Each delete matches the owner and every column value; @v0, @v1 and so on bind in
                // column order.
                NonQuery(connection, $"DELETE FROM {table} WHERE {ownerColumn} = @ownerId AND " + string.Join(" AND ", columns.Select((c, i) => $"{c} = @v{i}")),
                    new[] { P("@ownerId", SqlDbType.Int, ownerId) }.Concat(row.Select((v, i) => P("@v" + i, SqlDbType.Int, v))).ToArray());
            }
            foreach (var row in added.Select(Parse))
            {
                NonQuery(connection, $"INSERT INTO {table} ({ownerColumn}, {string.Join(", ", columns)}) VALUES (@ownerId, {string.Join(", ", columns.Select((c, i) => "@v" + i))})",
                    new[] { P("@ownerId", SqlDbType.Int, ownerId) }.Concat(row.Select((v, i) => P("@v" + i, SqlDbType.Int, v))).ToArray());
            }
            // The lists are parsed again, so callers get fresh arrays in the same order that was
            // written.
            return (added.Select(Parse).ToList(), removed.Select(Parse).ToList());
        }

        internal static void Insert(DbConnection connection, string table, string[] columns, IEnumerable<int[]> rows)
        {
            foreach (var row in rows)
            {
                NonQuery(connection, $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select((c, i) => "@v" + i))})",
                    row.Select((v, i) => P("@v" + i, SqlDbType.Int, v)).ToArray());
            }
        }

        /// <summary>
        /// Reverses the encoding in Replace; those strings hold only integers, so int.Parse does
        /// not meet other text there.
        /// </summary>
        private static int[] Parse(string row)
        {
            return row.Split(',').Select(int.Parse).ToArray();
        }
    }
}
