/*
 * Shared checks for validators that add ValidationError entries instead of throwing. They cover
 * negative amounts, blank text, values another row already uses, names held in CustomText, and
 * references to missing rows. Table, column, id-column and extra-condition text go into the SQL as
 * given, while values and ids are passed as parameters.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Validators
{
    public static class ValidationHelper
    {
        /// <summary>
        /// Unlike the other checks this one returns a new list. A null value compares false, so
        /// null and zero pass; -1.5 gives the message "path: field (-1.5) &lt; 0".
        /// </summary>
        public static List<ValidationError> CheckForNegative(decimal? value, int itemId, FieldTypes field, string path)
        {
            var errors = new List<ValidationError>();
            if (value < 0)
            {
                errors.Add(new ValidationError(itemId, ValidationErrorTypes.IllegalValue, field, value.ToString(), $"{path}: {field} ({value}) < 0"));
            }
            return errors;
        }

        internal static void CheckNotBlank(List<ValidationError> errors, string value, int itemId, FieldTypes field)
        {
            // Null, empty and whitespace-only values all fail; a null is recorded as an empty
            // string.
            if (string.IsNullOrWhiteSpace(value))
            {
                errors.Add(new ValidationError(itemId, ValidationErrorTypes.InvalidData, field, value ?? string.Empty));
            }
        }

        /// <summary>
        /// Adds a NotUnique error when another row of the table (not ownId) holds the value
        /// </summary>
        internal static void CheckUnique(List<ValidationError> errors, DbConnection connection, string table, string column, string value, int ownId,
            FieldTypes field, string idColumn = "ID", string extraCondition = null)
        {
            // A null value is not checked, but an empty string is.
            if (value == null)
            {
                return;
            }
            // owner is the id of a row other than ownId that holds the value; any extraCondition
            // is appended after AND exactly as given.
            var owner = NullableInt(Scalar(connection, $"SELECT {idColumn} FROM {table} WHERE {column} = @value AND {idColumn} <> @id" +
                (extraCondition == null ? string.Empty : " AND " + extraCondition),
                P("@value", SqlDbType.NVarChar, value), P("@id", SqlDbType.Int, ownId)));
            if (owner.HasValue)
            {
                errors.Add(new ValidationError(ownId, field, owner.Value, value));
            }
        }

        /// <summary>
        /// A name held in a CustomText (its default language): given, and naming no other row of the table
        /// </summary>
        internal static void CheckTextName(List<ValidationError> errors, DbConnection connection, string table, string textColumn, WcfCustomText text, int ownId)
        {
            string name = null;
            // name stays null when the text, its Texts or the default-language entry is missing;
            // the blank check then adds an error and CheckUnique skips.
            text?.Texts?.TryGetValue(WcfCustomText.DEFAULT_LANGUAGE, out name);
            CheckNotBlank(errors, name, ownId, FieldTypes.Name);
            // Joins the table to CustomText and compares the default-language column, using the
            // table's ID as the id column.
            CheckUnique(errors, connection, $"{table} t INNER JOIN CustomText c ON c.ID = t.{textColumn}", "c." + WcfCustomText.DEFAULT_LANGUAGE, name, ownId, FieldTypes.Name, "t.ID");
        }

        /// <summary>
        /// Adds an ExpectedRecordNotFound error when the table has no row with that id
        /// </summary>
        internal static void CheckExists(List<ValidationError> errors, DbConnection connection, string table, int? id, int itemId, FieldTypes field)
        {
            // A null id passes, so an optional reference that is not set is never looked up.
            if (id.HasValue && Scalar(connection, $"SELECT 1 FROM {table} WHERE ID = @id", P("@id", SqlDbType.Int, id.Value)) == null)
            {
                errors.Add(new ValidationError(itemId, ValidationErrorTypes.ExpectedRecordNotFound, field, id.Value.ToString()));
            }
        }
    }
}
