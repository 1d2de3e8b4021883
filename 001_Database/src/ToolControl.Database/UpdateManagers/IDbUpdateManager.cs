using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    /// <summary>
    /// One change to the database: validated, made, then logged, inside the caller's transaction
    /// </summary>
    public interface IDbUpdateManager
    {
        ConditionLocations ConditionLocation { get; }

        List<WcfEventLog> RecordedEvents { get; }

        string GetUpdateType();

        string GetUpdateInfo();

        string GetPreviousInfo();

        List<ValidationError> Validate(LogInfo logInfo);

        void ManageUpdate(LogInfo logInfo);

        List<WcfEventLog> LogChanges(LogInfo logInfo);
    }
}
