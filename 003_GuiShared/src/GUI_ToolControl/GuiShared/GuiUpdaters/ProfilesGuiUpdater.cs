/*
 * Applies one profile change either locally through a ProfileUpdater or through the service. It
 * announces the change by publishing the profile's id with ProfileUpdateEvent. A service call
 * replaces mUpdate with the reply, so a newly assigned id is the one published afterward.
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
    public class ProfilesGuiUpdater : AbstractGuiUpdater
    {
        private WcfProfile mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiProfileUpdate;

        public ProfilesGuiUpdater(WcfProfile update)
            : base()
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ProfileUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only the profile id travels with the event, so subscribers reload the profile
            // themselves.
            eventAggregator.GetEvent<Events.ProfileUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.ProfileUpdate(mUpdate);
        }
    }
}
