using System.Collections.Generic;
using System.Linq;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Locations
{
    //  Builds tree views from locations that each name their parent
    public static class TreeBuilder
    {
        /// <summary>
        /// The top nodes of the tree (a location whose parent is not among them is at the top); the location selectedId
        /// is selected, with the nodes above it expanded
        /// </summary>
        public static ObservableCollectionRange<LocationTreeNode> BuildEnabledNodeTree<T>(List<T> locations, int? selectedId = null) where T : LocationTreeDisplay
        {
            var nodes = locations.GroupBy(l => l.Id).ToDictionary(g => g.Key, g => new LocationTreeNode(g.First()));
            var roots = new ObservableCollectionRange<LocationTreeNode>();
            foreach (var node in nodes.Values)
            {
                if (node.Location.ParentId != node.Location.Id && nodes.TryGetValue(node.Location.ParentId, out var parent))
                {
                    parent.Children.Add(node);
                }
                else
                {
                    roots.Add(node);
                }
            }
            if (selectedId.HasValue && nodes.TryGetValue(selectedId.Value, out var selected))
            {
                selected.IsSelected = true;
                var location = selected.Location;
                while (location.ParentId != location.Id && nodes.TryGetValue(location.ParentId, out var above))
                {
                    above.IsExpanded = true;
                    location = above.Location;
                }
            }
            return roots;
        }

        /// <summary>
        /// The top locations among these (those whose parent is not among them), side by side
        /// </summary>
        public static List<LocationTreeDisplay> BuildWorkLocationAltRootFlatView(List<LocationTreeDisplay> locations)
        {
            return BuildEnabledNodeTree(locations).Select(n => n.Location).ToList();
        }
    }
}
