/*
 * Sends a pocket change to the service on behalf of a device at another location, then announces
 * it through the event aggregator. It fills in the AbstractGuiUpdater steps: no database updater,
 * no validation errors, and an empty ManageUpdate. InternalUpdateToService replaces the held
 * pocket with the one the service returns. If FireEvents runs after that call, it publishes the ID
 * of the returned pocket.
 */
using System.Collections.Generic;
using Common;
using Common.EventAggregator;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using GuiShared;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ServiceInterface;

namespace ToolControlGUI.Tools.Pockets
{
    public class PocketChangeRemoteUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// Not readonly because the service call below overwrites it with the service's result.
        /// </summary>
        WcfPocket mUpdate;
        readonly int mDeviceLocationId;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.Pocketupdater;

        public PocketChangeRemoteUpdater(WcfPocket update, int deviceLocationId)
            : base()
        {
            mUpdate = update;
            mDeviceLocationId = deviceLocationId;
        }

        /// <summary>
        /// Returns null: this updater writes nothing to the local database, and its change goes
        /// only through the service call.
        /// </summary>
        protected override IDbUpdateManager GetUpdater()
        {
            return null;
        }

        public override List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<PocketUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            //pass through to the service
            mUpdate = info.ServiceInterface.PocketChangeUpdate(mUpdate, mDeviceLocationId);
        }

        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
        {

        }
    }
}
