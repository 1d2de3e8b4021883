/*
 * Lists candidate tools for one kit slot and hands the picked one back. Candidates are loaded once
 * in the constructor: tools of the slot's master tool at the kit's device, excluding tools already
 * in a slot, the kit tool itself and tools whose parent is another kit. Each candidate is wrapped
 * as a ChildDisplay carrying the slot's generic location and quantities with condition OK, so the
 * caller can put it straight into the slot. Selecting closes the overlay and then invokes the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.ParentChild
{
    /// <summary>
    /// Picks the tool instance for a kit's child: an active tool of the child's master tool at the kit's device,
    /// in no other kit and not yet a child of this one
    /// </summary>
    public class ChildSelectOverlayVM : AbstractOverlayVM
    {
        private readonly Action<ChildDisplay> mCallback;

        public ChildSelectOverlayVM(IDisplayManagerInfo info, ToolParentDisplay parent, ChildDisplay kitTool, IEnumerable<ChildDisplay> kitTools,
            Action<ChildDisplay> callback)
            : base(info)
        {
            mCallback = callback;
            Title = GUIStrings.KitNeedsInstance + ": " + kitTool.MasterTool.PartNumber;
            // The ids to exclude are every slot that already has a tool plus the kit tool itself,
            // so the kit can't be chosen as its own child.
            var assignedIds = new HashSet<int>(kitTools.Where(kt => kt.ToolInfo != null).Select(kt => kt.ToolInfo.ID)) { parent.Id };
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                var cache = new ToolDisplayCache(dbConnection, info.UserDefinedFieldCache);
                // A tool whose parent is already this kit passes the parent check; it is excluded
                // only if its id is already in a slot.
                Instances = new ToolDisplayGetter(dbConnection, cache, info.UserDefinedFieldCache)
                    .FilterByMasterToolIdAndLocationId(kitTool.MasterTool.Id, parent.ToolInfo.DeviceLocationID)
                    .Where(t => !assignedIds.Contains(t.Id) && (t.ToolInfo.ParentToolID == null || t.ToolInfo.ParentToolID == parent.Id))
                    .Select(t => new ChildDisplay(dbConnection, t.MasterTool, t, kitTool.LocationGeneric, kitTool.MinQuantity, kitTool.ReloadQuantity,
                        ChildConditions.OK, cache))
                    .ToList();
            }

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChildSelectOverlay_SelectCommand, HandlerType.Generic, true)
            {
                CanExecuteDelegate = x => x is ChildDisplay,
                ExecuteDelegate = x => SelectCommandExecute((ChildDisplay)x)
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChildSelectOverlay_CancelCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => HardCancel()
            };
        }

        public string Title { get; }

        public List<ChildDisplay> Instances { get; }

        public ICommand SelectCommand { get; }

        public ICommand CancelCommand { get; }

        private void SelectCommandExecute(ChildDisplay selection)
        {
            // The overlay finishes before the callback runs; with a null callback, it just closes.
            OnFinished();
            mCallback?.Invoke(selection);
        }
    }
}
