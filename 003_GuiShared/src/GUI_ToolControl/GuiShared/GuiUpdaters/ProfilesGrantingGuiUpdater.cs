/*
 * Applies one change to the grants of a profile either locally through a ProfilesGrantingUpdater
 * or through the service. It then publishes the profile's id with ProfilesGrantingUpdateEvent.
 * After a service call mUpdate holds the reply, which is the source of the ProfileId published
 * afterward.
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
    public class ProfilesGrantingGuiUpdater : AbstractGuiUpdater
    {
        private WcfProfilesGrantingUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiGrantsProfileUpdate;

        public ProfilesGrantingGuiUpdater(WcfProfilesGrantingUpdate update)
            : base()
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ProfilesGrantingUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The event carries ProfileId rather than an id of the grant itself, so subscribers
            // refresh per profile.
            eventAggregator.GetEvent<Events.ProfilesGrantingUpdateEvent>().Publish(mUpdate.ProfileId);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.ProfilesGrantingUpdate(mUpdate);
        }
    }
}
