/*
 * Builds the group-membership panel of the employee editor: for the selected employee it loads
 * every group with a member flag, shows them in a sorted, filtered view, and hands back the chosen
 * group ids when saving. Selecting or creating an employee reloads the list and clears the changed
 * state. The first edit of a member flag raises Changed once. A group update from elsewhere either
 * reloads the list or, if there are unsaved edits, raises ConflictingUpdate so those edits are not
 * overwritten. Database reads run on the calling thread and view changes on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using Common;
using Common.EventAggregator.Events;
using GuiShared.Events;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees
{
    public class EmployeeGroupsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
		/// <summary>
		/// Only used to time each rebuild of the grid for the log.
		/// </summary>
		private readonly Stopwatch mStopWatch = new Stopwatch();
        private CollectionViewSource mProfilePickerCollection;
		/// <summary>
		/// Remembered so that a group update can reload the same employee; -1 while a new employee
		/// is being created.
		/// </summary>
		private int mSelectedId;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public EmployeeGroupsVM(IDisplayManagerInfo info)
            : base(info)
        {
            // Handled on a background thread, so OnGroupUpdated reaches the UI only through the
            // UI-thread hop in UpdateCollectionView.
            mInfo.EventManager.GetEvent<GroupUpdateEvent>().Subscribe(OnGroupUpdated, ThreadOption.BackgroundThread);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<GroupUpdateEvent>().Unsubscribe(OnGroupUpdated);
            base.Dispose();
        }

		protected override void OnFilterRefresh()
		{
			ProfilePickerView?.RefreshOnUIThread(true);
		}

        public string HeaderText => GUIStrings.Group;

        public ICollectionView ProfilePickerView { get; private set; }
		
        public bool IsChanged { get; set; }

        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // -1 stands for an employee with no database id, so the query returns the groups with
            // no memberships set.
            RefreshDisplay(-1);
        }

        private void RefreshDisplay(int employeeId)
        {
            mSelectedId = employeeId;
            IsChanged = false;
            UpdateCollectionView(employeeId);
        }

        public List<int> GetUpdateData()
        {
            // Null means nothing to save, which tells the caller to leave memberships alone; an
            // empty list would instead mean the employee belongs to no groups.
            if (!IsChanged)
            {
                return null;
            }

            // The source list belongs to the UI thread, so it is read there and only the filtering
            // to member ids runs on the caller.
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mProfilePickerCollection.Source as List<ObjectIsMemberDisplay>)
                                              .Where(obj => obj.IsMember)
                                              .Select(obj => obj.ObjectId).ToList();
        }

        private void UpdateCollectionView(int employeeId)
        {
			mStopWatch.Restart();
            List<ObjectIsMemberDisplay> items;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // The callback is passed into each row, so toggling a membership reaches
                // OnSelectionChangedCallback.
                items = new EmployeesGroupsDb(dbConnection).GetGroupMembersWithDisplayForEmployee(employeeId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
            }

			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
                // Read before the view is replaced so the user's sort survives a reload; on the
                // first build the view is null and the default sort is used.
                var sort = ProfilePickerView?.SortDescriptions.FirstOrDefault();

                mProfilePickerCollection = new CollectionViewSource { Source = items };

				ProfilePickerView = mProfilePickerCollection.View;
                ProfilePickerView.Filter = ListViewFilter;
				OnPropertyChanged(nameof(ProfilePickerView));

                if (sort != null)
                {
                    ProfilePickerView.SortDescriptions.Add(sort.Value);
                }
                else
                {
                    ProfilePickerView.SortDescriptions.Add(new SortDescription("ObjectName", ListSortDirection.Ascending));
                }
            });

			Log.Write($"Build grid took {mStopWatch.ElapsedMilliseconds} msecs");
        }

        private bool ListViewFilter(object item)
		{
            // Rows marked not visible are hidden whatever the filter text, and only then is the
            // shared text filter asked.
            if (!(item is ObjectIsMemberDisplay wcfItem) || !wcfItem.IsVisible)
			{
				return false;
			}

			return FilterPredicate.Invoke(item);
		}

        private void OnSelectionChangedCallback()
        {
            // Guards so that Changed fires once per editing session and not on every toggle.
            if (!IsChanged)
            {
                IsChanged = true;
                Changed?.Invoke();
            }
        }

        private void OnGroupUpdated(int updatedId)
        {
            // Reloading now would throw away the user's unsaved memberships, so the conflict is
            // reported instead.
            if (IsChanged)
            {
                ConflictingUpdate?.Invoke();
            }
            else
            {
                RefreshDisplay(mSelectedId);
            }
        }
    }
}
