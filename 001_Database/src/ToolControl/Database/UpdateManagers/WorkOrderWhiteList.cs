/*
 * Replaces the whole work-order white list with the list carried by a WcfWorkOrderWhiteListUpdate.
 * ManageUpdate deletes every stored entry and then adds the new ones, so nothing from the earlier
 * list survives unless the update contains it. No previous state is read: GetPreviousInfo returns
 * a fixed "na". LogChanges always reports one updated entry stamped with the log time and employee
 * from LogInfo.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
	public class WorkOrderWhiteListUpdater : IDbUpdateManager
	{
		public ConditionLocations ConditionLocation => ConditionLocations.CondititionWorkOrderWhiteList;

		private readonly WcfWorkOrderWhiteListUpdate mUpdate;
		private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

		public List<WcfEventLog> RecordedEvents => this.mRecordedEvents;
		public WorkOrderWhiteListUpdater(WcfWorkOrderWhiteListUpdate update)
		{
			this.mUpdate = update;
		}
		public string GetUpdateType() => ("WorkOrderWhiteListUpdater");
		public string GetUpdateInfo() => (this.mUpdate?.LogInfo() ?? "(Empty)");
		public string GetPreviousInfo()
		{
			return "na";
		}
		public List<WcfEventLog> LogChanges(LogInfo logInfo)
		{
			return new List<WcfEventLog>() { WorkOrderWhiteListLogBuilder.Updated(logInfo.LogTime, logInfo.EmployeeId) };
		}
		public List<ValidationError> Validate(LogInfo logInfo) => WcfWhiteListUpdateValidator.Validate(this.mUpdate);
		public void ManageUpdate(LogInfo logInfo)
		{
			var whiteListDb = new WorkOrderWhiteListDb(logInfo.DbConnection);
			whiteListDb.DeleteAll();
			whiteListDb.Add(this.mUpdate.WhiteList.ToList());
		}
	}
}
