/*
 * Applies one status type change either locally through a StatusTypeUpdater or through the
 * service. It announces the change by publishing the type's id with StatusTypeUpdateEvent. A
 * service call replaces mUpdate with the reply, so a newly assigned id is the one published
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
    public class StatusTypeGuiUpdater : AbstractGuiUpdater
    {
        private WcfStatusType mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiStatusTypeUpdate;

        public StatusTypeGuiUpdater(WcfStatusType update)
            : base()
        {
            mUpdate = update;
        }
        protected override IDbUpdateManager GetUpdater()
        {
            return new StatusTypeUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only the id travels with the event, so subscribers reload the status type
            // themselves.
            eventAggregator.GetEvent<Events.StatusTypeUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.StatusTypeUpdate(mUpdate);
        }
    }
}
