/*
 * Changes one pocket locally on the device through a PocketUpdater and announces its id with
 * PocketUpdateEvent. InternalUpdateToService is an empty override, so the service path does
 * nothing. Execute builds the LogInfo itself from the employee id, the connection string and the
 * current UTC time, then hands it to ManageUpdate.
 */
using System;
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common.EventAggregator;

namespace GuiShared.GuiUpdaters
{
    public class PocketChangeLocalUpdater : AbstractGuiUpdater
    {
        private readonly WcfPocket mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiRestock;

        public PocketChangeLocalUpdater(WcfPocket update)
            : base()
        {
            mUpdate = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<Events.PocketUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // The third argument is true here and false in PocketGuiUpdater, which is the only
            // difference between their updater calls.
            return new PocketUpdater(mUpdate, false, true);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            //Nothing but to avoid abstract class exception
        }

        public void Execute(int currentEmployeeId, IEventAggregator eventManager, DbConnectionStringBuilder dbConnectionString,
            bool saveEventLogs = true)
        {
            // The timestamp is taken with UtcNow at the moment Execute is called, not supplied by
            // the caller.
            LogInfo logInfo = new LogInfo(dbConnectionString, currentEmployeeId, DateTime.UtcNow);

            // saveEventLogs defaults to true, so callers must pass false explicitly to turn it
            // off.
            ManageUpdate(logInfo, eventManager, saveEventLogs);
        }
    }
}
