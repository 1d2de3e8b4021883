/*
 * Edits which profile an employee holds at each location, shown as a tree of profile pickers.
 * Selecting or creating an employee reloads the tree from the database for the signed-in employee.
 * The first picker change after a load marks the editor changed and raises Changed. GetUpdateData
 * walks the tree and returns one relation for each location with a chosen profile. Location,
 * group, profile and profile-granting update events rebuild the tree, first warning when unsaved
 * edits will be lost; Dispose removes those four subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using ToolControl.Database;
using ToolControl.Database.Update;

using GuiShared;
using GuiShared.ViewModels;

using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlGUI.Subscriptions;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlGUI.Employees.Certifications;

using ToolControlOperations;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

using Events = GuiShared.Events;
using LocText = ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlGUI.Employees
{
	public class EmployeeLocationsVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
	{
		public event Action Changed;
		public event Action ConflictingUpdate;


		public ObservableCollectionRange<LocationTreeNode> TreeView { get; private set; }
		
		public bool IsChanged { get; set; }

		public void ChangeSelection(int id, bool[] permissions)
		{
			RefreshDisplay(id);
		}


		public void CreateNew(int locationId, bool[] permissions)
		{
			RefreshDisplay(-1); // all the locations associated with an employee will be off by default
		}

		readonly IDisplayManagerInfo mInfo;
		/// <summary>
		/// Employee whose tree is shown, kept so that update events rebuild for the same employee;
		/// -1 for a new employee.
		/// </summary>
		int mSelectedId;
		/// <summary>
		/// Times each BuildTree call for the log line.
		/// </summary>
		readonly System.Diagnostics.Stopwatch mStopWatch = new System.Diagnostics.Stopwatch();
		
		public EmployeeLocationsVM(IDisplayManagerInfo info)
		{
			mInfo = info;
			mInfo.EventManager.GetEvent<Events.LocationUpdateEvent>().Subscribe(OnLocationUpdated);
			mInfo.EventManager.GetEvent<Events.GroupUpdateEvent>().Subscribe(OnGroupUpdated);
			mInfo.EventManager.GetEvent<Events.ProfileUpdateEvent>().Subscribe(OnProfileUpdated);
			mInfo.EventManager.GetEvent<Events.ProfilesGrantingUpdateEvent>().Subscribe(OnProfilesGrantingUpdated);
		}

		public void Dispose()
		{
			mInfo.EventManager.GetEvent<Events.LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
			mInfo.EventManager.GetEvent<Events.GroupUpdateEvent>().Unsubscribe(OnGroupUpdated);
			mInfo.EventManager.GetEvent<Events.ProfileUpdateEvent>().Unsubscribe(OnProfileUpdated);
			mInfo.EventManager.GetEvent<Events.ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfilesGrantingUpdated);
		}

		public List<WcfProfileRelation> GetUpdateData()
		{
			// With no edits, null is returned rather than an empty list.
			if (!IsChanged)
			{
				return null;
			}

			// Traverse walks each root picker and its descendants through the Children set in
			// BuildTree. Locations whose selected profile id is -1 are left out, so locations A
			// with profile 5 and B with none yield one relation: target A, profile 5.
			var updates = TreeView.SelectMany(v => (v.Location as ToolControl.Database.DisplayClasses.LocationTreeProfilePicker).Traverse()
				.Where(loc => loc.SelectedProfile.Id != -1 )
				.Select(loc => new WcfProfileRelation
				{
					TargetID = loc.Id,
					ProfileID = loc.SelectedProfile.Id,
				}));
			return updates.ToList();
		}

		void RefreshDisplay(int employeeId)
		{
			mSelectedId = employeeId;
			// IsChanged is reset before the rebuild, so the next picker edit raises Changed again.
			IsChanged = false;
			BuildTree(employeeId);
		}

		void OnSelectionChangedCallback()
		{
			// Changed fires only on the first edit after a load; later edits just keep IsChanged
			// true.
			if (!IsChanged)
			{
				IsChanged = true;
				Changed?.Invoke();
			}
		}

		void BuildTree(int selectedEmployeeId)
		{
			mStopWatch.Restart();
			List<ToolControl.Database.DisplayClasses.LocationTreeProfilePicker> nodeList;
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				var database = new EmployeeLocationProfilesDb(dbConnection);
				// OnSelectionChangedCallback is passed to the loader together with both employee
				// ids; it is how picker edits reach this class.
				nodeList = database.GetLocationsTreeProfilePickerForEmployee(selectedEmployeeId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
			}
			
			// TreeView is replaced, not cleared, so the property change is raised explicitly
			// below.
			TreeView = TreeBuilder.BuildEnabledNodeTree(nodeList);
			foreach (var node in TreeView)
			{
				// this assigns the children of the nodes shown in the tree to the Location children, which isn't being done in the BuildTree function
				AssignTreeNodeChildrenToPickerChildren(node);
			}

			OnPropertyChanged("TreeView");
			mStopWatch.Stop();
			Log.Write($"Build tree took {mStopWatch.ElapsedMilliseconds} msecs");
		}

		/// <summary>
		/// Recursively copies each node's child pickers onto its own picker, depth first, so that
		/// Traverse in GetUpdateData reaches every level.
		/// </summary>
		void AssignTreeNodeChildrenToPickerChildren(LocationTreeNode node)
		{
			((ToolControl.Database.DisplayClasses.LocationTreeProfilePicker)node.Location).Children = node.Children.Select(c => c.Location as ToolControl.Database.DisplayClasses.LocationTreeProfilePicker).ToList();
			foreach (var child in node.Children)
			{
				AssignTreeNodeChildrenToPickerChildren(child);
			}
		}

		void OnLocationUpdated(int updatedId)
		{
			UpdatedLoseChanges();
		}

		void OnGroupUpdated(int updatedId)
		{
			UpdatedLoseChanges();
		}

		void OnProfileUpdated(int id)
		{
			UpdatedLoseChanges();
		}


		void OnProfilesGrantingUpdated(int id)
		{
			UpdatedLoseChanges();
		}

		void UpdatedLoseChanges()
		{
			// The warning appears only when there are unsaved edits; the rebuild happens either
			// way and discards them.
			if (IsChanged)
			{
				new MessageOverlayVM(LocText.UpdateWhileEditingLoseChanges, mInfo).Launch();
			}

			RefreshDisplay(mSelectedId);
		}
	}
}
