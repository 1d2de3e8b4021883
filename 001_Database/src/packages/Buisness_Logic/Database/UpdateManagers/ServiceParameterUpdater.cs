/*
 * Writes the single set of service parameters, with an optional SMTP password passed apart from
 * the parameters object. When the authentication parameters name an employee, ManageUpdate first
 * syncs that employee's user name. When the identity flag, stored as mIsService, is set, it also
 * queues employee pending updates, sets database-login access, writes the collected events to the
 * event log and strips the login before saving. Validate and LogChanges receive the password
 * separately from the parameters.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers {
	public class ServiceParameterUpdater : IDbUpdateManager {
		private WcfServiceParameters mUpdate;
		private string mSmtpPassword;
		private WcfServiceParameters mPreviousItem;
		private bool mIsService;

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.ServiceParameterUpdater;

		private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

		public ServiceParameterUpdater(WcfServiceParameters update, string smtpPassword = null, bool useDbIdentity = false) {
			mUpdate = update;
			mSmtpPassword = smtpPassword;
			mIsService = useDbIdentity;
		}

        public string GetUpdateType() {
            return "ServiceParameterUpdater";
        }

        public string GetUpdateInfo() {
            // Only the fact that a password was supplied is logged, never its value.
            return $"{(mSmtpPassword == null ? string.Empty : "Password updated; ")}{mUpdate?.LogInfo() ?? "(Empty)"}";
        }

        public string GetPreviousInfo() {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo) {
			return ServiceParametersChangeLogger.LogChanges(mUpdate, mSmtpPassword, mPreviousItem, logInfo);
		}

		public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo) {
			return WcfServiceParametersValidator.Validate(mUpdate, mSmtpPassword, logInfo.DbConnection, mIsService);
		}

		public void ManageUpdate(LogInfo logInfo) {
			ServiceParametersDb serviceParameterDb = new ServiceParametersDb(logInfo.DbConnection);
			mPreviousItem = serviceParameterDb.GetServiceParameters();

			if (mUpdate.AuthenticationParams != null 
				&& mUpdate.AuthenticationParams.EmployeeId.HasValue 
			) {
				List<WcfEventLog> loggingEvents = new List<WcfEventLog>();
				EmployeeDb employeeDb = new EmployeeDb(logInfo);
				WcfEmployee employee = employeeDb.GetById(mUpdate.AuthenticationParams.EmployeeId.Value);
				// A requested user name that differs from the stored one is logged as a change and
				// saved: stored "a" and requested "b" gives one UsernameChanged event and an
				// employee update.
				if (employee.UserName != mUpdate.AuthenticationParams.EmployeeUserName) {
					loggingEvents.Add(ToolControlSystem.EventLog.DbChange.EmployeeLogBuilder.UsernameChanged(logInfo.LogTime,
						logInfo.EmployeeId, employee.Id, employee.HomeLocationId, employee.UserName, mUpdate.AuthenticationParams.EmployeeUserName));
					employee.UserName = mUpdate.AuthenticationParams.EmployeeUserName;
					employeeDb.Update(employee);
					if (mIsService) {
						PendingUpdateDb pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
						pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Employee, employee.Id, logInfo.LogTime));
					}
				}

				if (mIsService) {
					// In database-login mode, the Login value is stored as the employee's password
					// hash, with no forced password change.
					if (mUpdate.AuthenticationParams.Mode == AuthenticationMode.DB_LOGIN) {
						EmployeeAccessDb employeeAccessDb = new EmployeeAccessDb(logInfo.DbConnection);
						WcfEmployeeAccess access = new WcfEmployeeAccess();
						access.EmployeeId = employee.Id;
						access.Delete = false;
						access.ForcePwChange = false;
						access.PwHash = mUpdate.AuthenticationParams.Login;

						loggingEvents.AddRange(EmployeeUpdater.UpdateEmployeeAccess(employee.Id, employee.HomeLocationId, employeeAccessDb, access, logInfo));
					}

					// Events collected above are written to the event log and also exposed through
					// RecordedEvents.
					EventLogDb eventLogDb = new EventLogDb(logInfo.DbConnection, mIsService);


					foreach (WcfEventLog loggingEvent in loggingEvents) {
						eventLogDb.AddEventLog(loggingEvent);
					}
					mRecordedEvents.AddRange(loggingEvents);
					// password should never go to device. Cannot null the property as cert is needed to login first
					mUpdate.AuthenticationParams.Login = null;
				}
			} 

			// Runs after the employee steps, so in service mode the saved parameters have Login
			// cleared; the SMTP password is passed alongside rather than inside the parameters.
			serviceParameterDb.UpdateServiceParameters(mUpdate, mSmtpPassword);
        }
	}
}
