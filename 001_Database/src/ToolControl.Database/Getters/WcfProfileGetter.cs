/*
 * Reads profiles together with their permission flags; each permission is stored in its own
 * boolean column listed in ProfileDb.PermissionColumns.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Update;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Profiles table: a profile with one permission per column
    /// </summary>
    public class WcfProfileGetter : AbstractGetter<WcfProfile>
    {
        public WcfProfileGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Profiles";

        protected override string LocalAlias => "prof";

        /// <summary>
        /// The permission columns come from the same ProfileDb.PermissionColumns list that
        /// ExtractFromDataReader walks. Adding an entry there therefore both selects the column and
        /// adds the permission, in that list's order.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Protected", "Name", "ReplacementProfileId" }
            .Concat(ProfileDb.PermissionColumns.Select(p => p.Column)).ToList();

        /// <summary>
        /// Profiles not replaced by another (deleted profiles keep a replacement)
        /// </summary>
        public List<WcfProfile> FilterByActive()
        {
            // The condition has no placeholder, so null is passed for the parameters.
            return Get(GetDbQuery(Alias + ".ReplacementProfileId IS NULL"), null);
        }

        public override WcfProfile ExtractFromDataReader(DbDataReader dr)
        {
            // A NULL ID gives null rather than a profile, so no permissions are read for that row.
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfProfile
            {
                Id = id.Value,
                Protected = ReadBoolean(dr, "Protected"),
                Name = ReadString(dr, "Name"),
                ReplacementProfileId = ReadNullableInt(dr, "ReplacementProfileId"),
                Permissions = ProfileDb.PermissionColumns.Select(p => new WcfPermission(p.Permission, ReadBoolean(dr, p.Column))).ToArray()
            };
        }
    }
}
