/*
 * Applies one generic location change either locally through a LocationGenericUpdater or through
 * the service. It announces the change by publishing the object's id with
 * LocationGenericUpdateEvent. A service call replaces Update with the reply, so later reads of
 * Update and of the published id use the returned object.
 */
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common.EventAggregator;

namespace GuiShared.GuiUpdaters
{
    public class LocationGenericGuiUpdater : AbstractGuiUpdater
    {
        public WcfLocationGeneric Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiLocationGeneric;

        public LocationGenericGuiUpdater(WcfLocationGeneric update)
            : base()
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationGenericUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Subscribers receive only the id and must reload the object to see the change.
            eventAggregator.GetEvent<Events.LocationGenericUpdateEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.LocationGenericUpdate(Update);
        }
    }
}
