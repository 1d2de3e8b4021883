/*
 * Wraps a location for a tree view. Setting IsSelected or IsExpanded raises a change notice every
 * time, even when the value is the same. Children is a plain list that sends no notices, so it has
 * to be filled before the tree is shown.
 */
using System.Collections.Generic;
using Common;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Locations
{
    //  A location in a tree view, with the locations right under it
    public class LocationTreeNode : NotifyPropertyChangedBase
    {
        private bool mIsSelected;
        private bool mIsExpanded;

        public LocationTreeNode(LocationTreeDisplay location)
        {
            Location = location;
        }

        public LocationTreeDisplay Location { get; }
        /// <summary>
        /// Filled by the tree builder while the tree is assembled; adding to it later would not
        /// refresh a bound view.
        /// </summary>
        public List<LocationTreeNode> Children { get; } = new List<LocationTreeNode>();

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsExpanded
        {
            get => mIsExpanded;
            set
            {
                mIsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
    }
}
