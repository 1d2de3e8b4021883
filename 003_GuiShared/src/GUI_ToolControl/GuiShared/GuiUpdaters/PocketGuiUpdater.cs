/*
 * Changes one pocket through a local PocketUpdater and announces the pocket's id with
 * PocketUpdateEvent. The service path throws NotSupportedException. Execute passes the caller's
 * LogInfo straight to the base ManageUpdate overload. The static helper publishes the same event
 * for pockets changed elsewhere, with no updater instance needed.
 */
using System;
using System.Collections.Generic;
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common.EventAggregator;
using Common;

namespace GuiShared.GuiUpdaters
{
    public class PocketGuiUpdater : AbstractGuiUpdater
    {
        public WcfPocket Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiPocketChange;

        public PocketGuiUpdater(WcfPocket update)
            : base()
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // The third argument is false here but true in PocketChangeLocalUpdater, which is the
            // only difference between their updater calls.
            return new PocketUpdater(Update, false, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<Events.PocketUpdateEvent>().Publish(Update.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new NotSupportedException();
        }

        public void Execute(LogInfo logInfo)
        {
            ManageUpdate(logInfo, true);
        }

        public static void FireEventsIndependent(IEventAggregator eventAggregator, List<int> pocketIds)
        {
            // One event is published per id, in list order. An empty list publishes nothing, and
            // duplicate ids publish duplicate events.
            pocketIds.ForEach(p => eventAggregator.GetEvent<Events.PocketUpdateEvent>().Publish(p));
        }
    }
}
