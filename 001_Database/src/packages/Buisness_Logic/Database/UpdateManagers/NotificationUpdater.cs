/*
 * Applies one notification update to the database as an IDbUpdateManager. ManageUpdate looks up
 * the existing row for the update's source and destination and keeps it as the previous item, then
 * adds, deletes or updates. LogChanges and GetPreviousInfo read that stored previous item, so they
 * give useful results only after ManageUpdate has run. Validation uses the notification validator
 * with the same connection and identity flag.
 */
using System;
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers {
	public class NotificationUpdater : IDbUpdateManager {
		private WcfNotificationUpdate mUpdate;
		private WcfNotificationUpdate mPreviousItem;
		private bool mUseDbIdentity;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.NotificationUpdater;

		private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

		public NotificationUpdater(WcfNotificationUpdate update, bool useDbIdentity = false) {
			mUpdate = update;
			mUseDbIdentity = useDbIdentity;
		}

		public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public string GetPreviousInfo() {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateInfo() {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateType() {
			return "NotificationUpdater";
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo) {
			return NotificationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		public void ManageUpdate(LogInfo logInfo) {
			NotificationsDb notificationsDb = new NotificationsDb(logInfo.DbConnection, mUseDbIdentity);

			mPreviousItem = notificationsDb.GetForSourceAndDestination(mUpdate);

			// With no existing row, a delete request is rejected by throwing, while any other
			// request is inserted and the method stops there.
			if (mPreviousItem == null) {
				if (mUpdate.Delete) {
					throw new ArgumentException($"Cannot delete non-existing notifications at source location id {mUpdate.SourceLocationId}");
				} else {
					notificationsDb.Add(mUpdate);
					return;
				}
			}

			if (mUpdate.Delete) {
				notificationsDb.DeleteForSourceAndDestination(mUpdate);
				return;
			}

			// Reached only when a row exists and Delete is false.
			notificationsDb.Update(mUpdate);
		}

		public List<ValidationError> Validate(LogInfo logInfo) {
			return WcfNotificationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
		}
	}
}
