/*
 * Applies one report change either locally through a ReportUpdater or through the service. It then
 * publishes the report's id with ReportUpdateEvent. A service call replaces Update with the reply,
 * so callers and FireEvents see the returned report afterward.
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
    public class ReportGuiUpdater : AbstractGuiUpdater
    {
        public WcfReport Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiReportUpdate;

        public ReportGuiUpdater(WcfReport update)
            : base()
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ReportUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only the report id is sent, so subscribers must fetch the report to see its new
            // contents.
            eventAggregator.GetEvent<Events.ReportUpdateEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.ReportUpdate(Update);
        }
    }
}
