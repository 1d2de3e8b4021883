/*
 * Checks a list of event logs before they are saved, collecting every broken rule instead of
 * stopping at the first. Each error carries the log's position in the list as its item id, and a
 * null list gives no errors.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControl.Database.UpdateManagers
{
    public partial class EventLogUpdater
    {
        /// <summary>
        /// Each log names its action and a location it is filed under
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var errors = new List<ValidationError>();
            // A null list loops zero times. For example, a log at index 2 with no action and no
            // parent ids gives two errors, both with item 2.
            for (int i = 0; i < (mUpdate?.Count ?? 0); i++)
            {
                var log = mUpdate[i];
                if (log.ActionID == LogActions.None)
                {
                    errors.Add(new ValidationError(i, ValidationErrorTypes.InvalidData, FieldTypes.ObjectType, log.ActionID.ToString()));
                }
                // Any one of the four parent ids being set is enough to pass.
                if (log.ParentAffEmpID == null && log.ParentSourceID == null && log.ParentDestID == null && log.ParentGroupID == null)
                {
                    errors.Add(new ValidationError(i, ValidationErrorTypes.InvalidData, FieldTypes.ParentId, log.LogInfo()));
                }
            }
            return errors;
        }
    }
}
