/*
 * Lists notifications whose destination is the selected employee. New subscriptions start from a
 * chosen source location, with the selected employee as the destination and no group.
 */
using GuiShared;
using ToolControl.Database.Update;
using ToolControlGUI.Locations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.Collections.Generic;

namespace ToolControlGUI.Subscriptions.Notifications
{
   public class EmployeeNotificationsVM : AbstractNotificationsVM
   {
      protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; } =
         ConditionLocations.EmployeeNotificationsVM_OnEditNotificationConfirm_1;

      protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; } =
         ConditionLocations.EmployeeNotificationsVM_DeleteNotificationCommandExecute_1;

      public EmployeeNotificationsVM(IDisplayManagerInfo info) : base(info) { }
 
      /// <summary>
      /// SelectedId holds the employee id here.
      /// </summary>
      protected override List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb) {
         return notificationsDb.GetForEmployee(SelectedId);
      }
 
      /// <summary>
      /// The picker starts at the current location and offers locations allowed by the
      /// SelectionTable permission.
      /// </summary>
      protected override void AddNotificationCommandExecute() {
         new LocationTreePickerOverlayVM(mInfo, Permissions.SelectionTable, GUIStrings.LocationSource, mInfo.CurrentLocation.Id, SourceLocationSelected)
            .Launch();
      }
 
      private void SourceLocationSelected(LocationTreeDisplay treeDisplay) {
         // A null selection means the picker was cancelled. Otherwise the update starts with empty
         // email and text event lists, for the editor to fill in.
         if (treeDisplay != null) {
            var update = new WcfNotificationUpdate {
               SourceLocationId = treeDisplay.Id,
               DestEmployeeId = SelectedId,
               DestGroupId = null,
               EmailEvents = new ToolStatuses[] { },
               TextEvents = new ToolStatuses[] { }
            };
            ContinueAddNotification(update);
         }
      }
   }
}
