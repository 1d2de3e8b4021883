/*
 * Applies one template change either locally through a LocationTemplateUpdater or through the
 * service. It then publishes the template's id with TemplateUpdateEvent. A service call replaces
 * mUpdate with the reply, so a newly assigned id is the one published afterward.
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
    public class TemplateGuiUpdater : AbstractGuiUpdater
    {
        private WcfTemplateUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiTemplateUpdate;

        public TemplateGuiUpdater(WcfTemplateUpdate update)
            : base()
        {
            mUpdate = update;
        }
        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationTemplateUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only the template id is sent, so subscribers must reload the template to see its new
            // contents.
            eventAggregator.GetEvent<Events.TemplateUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.TemplateUpdate(mUpdate);
        }
    }
}
