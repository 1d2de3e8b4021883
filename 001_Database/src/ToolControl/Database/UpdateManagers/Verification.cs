/*
 * Applies one verification add, edit or delete described by a WcfVerificationUpdate and collects
 * the event-log entries it produces. ManageUpdate reads the stored verification into
 * mPreviousItem, which GetPreviousInfo and LogChanges use afterwards. Those two only reflect the
 * earlier state once ManageUpdate has run. A missing verification is added unless the update is a
 * delete; that case throws on a service database and simply returns otherwise. An existing
 * verification is either updated or deleted. Service and non-service databases differ in how
 * VerificationDb is built, whether unique fields are cleared first, and whether a delete event is
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
	public class VerificationUpdater : IDbUpdateManager
	{
		public ConditionLocations ConditionLocation => ConditionLocations.CondititionLocationVerification;

		private readonly WcfVerificationUpdate mUpdate;
		private readonly List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

		private WcfVerification mPreviousItem = null;
		private readonly bool mIsServiceDb;

		public List<WcfEventLog> RecordedEvents => this.mRecordedEvents;
		public VerificationUpdater(WcfVerificationUpdate update, bool isServiceDb)
		{
			this.mUpdate = update;
			this.mIsServiceDb = isServiceDb;
		}
		public string GetUpdateType() => ("VerificationUpdater");
		public string GetUpdateInfo() => (this.mUpdate?.LogInfo() ?? "(Empty)");
		public string GetPreviousInfo() => (this.mPreviousItem?.LogInfo() ?? "(Empty)");
		public List<WcfEventLog> LogChanges(LogInfo logInfo) => VerificationChangeLogger.LogChanges(this.mUpdate.Verification, this.mPreviousItem, logInfo);
		public List<ValidationError> Validate(LogInfo logInfo) => WcfVerificationUpdateValidator.Validate(this.mUpdate, logInfo.DbConnection, this.mIsServiceDb);
		public void ManageUpdate(LogInfo logInfo)
		{
			var vdb = this.mIsServiceDb ? new VerificationDb(logInfo) : new VerificationDb(logInfo.DbConnection, false);
			if (!this.mIsServiceDb)
			{
				vdb.ClearUniqueFieldsNotAssignedToId(this.mUpdate.Verification.Id, this.mUpdate.Verification.Name);
			}
			this.mPreviousItem = new WcfVerificationGetter(logInfo.DbConnection, null, null)
				.GetByPrimaryKey(this.mUpdate.Verification.Id);
			if (this.mPreviousItem == null)
			{
				if (this.mUpdate.Delete)
				{
					if (this.mIsServiceDb)
					{
						throw new ArgumentException($"Cannot delete non-existing verification id {this.mUpdate.Verification.Id}");
					}
					return;
				}
				vdb.Add(this.mUpdate.Verification);
			}
			else if (this.mUpdate.Delete)
			{
				// Replacing both lists with empty arrays makes the two AssignToMasterTools calls
				// below still run for a delete, with no tool IDs, before the row is removed.
				this.mUpdate.MasterToolIdsForIssue = new int[0];
				this.mUpdate.MasterToolIdsForReturn = new int[0];
				if (this.mIsServiceDb)//Creating event log entries requires active devices to be present.
				{
					var wcfEventLog = VerificationLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, this.mUpdate.Verification.Id, this.mPreviousItem.Name);
					new EventLogDb(logInfo.DbConnection, this.mIsServiceDb).AddEventLog(wcfEventLog);
					mRecordedEvents.Add(wcfEventLog);
				}
			}
			else
			{
				vdb.Update(this.mUpdate.Verification);
			}
			// A null list skips that direction. The bool passed selects issue (true) or return
			// (false).
			if (this.mUpdate.MasterToolIdsForIssue != null)
			{
				this.mRecordedEvents.AddRange(
					vdb.AssignToMasterTools(this.mUpdate.Verification, this.mUpdate.MasterToolIdsForIssue,
					true));
			}
			if (this.mUpdate.MasterToolIdsForReturn != null)
			{
				this.mRecordedEvents.AddRange(
					vdb.AssignToMasterTools(this.mUpdate.Verification, this.mUpdate.MasterToolIdsForReturn,
					false));
			}
			if (this.mUpdate.Delete)
			{
				// mPreviousItem is non-null here, because a delete of a missing verification
				// already returned or threw.
				vdb.Delete(this.mPreviousItem);//Must be after database access above
			}
		}
	}
}
