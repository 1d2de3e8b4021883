/*
 * Shows the viewable locations under the employee's location as a tree and keeps the tree's
 * selection in step with the manager's selected object, in both directions. Each rebuild of the
 * collection unhooks the old nodes, builds a new tree with the current selection marked, and hooks
 * the new nodes. Clicking a node sets SelectedScreenObject. Changing SelectedScreenObject marks
 * the matching node, and the tree is rebuilt when no node is marked for it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using GuiShared;
using GuiShared.Events;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations
{
    //  The locations screen: the tree of the locations the employee may see under its location, and the editor of the selected one
    public class LocationsManager : BaseDisplayManager
    {
        private ObservableCollectionRange<LocationTreeNode> mTreeView;

        public LocationsManager(IDisplayManagerInfo info)
            : base(info,
                  new AdminDisplayManagerConfig
                  {
                      DetailsControl = new LocationMainEditorVM(info),
                      FilterChoices = new List<string> { GUIStrings.Name },
                      ObjectUpdateEvent = info.EventManager.GetEvent<LocationUpdateEvent>(),
                      AddPermission = Permissions.EditLocations,
                  },
                  ConditionLocations.LocationsManagerAdd,
                  ConditionLocations.LocationsManagerSave,
                  ConditionLocations.LocationsManagerDelete,
                  ConditionLocations.LocationsManagerSelection,
                  ConditionLocations.LocationsManagerCancel,
                  ConditionLocations.LocationsManagerRefresh)
        {
            // The manager listens to its own property changes so that a selection made elsewhere
            // shows up in the tree; Dispose removes this handler.
            PropertyChanged += OnSelectedScreenObjectChanged;
        }

        public ObservableCollectionRange<LocationTreeNode> TreeView
        {
            get => mTreeView;
            private set
            {
                mTreeView = value;
                OnPropertyChanged(nameof(TreeView));
            }
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            var treeDb = new LocationTreeDb(dbConnection);
            // Starts from the tree under the employee's current location and keeps only plain
            // Location entries the employee may view. This runs one permission check per location.
            return treeDb.GetLocationTreeDisplay(mInfo.CurrentLocation.Id)
                .Where(l => l.LocationType == LocationTypes.Location && treeDb.PermissionCheck(mInfo.CurrentEmployee.Id, l.Id, Permissions.View))
                .Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            var treeDb = new LocationTreeDb(dbConnection);
            // An item is returned only when it lies under the current location and the employee
            // may view it. Anything that fails, including a location of another type, yields null.
            if (!treeDb.IsDescendant(new ToolControlSystem.Wcf.WcfIdRelation { Id1 = mInfo.CurrentLocation.Id, Id2 = itemId }) ||
                !treeDb.PermissionCheck(mInfo.CurrentEmployee.Id, itemId, Permissions.View))
            {
                return null;
            }
            var location = treeDb.GetSingleLocationTreeDisplay(itemId);
            return location?.LocationType == LocationTypes.Location ? location : null;
        }

        protected override void OnCollectionItemsChanged()
        {
            // The old nodes are unhooked first, so discarded nodes stop calling back. The new tree
            // marks the current selection and expands every node above it.
            ForEachNode(mTreeView, node => node.PropertyChanged -= OnNodePropertyChanged);
            var tree = TreeBuilder.BuildEnabledNodeTree(CollectionItems.OfType<LocationTreeDisplay>().ToList(), SelectedScreenObject?.Id);
            ForEachNode(tree, node => node.PropertyChanged += OnNodePropertyChanged);
            TreeView = tree;
        }

        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var node = (LocationTreeNode)sender;
            // A node becoming selected sets the selection only when it is not already that object.
            // Setting it raises OnSelectedScreenObjectChanged, which then finds this node marked
            // and does nothing, so the two handlers do not loop.
            if (e.PropertyName == nameof(LocationTreeNode.IsSelected) && node.IsSelected && !ReferenceEquals(SelectedScreenObject, node.Location))
            {
                // The selection is set through the error handler factory, so a failure while
                // loading the new selection is handled under the selection condition.
                mInfo.ErrorHandlerFactory(() => SelectedScreenObject = node.Location, SelectionLocation, HandlerType.Standard);
            }
        }

        private void OnSelectedScreenObjectChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(SelectedScreenObject))
            {
                return;
            }
            if (SelectedScreenObject == null)
            {
                // With nothing selected, every node is unmarked and the tree's shape is kept.
                ForEachNode(mTreeView, node => node.IsSelected = false);
            }
            else if (FindNode(mTreeView, SelectedScreenObject.Id)?.IsSelected != true)
            {
                // The selected object has no marked node, either because it is absent from the
                // tree or because its node is unmarked. Rebuilding marks it when it is among
                // CollectionItems.
                OnCollectionItemsChanged();
            }
        }

        private static LocationTreeNode FindNode(IEnumerable<LocationTreeNode> nodes, int id)
        {
            LocationTreeNode found = null;
            // Every node is visited, so the last node with the id wins; null when no node matches.
            ForEachNode(nodes, node => found = node.Location.Id == id ? node : found);
            return found;
        }

        private static void ForEachNode(IEnumerable<LocationTreeNode> nodes, System.Action<LocationTreeNode> action)
        {
            // A null tree is treated as empty, so this is safe to call before the first build.
            // Nodes are visited parent first, then down each branch.
            foreach (var node in nodes ?? Enumerable.Empty<LocationTreeNode>())
            {
                action(node);
                ForEachNode(node.Children, action);
            }
        }

        public override void Dispose()
        {
            PropertyChanged -= OnSelectedScreenObjectChanged;
            // The nodes are unhooked so that the tree's handlers do not keep this manager
            // referenced after disposal.
            ForEachNode(mTreeView, node => node.PropertyChanged -= OnNodePropertyChanged);
            base.Dispose();
        }
    }
}
