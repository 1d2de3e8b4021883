/*
 * Saves a work order white list, locally through a WorkOrderWhiteListUpdater or through the
 * service, and then raises a single update event.
 */
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Wcf;
using Common.EventAggregator;
using GuiShared.Events;
using ToolControlSystem;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class WorkOrderWhiteListGuiUpdater : AbstractGuiUpdater
    {
        private WcfWorkOrderWhiteListUpdate mUpdate;
        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.WhiteListGui;

        public WorkOrderWhiteListGuiUpdater(WcfWorkOrderWhiteListUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new WorkOrderWhiteListUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Publishes 0 instead of an id, so listeners get no detail about which entries
            // changed.
            eventAggregator.GetEvent<WorkOrderWhiteListUpdatedEvent>().Publish(0);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service's returned update replaces mUpdate, so any later GetUpdater call uses
            // that copy.
            mUpdate = info.ServiceInterface.WorkOrderWhiteListUpdate(mUpdate);
        }
    }
}
