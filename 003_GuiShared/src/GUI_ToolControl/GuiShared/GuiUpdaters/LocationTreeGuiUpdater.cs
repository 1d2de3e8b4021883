/*
 * Replaces location tree closure rows through a local LocationTreeUpdater. Afterward it publishes
 * LocationTreeUpdateEvent with the fixed payload 0 rather than any id taken from the closures. The
 * service path throws NotSupportedException, so this class only supports the local path.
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
    public class LocationTreeGuiUpdater : AbstractGuiUpdater
    {
        private WcfLocationClosure[] mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiLocationTree;

        public LocationTreeGuiUpdater(WcfLocationClosure[] update)
            : base()
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationTreeUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<Events.LocationTreeUpdateEvent>().Publish(0);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new NotSupportedException();
        }
    }
}
