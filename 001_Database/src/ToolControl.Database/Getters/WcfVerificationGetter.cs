/*
 * Reads Verifications rows into WcfVerification objects, each with its custom text from a joined
 * WcfCustomTextGetter. GetJoinedGetters creates that getter and keeps it in a field, so
 * ExtractFromDataReader can read the text columns from the same reader row. Extraction therefore
 * depends on the joins having been built first.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Verifications table with the verification's text
    /// </summary>
    public class WcfVerificationGetter : AbstractGetter<WcfVerification>
    {
        private WcfCustomTextGetter mCustomTextGetter;

        public WcfVerificationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Verifications";

        protected override string LocalAlias => "ver";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Name", "Description", "ImageUpdated", "SoundUpdated", "DualUserVerify", "Options"
        };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The text row is joined where its ID equals this verification's CustomTextID.
            mCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");
            return new List<IQueryBuilder> { mCustomTextGetter };
        }

        public override WcfVerification ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            // A null ID means the reader row holds no verification, and null is returned.
            if (!id.HasValue)
            {
                return null;
            }
            // ImageUpdated and SoundUpdated stay nullable, while DualUserVerify and Options are
            // read as non-null values.
            return new WcfVerification
            {
                Id = id.Value,
                Name = ReadString(dr, "Name"),
                Description = ReadString(dr, "Description"),
                ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                SoundUpdated = ReadNullableDateTime(dr, "SoundUpdated"),
                DualUserVerify = ReadBoolean(dr, "DualUserVerify"),
                Options = ReadInt(dr, "Options"),
                CustomText = mCustomTextGetter.ExtractFromDataReader(dr)
            };
        }
    }
}
