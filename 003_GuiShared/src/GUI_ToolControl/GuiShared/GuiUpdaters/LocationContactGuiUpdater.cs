/*
 * Links a location to a contact, stored as a pair of ids, through a local LocationContactUpdater.
 * The service path throws NotSupportedException. After the change only a location update is
 * announced, not a contact update.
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
    public class LocationContactGuiUpdater : AbstractGuiUpdater
    {
        public WcfIdRelation Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiLocationContact;

        public LocationContactGuiUpdater(WcfIdRelation update)
            : base()
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationContactUpdater(Update);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Id1 is published as the location id, so only the location side of the pair is
            // announced.
            eventAggregator.GetEvent<Events.LocationUpdateEvent>().Publish(Update.Id1);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new NotSupportedException();
        }
    }
}
