/*
 * Shows, for one group, the location tree with a profile picker at each location. It also collects
 * the chosen location and profile pairs for saving. BuildTree loads the pickers from the database
 * and wraps them in tree nodes. It then copies the node hierarchy into the pickers' Children,
 * which GetUpdateData's traversal walks. Location, profile and profile-granting update events all
 * reload the tree. When edits are pending, a message says they are being discarded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupLocationsVM : NotifyPropertyChangedBase , IObjectEditorSubUI, IDisposable
    {
        /***************************      Member Variables      *************************************/
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Reused on every build to time and log how long it takes.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();
        /// <summary>
        /// Group id of the current tree, so update events can rebuild it. It is -1 for a new group.
        /// </summary>
        private int mSelectedId;

        /***************************       Properties           *************************************/

        public ObservableCollectionRange<LocationTreeNode> TreeView { get; private set; }

        public event Action Changed;

        public event Action ConflictingUpdate;

        public bool IsChanged { get; set; }

        /***************************       Constructor        *************************************/
        public GroupLocationsVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            // All three events share one response, UpdatedLoseChanges, and Dispose unsubscribes
            // each one.
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(OnProfileUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Subscribe(OnProfilesGrantingUpdated, ThreadOption.UIThread, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfileUpdated);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfilesGrantingUpdated);
        }

        /***************************        Functions         *************************************/
        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshDisplay(-1);
        }

        public List<WcfProfileRelation> GetUpdateData()
        {

            if (!IsChanged)
            {
                // Null rather than an empty list, so an untouched tree can be told apart from one
                // where every profile was cleared.
                return null;
            }
            // Traverse on each root picker relies on the Children that BuildTree assigned. Pickers
            // yielded for locations 10, 11 and 12 with profiles 3, -1 and 5 give two relations:
            // (10,3) and (12,5).
            return (from treeNode in TreeView
                   from locationPicker in (treeNode.Location as LocationTreeProfilePicker).Traverse()
                where locationPicker.SelectedProfile.Id != -1
                select new WcfProfileRelation
                {
                    TargetID = locationPicker.Id, ProfileID = locationPicker.SelectedProfile.Id
                }).ToList();
        }

        private void RefreshDisplay(int groupId)
        {
            mSelectedId = groupId;
            IsChanged = false;
            BuildTree(groupId);
            
        }

        private void OnSelectionChangedCallback()
        {
            if (!IsChanged)
            {
                IsChanged = true;
                Changed?.Invoke();
            }
        }

        private void BuildTree(int selectedGroupId)
        {
            mStopWatch.Restart();
            List<LocationTreeProfilePicker> modelTree;
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                var profilesDb = new GroupsLocationsProfilesDb(con);
                // Each picker is given OnSelectionChangedCallback, so a change made inside the
                // tree sets IsChanged and raises Changed once.
                modelTree = profilesDb.GetLocationsTreeProfilePickerForGroup(selectedGroupId,
                    mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);

            }
            // TreeView is replaced rather than refilled, so change notification is raised for it
            // below.
            TreeView = TreeBuilder.BuildEnabledNodeTree(modelTree);
            foreach (LocationTreeNode node in TreeView)
            {
                // The pickers come back flat from the database. Copying the node hierarchy lets
                // picker traversal follow the displayed tree.
                AssignTreeNodeChildrenToPickerChildren(node);
            }
            OnPropertyChanged(nameof(TreeView));
            mStopWatch.Stop();
            Log.Write($"Build G-L tree took {mStopWatch.ElapsedMilliseconds} msecs");
        }

       

        private void AssignTreeNodeChildrenToPickerChildren(LocationTreeNode node)
        {
            ((LocationTreeProfilePicker)node.Location).Children =
                node.Children.Select(c => c.Location as LocationTreeProfilePicker).ToList();
            foreach (LocationTreeNode child in node.Children)
            {
                AssignTreeNodeChildrenToPickerChildren(child);
            }
        }

        private void OnLocationUpdated(int updatedId)
        {
            // The id is ignored: any location update reloads the tree.
            UpdatedLoseChanges();
        }

        private void OnProfileUpdated(int id)
        {
            UpdatedLoseChanges();
        }

        private void OnProfilesGrantingUpdated(int id)
        {
            UpdatedLoseChanges();
        }

        private void UpdatedLoseChanges()
        {
            // Unlike the employees editor, no ConflictingUpdate is raised. The user is told that
            // edits are lost, and the tree reloads anyway.
            if (IsChanged)
            {
                MessageOverlayVM vm =
                    new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, mInfo);
                vm.Launch();
            }
            // Rebuilding through RefreshDisplay also clears IsChanged.
            RefreshDisplay(mSelectedId);
        }
    }
}
