/*
 * Updates an existing pocket record and, when asked, queues a pending update for the pocket's
 * location; it never inserts or deletes. ManageUpdate loads the previous pocket by id, and if none
 * is found it only writes a log message. LogChanges returns nothing when the identity flag is set.
 * Otherwise it resolves the parent logging location and the tool held in the pocket, then hands
 * both, with the previous item, to the pocket change logger.
 */
using Common;
using System;
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers {
	public class PocketUpdater : IDbUpdateManager {
		private readonly bool mUseDbIdentity;
		private readonly WcfPocket mUpdate;
		private WcfPocket mPreviousItem;
		private readonly bool mWritePendingUpdates;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.PocketUpdater;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public PocketUpdater(WcfPocket update, bool useDbIdentity, bool writePendingUpdates) {
			mUseDbIdentity = useDbIdentity;
			mUpdate = update;
			mWritePendingUpdates = writePendingUpdates;
		}

        public string GetUpdateType() {
            return "PocketUpdater";
        }

        public string GetUpdateInfo() {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo() {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo) {
            if (mUseDbIdentity) {
                return new List<WcfEventLog>();
            }
            LocationTreeDb db = new LocationTreeDb(logInfo.DbConnection);
            int locationId = db.GetParentLocationLoggingForLocationId(mUpdate.LocationID);
            WcfToolGetter toolGetter = new WcfToolGetter(logInfo.DbConnection, null, null);
            // Null when no tool is linked to this pocket, so the logger then receives a null tool
            // id.
            int? toolId = toolGetter.GetByPocketId(mUpdate.ID)?.ID;
            return PocketChangeLogger.LogChanges(mUpdate, mPreviousItem, locationId, toolId, logInfo);
		}

		public List<ValidationError> Validate(LogInfo logInfo) {
			return WcfPocketValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo) {
			PocketsDb pocketsDb = new PocketsDb(logInfo.DbConnection, mUseDbIdentity);
			
			WcfPocketGetter pocketGetter = new WcfPocketGetter(logInfo.DbConnection, null, null);
			mPreviousItem = pocketGetter.GetByPrimaryKey(mUpdate.ID);
			if (mPreviousItem != null) {
				pocketsDb.Update(mUpdate);
				// The pending record is keyed by the pocket id and location and stamped with the
				// current UTC time. It is written only after the pocket row has been updated.
				if (mWritePendingUpdates) {
					WcfPendingUpdate parameters = new WcfPendingUpdate() {
						UpdateId = mUpdate.ID,
						TimeUpdated = DateTime.UtcNow,
						LocationId = mUpdate.LocationID,
						UpdateType = PendingUpdateTypes.Pocket
					};
					PendingUpdateDb pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
					pendingUpdateDb.UpdateForDevice(parameters);
				}
			} else {
				// A missing pocket is not an error: the update is skipped, mPreviousItem stays
				// null and no exception reaches the caller.
				Log.Write(Log.Type.MESSAGE, $"Pocket ID {mUpdate.ID} not found in db.  No update performed.");
			}
		}
	}
}
