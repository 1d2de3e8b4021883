/*
 * Queries a location tree stored as closure rows: it checks whether one location lies under
 * another and finds the nearest ancestor of a given type.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    public static class WcfLocationClosureExtensions
    {
        public static bool IsDescendant(this List<WcfLocationClosure> tree, int ancestor, int descendant)
        {
            return tree.Any(x => x.Ancestor == ancestor && x.Descendant == descendant);
        }

        public static int? GetAncestorForType(this List<WcfLocationClosure> tree, int locationId, List<LocationTypes> locationTypes, List<WcfLocation> locations)
        {
            // Rows are sorted by Depth so the nearest ancestor is tested first; every ancestor id
            // in the matched rows must be in locations or First throws, and no match returns null.
            return tree.Where(locC => locC.Descendant == locationId)
                       .OrderBy(locC => locC.Depth)
                       .FirstOrDefault(locC => locationTypes.Contains(locations.First(loc => loc.Id == locC.Ancestor).LocationType))?.Ancestor;
        }
    }
}
