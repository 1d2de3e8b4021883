/*
 * Lists notifications whose source is the selected location and keeps that location's WcfLocation
 * in NotificationLocation for the add dialog. The location is loaded again whenever the selection
 * changes. Add permission is checked against the selected location rather than globally.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Common.EventAggregator.Events;
using System.Collections.Generic;
using System.Data.Common;

namespace ToolControlGUI.Subscriptions.Notifications
{
   public class LocationsNotificationsVM : AbstractNotificationsVM
   {
      protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; } =
         ConditionLocations.LocationsNotificationsVM_OnEditNotificationConfirm_1;

      protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; } =
         ConditionLocations.LocationsNotificationsVM_DeleteNotificationCommandExecute_1;

      public LocationsNotificationsVM(IDisplayManagerInfo info) : base(info) {
         mInfo = info;

         using(DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString)) {
            conn.Open();
            AbstractGetter<WcfLocation, int> locationGetter = new WcfLocationGetter(conn);
            // SelectedId is looked up before any ChangeSelection call has set it.
            NotificationLocation = locationGetter.GetByPrimaryKey(SelectedId);
         }
      }

      protected override List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb) {
         return notificationsDb.GetForSourceLocation(SelectedId);
      }

      /// <summary>
      /// AddNotificationVM reports back through OnAddNotificationConfirm, which drops a null result
      /// and sends anything else through the shared duplicate check.
      /// </summary>
      protected override void AddNotificationCommandExecute() {
         new AddNotificationVM(mInfo, OnAddNotificationConfirm, NotificationLocation)
            .Launch();
      }

      /// <summary>
      /// Unlike the base check, this one asks whether the current employee has SelectionTable
      /// permission on the selected location itself.
      /// </summary>
      protected override bool CanAddNotificationCommandExecute() {
         bool rc;
         using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
            conn.Open();
            var locationTreeDb = new LocationTreeDb(conn);
            rc = locationTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, SelectedId, Permissions.SelectionTable);
         }
         return rc;
      }

      /// <summary>
      /// NotificationLocation is reloaded before the base call, even when permissions is null and
      /// the base call then leaves SelectedId and the list as they were.
      /// </summary>
      public override void ChangeSelection(int id, bool[] permissions) {
         using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
            conn.Open();
            AbstractGetter<WcfLocation, int> locationGetter = new WcfLocationGetter(conn);
            NotificationLocation = locationGetter.GetByPrimaryKey(id);
         }

         base.ChangeSelection(id, permissions);
      }
   }
}
