using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControl.Database.DisplayClasses
{
    //  A location of the tree with the profiles the granting employee may give there (the first, id -1, gives none)
    //  and the one the target holds there
    public class LocationTreeProfilePicker : LocationTreeDisplay
    {
        public List<NameId> GrantableProfiles { get; set; }
        public NameId SelectedProfile { get; set; }
    }
}
