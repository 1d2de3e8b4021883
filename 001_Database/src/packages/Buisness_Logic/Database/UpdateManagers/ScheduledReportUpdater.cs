/*
 * Adds, updates or deletes one scheduled report by id. ManageUpdate loads the existing report,
 * keeps it as the previous item, then inserts, deletes or updates depending on whether it exists
 * and on the Delete flag. LogChanges resolves the parent logging location of the report's location
 * and passes it, with the update and the previous item, to the change logger. It should therefore
 * run after ManageUpdate.
 */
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
	public class ScheduledReportUpdater : IDbUpdateManager {
		private WcfScheduledReport mUpdate;
		private WcfScheduledReport mPreviousItem;
		private bool mUseDbIdentity;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.ScheduledReportUpdater;

		private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

		public ScheduledReportUpdater(WcfScheduledReport update, bool useDbIdentity = false) {
			mUpdate = update;
			mUseDbIdentity = useDbIdentity;
		}

        public string GetUpdateType() {
            return "ScheduledReportUpdater";
        }

        public string GetUpdateInfo() {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo() {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo) {
            LocationTreeDb db = new LocationTreeDb(logInfo.DbConnection);
            // The event is attributed to the logging location found for the report's location id,
            // which need not be that id itself.
            int locationId = db.GetParentLocationLoggingForLocationId(mUpdate.LocationId);
            return ScheduledReportChangeLogger.LogChanges(mUpdate, mPreviousItem, locationId, logInfo);
		}

		public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo) {
			return WcfScheduledReportValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
		}

		public void ManageUpdate(LogInfo logInfo) {
			ScheduledReportDb scheduledReportDb = new ScheduledReportDb(logInfo.DbConnection, mUseDbIdentity);
			WcfScheduledReportGetter getter = new WcfScheduledReportGetter(logInfo.DbConnection, null, null);
			mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);

			// Unlike ReportUpdater, deleting a missing scheduled report throws instead of being
			// ignored.
			if (mPreviousItem == null) {
				if (mUpdate.Delete) {
					throw new ArgumentException($"Cannot delete non-existing scheduled report id {mUpdate.Id}");
				} else {
					scheduledReportDb.Add(mUpdate);
					return;
				}
			}

			// An existing row with Delete set is removed by id and the method stops.
			if (mUpdate.Delete) {
				scheduledReportDb.Delete(mUpdate.Id);
				return;
			}

			scheduledReportDb.Update(mUpdate);
		}
	}
}
