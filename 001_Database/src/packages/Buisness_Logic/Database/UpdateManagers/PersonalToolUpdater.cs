/*
 * Adds, updates or deletes one personal tool record; the delete choice comes from a constructor
 * flag, not from the record. ManageUpdate fetches the previous record by id, then deletes, inserts
 * when nothing was found, or updates. LogChanges passes that previous record and the flag to the
 * change logger, so it should follow ManageUpdate. For a delete, Validate checks that the record
 * exists and that no tool in process refers to it; otherwise it runs the personal tool validator.
 */
using System.Collections.Generic;
using System.Text;
using Common;
using LocalizedText = ToolControlSystem.LocalizedText;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers {
	public class PersonalToolUpdater : IDbUpdateManager {
		private readonly WcfPersonalTool mUpdate;
		private WcfPersonalTool mPrevious;
		private readonly bool mIsDeleting;

		public PersonalToolUpdater(WcfPersonalTool update, bool isDeleting) {
			mUpdate = update;
			mIsDeleting = isDeleting;
		}

		public ConditionLocations ConditionLocation {
			get { return ConditionLocations.PersonalToolUpdater; }
		}

		/// <summary>
		/// Each read returns a fresh empty list, so this updater reports no recorded events.
		/// </summary>
		public List<WcfEventLog> RecordedEvents {
			get { return new List<WcfEventLog>(); }
		}

        public string GetPreviousInfo() {
            return mPrevious?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateInfo() {
            if (mUpdate == null)
                return "(Empty)";
            StringBuilder builder = new StringBuilder();
            // The delete flag is written first because the record alone does not show whether this
            // is a delete.
            builder.AppendLine($"{nameof(mIsDeleting)} = {mIsDeleting}");
            builder.Append(mUpdate.LogInfo());
            return builder.ToString();
        }

        public string GetUpdateType() {
			return "PersonalToolUpdater";
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo) {
			return PersonalToolChangeLogger.LogChanges(mUpdate, mIsDeleting, mPrevious, logInfo);
		}

		public void ManageUpdate(LogInfo logInfo) {
			PersonalToolsDb personalToolsDb = new PersonalToolsDb(logInfo.DbConnection);

			// An id of zero or below is treated as a new record and skips the lookup: Id 0 leaves
			// mPrevious null and leads to Add unless deleting.
			mPrevious = mUpdate.Id <= 0 ? null : personalToolsDb.GetById(mUpdate.Id);

			if (mIsDeleting) {
				personalToolsDb.Delete(mUpdate);
				return;
			}

			if (mPrevious == null) {
				personalToolsDb.Add(mUpdate);
				return;
			}

			personalToolsDb.Update(mUpdate);
		}

		public List<ValidationError> Validate(LogInfo logInfo) {
			if (mIsDeleting) {
				PersonalToolsDb personalToolsDb = new PersonalToolsDb(logInfo.DbConnection);
				WcfPersonalTool previous = personalToolsDb.GetById(mUpdate.Id);
				if (previous == null) {
					return new List<ValidationError> {
						new ValidationError(mUpdate.Id, ValidationErrorTypes.PrimaryKeyNotFound)
					};
				}
				WcfToolInProcessGetter procGetter = new WcfToolInProcessGetter( logInfo.DbConnection, null, null);
				WcfToolInProcess tips = procGetter.GetByPersonalToolId(mUpdate.Id);
				if (tips != null) {
					return new List<ValidationError> {
						new ValidationError(mUpdate.Id, ValidationErrorTypes.InUse, FieldTypes.WcfToolInProcessId, tips.Id.ToString(), LocalizedText.GUIStrings.PersonalToolCantDeleteInProcess)
					};
				}
				return new List<ValidationError>();
			} else {
				return WcfPersonalToolValidator.Validate(mUpdate, null, true);
			}
		}

	}
}
