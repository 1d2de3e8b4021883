/*
 * Builds the items of hot link menus. An item holds either child items or a HotLinkCommandData
 * with a navigation or a mass edit. The constructor used decides which, and the other stays null.
 */
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.MassEdit;

namespace ToolControlGUI
{
    //  An entry of a hot link menu: a sub menu (Children), or what choosing it does (CommandData)
    public class HotLinkMenuItemVM
    {
        public HotLinkMenuItemVM(string header, List<HotLinkMenuItemVM> children)
        {
            Header = header;
            Children = children;
            // Sub menus are always enabled.
            IsEnabled = true;
        }

        public HotLinkMenuItemVM(string header, HotLinkTargetTypes type, int id)
            : this(header, type, id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1)
        {
        }

        public HotLinkMenuItemVM(string header, HotLinkTargetTypes type, int id, bool isEnabled, EventLogDataTypes forensicsType, int additionalId, LocationTypes deviceLocationType, int thirdId)
        {
            Header = header;
            IsEnabled = isEnabled;
            // The header is also passed on as the first argument of the navigation info.
            CommandData = new HotLinkCommandData(new HotLinkNavigationInfo(header, type, id, forensicsType, additionalId, deviceLocationType, thirdId), null);
        }

        public HotLinkMenuItemVM(string header, HotLinkMenuGroupTypes editType, int id, List<MassEditTarget> editTargets, bool isEnabled = true)
        {
            Header = header;
            IsEnabled = isEnabled;
            // Mass edit items carry no navigation.
            CommandData = new HotLinkCommandData(null, new HotLinkEditInfo(editType, id, editTargets));
        }

        public string Header { get; }
        public List<HotLinkMenuItemVM> Children { get; }
        public bool IsEnabled { get; }
        public HotLinkCommandData CommandData { get; }
    }

    //  A jump to a screen or a mass edit
    public class HotLinkCommandData
    {
        /// <summary>
        /// The menu item constructors set exactly one of the two operations; the other is null.
        /// </summary>
        public HotLinkCommandData(HotLinkNavigationInfo navigationOperation, HotLinkEditInfo editOperation)
        {
            NavigationOperation = navigationOperation;
            EditOperation = editOperation;
        }

        public HotLinkNavigationInfo NavigationOperation { get; }
        public HotLinkEditInfo EditOperation { get; }
    }
}
