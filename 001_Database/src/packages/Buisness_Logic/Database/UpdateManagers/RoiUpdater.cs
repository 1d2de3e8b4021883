/*
 * Updates an existing Roi record looked up by id; it does not insert, delete or log changes.
 * ManageUpdate stores the previous record, then either updates it or writes a log message when the
 * id is not found. Validate checks the record on its own, without a database connection.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers {
	public class RoiUpdater : IDbUpdateManager {
		private readonly bool mUseDbIdentity;
		private readonly WcfRoi mUpdate;
		private WcfRoi mPreviousItem;
		private readonly bool mWritePendingUpdates;
        private readonly int mDeviceLocationId;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.RoiUpdater;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public RoiUpdater(WcfRoi update, bool useDbIdentity, int deviceLocationId) {
			mUseDbIdentity = useDbIdentity;
			mUpdate = update;
			// Derived from the identity flag rather than passed in: identity mode true gives
			// false.
			mWritePendingUpdates = !mUseDbIdentity;
            mDeviceLocationId = deviceLocationId;
        }

        public string GetUpdateType() {
            return "RoiUpdater";
        }

        public string GetUpdateInfo() {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo() {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        /// <summary>
        /// An empty list is returned, so no change events are produced for Roi updates.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo) {
            return new List<WcfEventLog>();
		}

		public List<ValidationError> Validate(LogInfo logInfo) {
			return WcfRoiValidator.Validate(mUpdate);
		}

		public void ManageUpdate(LogInfo logInfo) {
			RoiDb roiDb = new RoiDb(logInfo.DbConnection, mUseDbIdentity);

			WcfRoiGetter roiGetter = new WcfRoiGetter(logInfo.DbConnection, null, null);
			mPreviousItem = roiGetter.GetByPrimaryKey(mUpdate.ID);
			if (mPreviousItem != null) {
				roiDb.Update(mUpdate);
			} else {
				// A missing id is logged and skipped rather than thrown, so callers see success.
				Common.Log.Write(Common.Log.Type.MESSAGE, $"Roi ID {mUpdate.ID} not found in db.  No update performed.");
			}
		}
	}
}
