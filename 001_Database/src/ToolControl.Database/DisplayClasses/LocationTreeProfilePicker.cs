using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControl.Database.DisplayClasses
{
    //  A location of the tree with the profiles the granting employee may give there (the first, id -1, gives none)
    //  and the one the target holds there; choosing another one calls the screen back
    public class LocationTreeProfilePicker : LocationTreeDisplay
    {
        private NameId mSelectedProfile;

        public List<NameId> GrantableProfiles { get; set; }
        public Action SelectionChanged { get; set; }
        public List<LocationTreeProfilePicker> Children { get; set; } = new List<LocationTreeProfilePicker>();

        public NameId SelectedProfile
        {
            get { return mSelectedProfile; }
            set
            {
                if (value == null || value.Id == mSelectedProfile?.Id)
                {
                    return;
                }
                mSelectedProfile = value;
                SelectionChanged?.Invoke();
            }
        }

        /// <summary>This location and every one below it</summary>
        public IEnumerable<LocationTreeProfilePicker> Traverse()
        {
            return new[] { this }.Concat(Children.Where(c => c != null).SelectMany(c => c.Traverse()));
        }
    }
}
