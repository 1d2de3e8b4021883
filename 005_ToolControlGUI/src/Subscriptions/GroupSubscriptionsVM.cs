/*
 * Joins the scheduled-reports and notifications editors for one group behind the sub-editor
 * interface. Selection and new-item calls go to both editors, and a Changed from either is raised
 * again as this object's Changed. The reports editor is given a filter that selects reports by
 * destination group id. Show reflects whether the GUI type supports editing subscriptions.
 */
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControl.Database.Getters;
using ToolControlSystem.Interfaces;
using Common;
using ToolControl.Database.Update;
using System.Data.Common;
using System;

namespace ToolControlGUI.Employees.Groups
{
	public class GroupSubscriptionsVM : IObjectEditorSubUI
	{

		public ScheduledReportsVM ScheduledReportsEditor { get; }
		public AbstractNotificationsVM NotificationsEditor { get; }

		public bool Show { get; }


		public GroupSubscriptionsVM(IDisplayManagerInfo info)
		{
			Show = info.GuiType.SupportsSubscriptionEdit();
			ScheduledReportsEditor = new ScheduledReportsVM(info,
				(getter, dbConnection, sId) => getter.FilterByDestinationGroupId(sId),
				ConditionLocations.GroupOnReportEditConfirm);
			ScheduledReportsEditor.Changed += OnChildEditorChanged;

			NotificationsEditor = new GroupNotificationsVM(info);
			NotificationsEditor.Changed += OnChildEditorChanged;
		}

		/// <summary>
		/// The handlers are removed before both child editors are disposed.
		/// </summary>
		public void Dispose()
		{
			ScheduledReportsEditor.Changed -= OnChildEditorChanged;
			NotificationsEditor.Changed -= OnChildEditorChanged;
			ScheduledReportsEditor.Dispose();
			NotificationsEditor.Dispose();
		}

		public event Action Changed;
		public event Action ConflictingUpdate;

		void OnChildEditorChanged()
		{
			Changed?.Invoke();
		}

		public void ChangeSelection(int id, bool[] permissions)
		{
			// Both editors receive the same group id and permissions array.
			NotificationsEditor.ChangeSelection(id, permissions);
			ScheduledReportsEditor.ChangeSelection(id, permissions);
		}

		public void CreateNew(int locationId, bool[] permissions)
		{
			NotificationsEditor.CreateNew(locationId, permissions);
			ScheduledReportsEditor.CreateNew(locationId, permissions);
		}

	}
}
