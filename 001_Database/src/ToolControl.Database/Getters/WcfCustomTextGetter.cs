/*
 * Turns one CustomText row into a WcfCustomText holding the row's ID, its Localized flag and a
 * dictionary of only those language columns that hold text. It is also joined under other getters,
 * such as the maintenance type getter, where a missing text row gives null.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the CustomText table: a text in each language, or a resource key when Localized
    /// </summary>
    public class WcfCustomTextGetter : AbstractGetter<WcfCustomText>
    {
        /// <summary>
        /// Each name is used both in the select list and as a dictionary key, and each appears
        /// once, so ToDictionary cannot meet a duplicate key.
        /// </summary>
        public static readonly string[] LANGUAGE_COLUMNS = { "en", "fr", "de", "it", "pt", "es", "ja", "ko", "zh" };

        public WcfCustomTextGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "CustomText";

        protected override string LocalAlias => "ctxt";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Localized" }.Concat(LANGUAGE_COLUMNS).ToList();

        public override WcfCustomText ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // Only languages whose column is not null become keys. For example, a row with en =
            // "Oil" and every other language null gives Texts = { "en": "Oil" }.
            return new WcfCustomText
            {
                Id = id.Value,
                Localized = ReadBoolean(dr, "Localized"),
                Texts = LANGUAGE_COLUMNS.Where(language => ReadString(dr, language) != null).ToDictionary(language => language, language => ReadString(dr, language))
            };
        }
    }
}
