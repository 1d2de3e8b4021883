/*
 * Shows and edits the notification subscriptions tied to one selected id, which a subclass reads
 * as an employee or as a source location. The list is rebuilt from the database each time the
 * selection changes or a notification update event arrives, and the view is swapped on the UI
 * thread. Adding goes through ContinueAddNotification, which looks for a duplicate before opening
 * the editor. OnEditNotificationConfirm validates the update, then sends it to the service.
 * Deleting sends the original update with its Delete flag set.
 */
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using GuiShared.ViewModels;

namespace ToolControlGUI.Subscriptions.Notifications
{
   public abstract class AbstractNotificationsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
   {
      /// <summary>
      /// Rebuilt on every refresh; Notifications is this source's view.
      /// </summary>
      protected CollectionViewSource mNotificationsCollection;
      private NotificationDisplay mSelectedNotification;
      private SmtpParameters mEmailParameters;
      /// <summary>
      /// Subclasses supply these so that errors from the shared add, edit and delete paths are
      /// reported under their own condition locations.
      /// </summary>
      protected abstract ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; }
      protected abstract ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; }

      /// <summary>
      /// Set only by ChangeSelection. Subclasses pass it to their queries as the employee or source
      /// location id.
      /// </summary>
      public int SelectedId {
         get; private set;
      }

      public ICommand AddNotificationCommand { get; }
      public ICommand EditNotificationCommand { get; }
      public ICommand DeleteNotificationCommand { get; }
      public ICollectionView Notifications { get; private set; }

      /// <summary>
      /// Raises PropertyChanged on every set, even when the value is unchanged, unlike
      /// EmailParameters.
      /// </summary>
      public NotificationDisplay SelectedNotification {
         get {
            return mSelectedNotification;
         }
         set {
            mSelectedNotification = value;
            OnPropertyChanged("SelectedNotification");
         }
      }

      public SmtpParameters EmailParameters {
         get { return mEmailParameters; }
         set {
            if (value != mEmailParameters) {
               mEmailParameters = value;
               OnPropertyChanged("EmailParameters");
            }
         }
      }
      public WcfLocation NotificationLocation { get; set; }


      /// <summary>
      /// Both subscriptions run on a background thread, so each refresh does its database work off
      /// the UI thread and marshals only the view swap.
      /// </summary>
      public AbstractNotificationsVM(IDisplayManagerInfo info) : base(info) {
         info.EventManager.GetEvent<ServiceParametersUpdateEvent>()
             .Subscribe(OnServiceParametersUpdated, ThreadOption.BackgroundThread, true);

         info.EventManager.GetEvent<NotificationUpdateEvent>()
             .Subscribe(OnNotificationUpdated, ThreadOption.BackgroundThread, true);

         AddNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                      ConditionLocations.AbstractMasterUpdateVM_LockCommandExecute_1,
                                                      HandlerType.DisplayHandler) {
            CanExecuteDelegate = x => CanAddNotificationCommandExecute(),
            ExecuteDelegate = x => AddNotificationCommandExecute()
         };

         // The execute delegate casts the command parameter, so the binding must pass a
         // NotificationDisplay. CanExecute looks at SelectedNotification, not at that parameter.
         EditNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                      ConditionLocations.AbstractMasterUpdateVM_EditNotificationCommandExecute_1,
                                                      HandlerType.DisplayHandler) {
            CanExecuteDelegate = x => CanEditNotificationCommandExecute(),
            ExecuteDelegate = x => EditNotificationCommandExecute((NotificationDisplay)x)
         };


         DeleteNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                   ConditionLocation_DeleteNotificationCommandExecute,
                                                   HandlerType.DisplayHandler) {
            CanExecuteDelegate = x => CanDeleteNotificationCommandExecute(),
            ExecuteDelegate = x => DeleteNotificationCommandExecute()
         };

      }

      protected abstract void AddNotificationCommandExecute();
      protected abstract List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb);

      /// <summary>
      /// Unsubscribes both handlers so that later events no longer call RefreshNotificationDisplay
      /// or set EmailParameters on a disposed view model.
      /// </summary>
      public override void Dispose() {
         mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdated);
         mInfo.EventManager.GetEvent<NotificationUpdateEvent>().Unsubscribe(OnNotificationUpdated);
         base.Dispose();
      }


      #region Filter Related Functions
      protected override void OnFilterRefresh() {
         // Notifications stays null until the first refresh builds it, hence the null-conditional
         // call.
         ICollectionView view = Notifications;

         view?.RefreshOnUIThread();
      }
      #endregion

      #region CommandCanExecute

      /// <summary>
      /// Opens a new connection every time CanExecute is evaluated. This base version checks the
      /// permission without a location, while LocationsNotificationsVM checks it against the
      /// selected location.
      /// </summary>
      protected virtual bool CanAddNotificationCommandExecute() {
         bool rc;
         using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
            conn.Open();
            var locationTreeDb = new LocationTreeDb(conn);
            rc = locationTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, Permissions.SelectionTable);
         }
         return rc;
      }

      private bool CanEditNotificationCommandExecute() {
         if (SelectedNotification == null)
            return false;

         return SelectedNotification.CanEdit; ;
      }
      #endregion

      #region Edit/Add Notifications
      private void EditNotificationCommandExecute(NotificationDisplay notification) {
         new EditNotificationVM(mInfo, OnEditNotificationConfirm, notification.OriginalNotification)
             .Launch();
      }
      #endregion

      #region Delete Notification
      private bool CanDeleteNotificationCommandExecute() {

         if (SelectedNotification == null)
            return false;


         return SelectedNotification.CanEdit;
      }

      /// <summary>
      /// CanEdit is checked again inside the handler because this method is public and can be
      /// called without going through the command's CanExecute. The original update object is
      /// changed in place by setting Delete to true. The list is not rebuilt here; it is rebuilt
      /// when a NotificationUpdateEvent arrives.
      /// </summary>
      public void DeleteNotificationCommandExecute() {
         ExceptionHelper.ExceptionDisplayHandler(ConditionLocation_DeleteNotificationCommandExecute, mInfo,
             delegate {
                if (!SelectedNotification.CanEdit)
                   return;

                WcfNotificationUpdate update = SelectedNotification.OriginalNotification;
                update.Delete = true;
                var updater = new NotificationGuiUpdater(update);
                updater.SendUpdateToService(mInfo);
                new MessageOverlayVM(GUIStrings.SubscriptionDeleted, mInfo).Launch();
             }, null);
      }
      #endregion
      #region Add notification
      protected void OnAddNotificationConfirm(WcfNotificationUpdate update) {
         // A null update means the add dialog returned nothing, and it is ignored.
         if (update != null)
            ContinueAddNotification(update);
      }

      /// <summary>
      /// Looks for an existing notification with the same source and destination. If none exists,
      /// the new update opens in the editor. Otherwise the user is asked, and a yes opens the
      /// existing record, not the new one. For example, adding source location 5 for an employee
      /// who already has a source-5 notification edits that stored notification, so no second
      /// record is made.
      /// </summary>
      protected void ContinueAddNotification(WcfNotificationUpdate update) {
         WcfNotificationUpdate old;
         using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
            conn.Open();
            var notificationsDb = new NotificationsDb(conn, false);
            old = notificationsDb.GetForSourceAndDestination(update);
         }


         if (old == null) {
            new EditNotificationVM(mInfo, OnEditNotificationConfirm, update).Launch();
         }
         else {
            new DialogOverlayVM(GUIStrings.ExistingNotification, mInfo,
                                           x => UpdateOnTrue(x, old)).Launch();
         }
      }


      private void UpdateOnTrue(bool answer, WcfNotificationUpdate update) {
         if (answer) {
            new EditNotificationVM(mInfo, OnEditNotificationConfirm, update).Launch();
         }
      }

      #endregion

      /// <summary>
      /// Validation opens its own connection and closes it before anything is sent. Any validation
      /// error throws inside the handler, so no update reaches the service and no success message
      /// is shown.
      /// </summary>
      protected void OnEditNotificationConfirm(WcfNotificationUpdate update) {
         ExceptionHelper.ExceptionDisplayHandler(ConditionLocation_OnEditNotificationConfirm, mInfo,
                                                 () => {
                                                    List<ValidationError> errors;
                                                    using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                                                       conn.Open();
                                                       errors = WcfNotificationUpdateValidator.Validate(update, conn);
                                                    }
                                                    if (errors.Count > 0) {
                                                       throw new ToolControlValidationException(ConditionLocation_OnEditNotificationConfirm, errors);
                                                    }

                                                    var updater = new NotificationGuiUpdater(update);
                                                    updater.SendUpdateToService(mInfo);

                                                    new MessageOverlayVM(GUIStrings.NotificationAddedSuccessfully, mInfo).Launch();
                                                 }, null);
      }

      protected void OnNotificationUpdated(WcfNotificationUpdate update) {
         RefreshNotificationDisplay();
      }

      private void OnServiceParametersUpdated(WcfServiceParameters parameters) {
         EmailParameters = parameters.SmtpParams;
      }

      private void RefreshNotificationDisplay() {
         UpdateNotificationCollectionView();
      }


       /// <summary>
       /// Runs on the calling thread, which is a background thread when an event triggers it. Each
       /// row's CanEdit comes from a permission check against that row's own source location, made
       /// on the same open connection. EmailParameters is also reloaded from the database here.
       /// </summary>
       private void UpdateNotificationCollectionView() {
            List<NotificationDisplay> notificationObjects;

            using(DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                dbConnection.Open();
                notificationObjects = GetNotificationUpdates(new NotificationsDb(dbConnection, false))
                    .Select(x => new NotificationDisplay(x, dbConnection)).ToList();
                var locationTreeDb = new LocationTreeDb(dbConnection);

                foreach(NotificationDisplay notificationDisplay in notificationObjects) {
                    notificationDisplay.CanEdit = locationTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, notificationDisplay.OriginalNotification.SourceLocationId, Permissions.SelectionTable);
                }

                EmailParameters = new ServiceParametersDb(dbConnection).GetServiceParameters().SmtpParams;
            }

            // A new CollectionViewSource is made on the UI thread for each refresh. The filter is
            // set again and "Notifications" is raised so that bindings pick up the replaced view.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
             () => {
                 mNotificationsCollection = new CollectionViewSource {
                     Source = notificationObjects
                 };
                 Notifications = mNotificationsCollection.View;
                 Notifications.Filter = FilterPredicate;
                 OnPropertyChanged("Notifications");
             });
      }

      #region IObjectEditorSubUI

      public event Action Changed;
      public event Action ConflictingUpdate;

      /// <summary>
      /// A null permissions array leaves SelectedId and the list as they were.
      /// </summary>
      public virtual void ChangeSelection(int id, bool[] permissions) {
         if (permissions == null)
            return;

         SelectedId = id;
         RefreshNotificationDisplay();
      }

      /// <summary>
      /// Both parameters are ignored; this only reloads the list for the current SelectedId.
      /// </summary>
      public void CreateNew(int locationId, bool[] permissions) {
         RefreshNotificationDisplay();
      }
      #endregion
   }
}
