/*
 * Customization updater: the service returns the saved customization, which is then applied to the
 * local database and announced by its Customization.ID.
 */
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class CustomizationGuiUpdater : AbstractGuiUpdater
    {
        private WcfCustomizationUpdate mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.CustomizationUpdate;

        public CustomizationGuiUpdater(WcfCustomizationUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new CustomizationUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CustomizationUpdateEvent>().Publish(mUpdate.Customization.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Swapping in the returned update means the rebuilt manager and FireEvents use the
            // service's version, not the one passed to the constructor.
            mUpdate = info.ServiceInterface.CustomizationUpdate(mUpdate);
        }
    }
}
