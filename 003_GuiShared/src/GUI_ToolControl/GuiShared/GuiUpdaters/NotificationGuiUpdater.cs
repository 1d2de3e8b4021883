/*
 * Applies one notification change either locally through a NotificationUpdater or through the
 * service. It announces the change with NotificationUpdateEvent. Unlike most sibling updaters it
 * publishes the whole update object, not just an id. After a service call that object is the
 * service's reply.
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
    public class NotificationGuiUpdater : AbstractGuiUpdater
    {
        private WcfNotificationUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiNotificationUpdate;

        public NotificationGuiUpdater(WcfNotificationUpdate update)
        {
            mUpdate = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Subscribers receive the full update object, so they can react without reloading.
            eventAggregator.GetEvent<Events.NotificationUpdateEvent>().Publish(mUpdate);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new NotificationUpdater(mUpdate, false);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.NotificationUpdate(mUpdate);
        }
    }
}
