/*
 * Extension methods over sequences of Permissions values: one puts MultiObjectEdit in front of a
 * set of required permissions, one tests the requirements against a per-user flag list indexed by
 * enum value, and one turns a failed set into an InvalidPermissions ConditionInfo listing the
 * required names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Enums
{
    public static class PermissionHelpers
    {
        public static List<Permissions> GetMultiObjectEditPermissions(this IEnumerable<Permissions> specificPermissions)
        {
            // MultiObjectEdit comes first, then the caller's permissions in their order;
            // duplicates are kept.
            var result = new List<Permissions>()
            {
                Permissions.MultiObjectEdit
            };

            result.AddRange(specificPermissions);

            return result;
        }

        public static bool CheckPermissions(this IEnumerable<Permissions> requiredPermissions, IReadOnlyList<bool> userPermissions)
        {
            // userPermissions needs an entry at each required permission's integer value, or the
            // indexer throws; an empty requirement set returns true.
            return requiredPermissions.All(p => userPermissions[(int)p]);
        }

        public static ConditionInfo GetInvalidPermissionsConditionInfo(this IEnumerable<Permissions> requiredPermissions, ConditionLocations location)
        {
            var converter = TypeDescriptor.GetConverter(typeof(Permissions));

            return new ConditionInfo(ConditionCodes.InvalidPermissions, location,
                $"{GUIStrings.Required}: " + string.Join(",", requiredPermissions.Select(p => converter.ConvertToString(p))));
        }
    }
}
