/*
 * Keeps the single tag row of a tool, location or master tool in the Tags table, where ownerColumn
 * names the column that holds the owner's id.
 */
using System.Data;
using System.Data.Common;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// The Tags table: one tag links to one tool, location or master tool (ownerColumn)
    /// </summary>
    internal static class TagsTable
    {
        internal static void SetTag(DbConnection connection, string ownerColumn, int ownerId, string tag)
        {
            // The owner's old rows are removed first, so after this call the owner has at most the
            // one new row; a null or empty tag just leaves it untagged. The column name goes into
            // the SQL text because only values can be parameters.
            NonQuery(connection, $"DELETE FROM Tags WHERE {ownerColumn} = @ownerId", P("@ownerId", SqlDbType.Int, ownerId));
            if (!string.IsNullOrEmpty(tag))
            {
                NonQuery(connection, $"INSERT INTO Tags (Tag, {ownerColumn}) VALUES (@tag, @ownerId)",
                    P("@tag", SqlDbType.NVarChar, tag), P("@ownerId", SqlDbType.Int, ownerId));
            }
        }

        internal static void ClearTagNotAssignedTo(DbConnection connection, string ownerColumn, int ownerId, string tag)
        {
            // Rows whose owner column is NULL belong to another kind of owner and must be caught
            // by IS NULL, since <> is never true against NULL. Example: tag X on tool 5 and on
            // location 2, called with ToolID and 5, deletes the location's row and keeps tool 5's.
            NonQuery(connection, $"DELETE FROM Tags WHERE Tag = @tag AND ({ownerColumn} IS NULL OR {ownerColumn} <> @ownerId)",
                P("@tag", SqlDbType.NVarChar, tag), P("@ownerId", SqlDbType.Int, ownerId));
        }
    }
}
