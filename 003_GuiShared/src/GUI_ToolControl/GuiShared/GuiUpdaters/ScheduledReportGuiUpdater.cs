/*
 * Applies one scheduled report change either locally through a ScheduledReportUpdater or through
 * the service. It announces the change by publishing its id with ScheduledReportUpdateEvent. A
 * service call replaces Update with the reply, so an id assigned by the service is the one
 * published afterward.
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
    public class ScheduledReportGuiUpdater : AbstractGuiUpdater
    {
        public WcfScheduledReport Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiScheduledReportUpdate;

        public ScheduledReportGuiUpdater(WcfScheduledReport update)
            : base()
        {
            Update = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only the id is published, so subscribers reload the scheduled report themselves.
            eventAggregator.GetEvent<Events.ScheduledReportUpdateEvent>().Publish(Update.Id);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ScheduledReportUpdater(Update, false);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.ScheduledReportUpdate(Update);
        }
    }
}
