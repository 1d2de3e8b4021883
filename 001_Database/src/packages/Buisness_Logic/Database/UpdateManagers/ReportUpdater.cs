/*
 * Adds, updates or deletes one report by id. ManageUpdate loads the existing report as the
 * previous item, which LogChanges later passes to the report change logger. Validate uses the
 * report validator with the connection and identity flag.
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
	public class ReportUpdater : IDbUpdateManager {
		private WcfReport mUpdate;
		private WcfReport mPreviousItem;
		private bool mUseDbIdentity;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.ReportUpdater;

		private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

		public ReportUpdater(WcfReport update, bool useDbIdentity = false) {
			mUpdate = update;
			mUseDbIdentity = useDbIdentity;
		}

        public string GetUpdateType() {
            return "ReportUpdater";
        }

        public string GetUpdateInfo() {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo() {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo) {
			return ReportChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
		}

		/// <summary>
		/// Nothing in this class adds to this list, so it stays empty.
		/// </summary>
		public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo) {
			return WcfReportUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
		}

		public void ManageUpdate(LogInfo logInfo) {
			ReportDb reportDb = new ReportDb(logInfo.DbConnection, mUseDbIdentity);
			WcfReportGetter getter = new WcfReportGetter(logInfo.DbConnection, null, null);
			mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);

			// With no existing report, a delete request does nothing and returns without error,
			// and any other request is inserted.
			if (mPreviousItem == null) {
				if (!mUpdate.Delete)
					reportDb.Add(mUpdate);
				return;
			}

			if (mUpdate.Delete) {
				reportDb.Delete(mUpdate.Id);
				return;
			}

			// An existing report with Delete false is overwritten with the update.
			reportDb.Update(mUpdate);
		}
	}
}
