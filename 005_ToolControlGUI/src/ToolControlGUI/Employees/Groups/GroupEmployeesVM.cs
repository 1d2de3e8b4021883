/*
 * Backs the employee-membership list of the group editor. Each selection, or a new group, sets the
 * selected id and clears IsChanged, then reloads rows from the database and rebuilds a filtered,
 * sorted view on the UI thread. Each row gets OnSelectionChangedCallback, so the first edit raises
 * Changed once per load. GetUpdateData turns the rows flagged as members into ids. An
 * EmployeeUpdateEvent reloads the list, unless edits are pending, in which case ConflictingUpdate
 * is raised and the list is left as it is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Common;
using Common.EventAggregator.Events;
using GuiShared.Events;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupEmployeesVM : AbstractFilteredDataGridColumns , IObjectEditorSubUI, IDisposable
    {
        /***************************      Member Variables      *************************************/
        private ICollectionView mProfilePickerView;
        /// <summary>
        /// Holds the rows behind ProfilePickerView. It is replaced on every reload, and
        /// GetUpdateData reads its Source.
        /// </summary>
        private CollectionViewSource mProfilePickerCollection;
        /// <summary>
        /// Group id of the current load, kept so that an employee update can reload the same group.
        /// It is -1 for a new group.
        /// </summary>
        private int mSelectedId;

        /***************************       Properties           *************************************/
        public event Action Changed;

        public event Action ConflictingUpdate;

        public string HeaderText => GUIStrings.Employee;

        public ICollectionView ProfilePickerView
        {
            get => mProfilePickerView;
            private set => mProfilePickerView = value;
        }

        public bool IsChanged { get; set; }


        /***************************       Constructor        *************************************/
        public GroupEmployeesVM(IDisplayManagerInfo info)
            : base(info)
        {
            // The handler is asked to run on the UI thread. Dispose removes it.
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Subscribe(OnEmployeeUpdated, ThreadOption.UIThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Unsubscribe(OnEmployeeUpdated);
            base.Dispose();
        }

        protected override void OnFilterRefresh()
        {
            // Re-runs ListViewFilter over the current rows. It does nothing before the first load
            // has built a view.
            mProfilePickerView?.RefreshOnUIThread();
        }

        /***************************        Functions         *************************************/
        public void ChangeSelection(int id, bool[] permissions)
        {
            // The permissions argument is not used here; UpdateCollectionView checks the modify
            // permission against the database instead.
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshDisplay(-1);
        }

        private void RefreshDisplay(int groupId)
        {
            mSelectedId = groupId;
            IsChanged = false;
            // The flag is cleared before the reload, so the new rows start unchanged.
            UpdateCollectionView(groupId);
            
        }

        public List<int> GetUpdateData()
        {
            if (!IsChanged)
            {
                // Null rather than a list, so an untouched membership can be told apart from one
                // where every member was unticked, which gives an empty list.
                return null;
            }
            // Only reading Source is marshalled to the UI thread; filtering runs on the caller.
            // Rows for ids 4 (member), 7 (not) and 9 (member) give [4, 9].
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mProfilePickerCollection.Source as List<ObjectIsMemberDisplay>).Where(obj=>obj.IsMember)
                .Select(obj => obj.ObjectId).ToList();
        }

        private void UpdateCollectionView(int groupId)
        {
            List<ObjectIsMemberDisplay> items;
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                var group = new WcfGroupGetter(con).GetByPrimaryKey(groupId);
                // Falls back to -1 when no group is returned, and that value goes into the
                // permission check.
                var homeLocation = group?.HomeLocationId ?? -1;
                var dbProfiles = new LocationTreeDb(con);
                var canUpdate = dbProfiles.PermissionCheck(mInfo.CurrentEmployee.Id, homeLocation, Permissions.AMemberModify);

                var groupsDb = new EmployeesGroupsDb(con);
                // canUpdate and the change callback are handed to the row builder, which passes
                // them on to the items it returns.
                items = groupsDb.GetEmployeeMembersWithDisplayForGroup(groupId,
                    mInfo.CurrentEmployee.Id, canUpdate, OnSelectionChangedCallback);

            }

            // The connection is already disposed here; only the view is built on the UI thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Read from the old view before it is replaced. The null-conditional makes this
                // null only when no view exists yet.
                var currentSort = ProfilePickerView?.SortDescriptions.FirstOrDefault();
                mProfilePickerCollection = new CollectionViewSource { Source = items };
                ProfilePickerView = mProfilePickerCollection.View;
                // The filter is attached before listeners are told about the new view.
                ProfilePickerView.Filter = ListViewFilter;
                OnPropertyChanged(nameof(ProfilePickerView));
                if (currentSort.HasValue)
                {
                    // Only the first sort of the old view is kept, so a column sort the user chose
                    // survives a reload.
                    ProfilePickerView.SortDescriptions.Add(currentSort.Value);
                }
                else
                {
                    // The first load has no previous view, so it sorts by name, ascending.
                    ProfilePickerView.SortDescriptions.Add(new SortDescription("ObjectName", ListSortDirection.Ascending));
                }
            });
        }

        private bool ListViewFilter(object item)
        {
            var displayItem = item as ObjectIsMemberDisplay;
            // Rows that are not display items or are marked invisible are dropped before the
            // shared column filter sees them.
            if (displayItem == null || !displayItem.IsVisible)
            {
                return false;
            }
            return FilterPredicate(item);
        }

        private void OnSelectionChangedCallback()
        {
            // The guard raises Changed only on the first edit after a load; RefreshDisplay clears
            // the flag again.
            if (!IsChanged)
            {
                IsChanged = true;
                Changed?.Invoke();
            }
        }

        private void OnEmployeeUpdated(int updatedId)
        {
            // The updated id is not checked, so any employee update triggers this, for any group.
            if (IsChanged)
            {
                ConflictingUpdate?.Invoke();
                return;
            }
            RefreshDisplay(mSelectedId);
        }
    }
}
