/*
 * Specializes the shared notifications editor for groups. It supplies the group-specific condition
 * locations and loads the notifications addressed to the selected group. A new notification starts
 * at the current location, targets that group and no employee, and has empty email and text event
 * lists. It is then handed to the shared add flow.
 */
using GuiShared;
using ToolControl.Database.Update;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System.Collections.Generic;


namespace ToolControlGUI.Employees.Groups
{
	public class GroupNotificationsVM : AbstractNotificationsVM
	{
		protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm => ConditionLocations.GroupOnNotificationEditConfirm;
		protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute => ConditionLocations.GroupManagerDeleteNotification;

		public GroupNotificationsVM(IDisplayManagerInfo info)
			: base(info)
		{
		}

		protected override List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb)
		{
			return notificationsDb.GetForGroup(SelectedId);
		}

		protected override void AddNotificationCommandExecute()
		{
			var notification = new WcfNotificationUpdate
			{
				SourceLocationId = mInfo.CurrentLocation.Id,
				DestEmployeeId = null,
				DestGroupId = SelectedId,
				EmailEvents = new ToolStatuses[0],
				TextEvents = new ToolStatuses[0]
			};

			ContinueAddNotification(notification);
		}
	}
}
