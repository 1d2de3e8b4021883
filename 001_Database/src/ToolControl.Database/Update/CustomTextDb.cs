using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the CustomText table: one column per language
    /// </summary>
    public class CustomTextDb : IDbUpdaterBulk<WcfCustomText>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public CustomTextDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// Adds the text; its Id is taken from the database when it hands them out, else from the next free id when 0
        /// </summary>
        public void Add(WcfCustomText text)
        {
            if (!mUseDbIdentity && text.Id <= 0)
            {
                text.Id = new WcfCustomTextGetter(mDbConnection).GetMaxId() + 1;
            }
            text.Id = InsertWithId(mDbConnection, mUseDbIdentity, "CustomText", Values(text), text.Id);
        }

        public void Add(List<WcfCustomText> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfCustomText text)
        {
            DbAccess.Update(mDbConnection, "CustomText", Values(text), "ID = @id", P("@id", SqlDbType.Int, text.Id));
        }

        /// <summary>
        /// Writes the text of a row that names itself through a CustomText column
        /// </summary>
        internal void UpdateForRow(string table, string textColumn, int rowId, WcfCustomText text)
        {
            text.Id = Convert.ToInt32(Scalar(mDbConnection, $"SELECT {textColumn} FROM {table} WHERE ID = @id", P("@id", SqlDbType.Int, rowId)));
            Update(text);
        }

        /// <summary>
        /// Deletes a row with the text that names it
        /// </summary>
        internal void DeleteWithRow(string table, string textColumn, int rowId)
        {
            var textId = NullableInt(Scalar(mDbConnection, $"SELECT {textColumn} FROM {table} WHERE ID = @id", P("@id", SqlDbType.Int, rowId)));
            NonQuery(mDbConnection, $"DELETE FROM {table} WHERE ID = @id", P("@id", SqlDbType.Int, rowId));
            NonQuery(mDbConnection, "DELETE FROM CustomText WHERE ID = @id", P("@id", SqlDbType.Int, textId));
        }

        private static List<(string, DbParameter)> Values(WcfCustomText text)
        {
            var values = new List<(string, DbParameter)> { ("Localized", P("@localized", SqlDbType.Bit, text.Localized)) };
            values.AddRange(WcfCustomTextGetter.LANGUAGE_COLUMNS.Select(language =>
                (language, P("@" + language, SqlDbType.NVarChar, text.Texts != null && text.Texts.TryGetValue(language, out var value) ? value : null))));
            return values;
        }
    }
}
