/*
 * Shows an overlay where the user picks one location from a tree. Every constructor chains down to
 * the core constructor, which opens a database connection, loads the node list with a
 * caller-supplied query and sets each node's Enabled flag with a caller-supplied check. It then
 * creates the Select and Cancel commands and builds the displayed tree from those nodes. The view
 * sets SelectedNode, which recomputes SelectedNodeIsValid and so decides whether Select can run.
 * Select and Cancel both call OnFinished and then pass the chosen location, or null on cancel, to
 * the callback.
 */
using Common;
using GuiShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;

namespace ToolControlGUI.Locations
{
    public class LocationTreePickerOverlayVM : AbstractOverlayVM
    {
        /// <summary>
        /// Receives the chosen location on Select and null on Cancel; it may itself be null, so
        /// both calls go through ?.Invoke.
        /// </summary>
        private readonly Action<LocationTreeDisplay> mCallback;

        private LocationTreeNode mSelectedNode;
        private bool mSelectedNodeIsValid;

        /// <summary>
        /// The tree query and the enable check both run against one connection that is disposed at
        /// the end of the using block, so they are used only during construction.
        /// </summary>
        protected LocationTreePickerOverlayVM(IDisplayManagerInfo info, Func<LocationTreeDb, List<LocationTreeDisplay>> getTree, Func<LocationTreeDb, int, bool> getNodeEnable, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback) : base(info)
        {
            // Build location tree
            List<LocationTreeDisplay> locationTree;

            using (var cn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                cn.Open();
                var locationTreeDb = new LocationTreeDb(cn);
                locationTree = getTree(locationTreeDb);
                foreach (var treeNode in locationTree)
                {
                    // IsNodeValid later reads this Enabled flag, so a node marked false here can
                    // be shown but never confirmed with Select.
                    treeNode.Enabled = getNodeEnable(locationTreeDb, treeNode.Id);
                }
            }

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SelectLocationPickerSelect, HandlerType.WarningNotification)
            {
                CanExecuteDelegate = x => SelectedNodeIsValid,
                ExecuteDelegate = x => SelectExecute()
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SelectLocationPickerCancel, HandlerType.WarningNotification, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelExecute()
            };

            UserPrompt = userPrompt;

            TreeView = TreeBuilder.BuildEnabledNodeTree(locationTree, initialSelectedId);

            mCallback = callback;
        }

        protected LocationTreePickerOverlayVM(IDisplayManagerInfo info, Func<LocationTreeDb, List<LocationTreeDisplay>> getTree, Permissions task, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback) : this(info, getTree, new List<Permissions> { task }, userPrompt, initialSelectedId, callback)
        {
            
        }

        /// <summary>
        /// A node is enabled only if the employee passes every listed permission for it. For
        /// example, with tasks {A, B}, passing A but failing B disables the node. An empty list
        /// makes All return true, so every node is enabled.
        /// </summary>
        protected LocationTreePickerOverlayVM(IDisplayManagerInfo info, Func<LocationTreeDb, List<LocationTreeDisplay>> getTree, List<Permissions> tasks, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback) : this(info, getTree, (db,nodeId) => tasks.All(task => db.PermissionCheck(info.CurrentEmployee.Id, nodeId, task)), userPrompt, initialSelectedId, callback)
        {

        }

        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback) : this(info, db => db.GetOrgLocationTreeForGeneralHomeLocation(), task, userPrompt, initialSelectedId, callback)
        {
            
        }

        /// <summary>
        /// The supplied tree is returned unchanged, but the permission check still queries the
        /// database for each node.
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt, List<LocationTreeDisplay> customTree, int? initialSelectedId, Action<LocationTreeDisplay> callback) : this(info, db => customTree, task, userPrompt, initialSelectedId, callback)
        {
            
        }

        protected LocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback, Func<LocationTypes, bool> locationTypeCondition) : this(info, db => db.GetOrgLocationTreeForLocationTypeCondition(locationTypeCondition), task, userPrompt, initialSelectedId, callback)
        {
            
        }

        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt, int? initialSelectedId, int locationId, Action<LocationTreeDisplay> callback, bool includeToolCribAndSubLocs = false) : this(info, db => db.GetOrgLocationTreeExcludeTargetBranch(locationId, includeToolCribAndSubLocs), task, userPrompt, initialSelectedId, callback)
        {

        }

        /// <summary>
        /// Enablement here comes from ProfileCheck instead of permissions. When
        /// currentEmpIdOverride is given, it replaces the current employee's id.
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback, int? currentEmpIdOverride = null) : this(info, db => db.GetLocationTreeDisplay(EventLog.ROOT_LOCATION_ID), (db, nodeId) => db.ProfileCheck(currentEmpIdOverride ?? info.CurrentEmployee.Id, nodeId), userPrompt, initialSelectedId, callback)
        {
            
        }

        public string UserPrompt { get; }

        public ObservableCollectionRange<LocationTreeNode> TreeView { get; private set; }

        public LocationTreeNode SelectedNode
        {
            get => mSelectedNode;
            set
            {
                // Assigning the same node again raises no change and does not recompute validity.
                if (!ReferenceEquals(mSelectedNode, value))
                {
                    mSelectedNode = value;
                    OnPropertyChanged(nameof(SelectedNode));

                    SelectedNodeIsValid = IsNodeValid(mSelectedNode);
                }
            }
        }

        /// <summary>
        /// Derived pickers can override this to tighten the rule. A null node gives false.
        /// </summary>
        protected virtual bool IsNodeValid(LocationTreeNode node)
        {
            return node?.Location.Enabled ?? false;
        }

        public bool SelectedNodeIsValid
        {
            get => mSelectedNodeIsValid;
            set
            {
                if (mSelectedNodeIsValid != value)
                {
                    mSelectedNodeIsValid = value;
                    OnPropertyChanged(nameof(SelectedNodeIsValid));
                }
            }
        }

        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }

        private void CancelExecute()
        {
            OnFinished();
            mCallback?.Invoke(null);
        }

        private void SelectExecute()
        {            
            // With no selection, this logs "null" and an empty Id.
            Log.Write($"User selected {mSelectedNode?.Location.Name ?? "null"} (Id: {mSelectedNode?.Location.Id})");

            OnFinished();
            mCallback?.Invoke(mSelectedNode?.Location);
        }        
    }
}
