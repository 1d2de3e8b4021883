/*
 * The contract for an update flow over a display manager type T. It covers three strings
 * describing the update, validation against log info, a display manager or a database connection,
 * sending to the service with a T, and ManageUpdate. ManageUpdate takes an event aggregator and a
 * flag for saving event logs. The non-generic form fixes T to IDisplayManagerBase.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common.EventAggregator;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    //  A change made in a program: validated, sent to the service, saved with its event logs, announced
    public interface IGuiUpdaterManager<T> where T : IDisplayManagerBase
    {
        ConditionLocations ConditionLocation { get; }

        string GetUpdateInfo();
        string GetUpdateType();
        string GetPreviousInfo();

        void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs);
        void SendUpdateToService(T info);
        List<ValidationError> Validate(LogInfo logInfo);
        void ValidateUpdate(IDisplayManagerBase info);
        void ValidateUpdate(DbConnectionStringBuilder dbConnectionString);
    }

    public interface IGuiUpdaterManager : IGuiUpdaterManager<IDisplayManagerBase>
    {
    }
}
