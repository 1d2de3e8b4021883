/*
 * Saves a single tool quantity monitor locally through a ToolQuantityMonitorUpdater. It raises no
 * events and does not support pushing to the service.
 */
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using Common.EventAggregator;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class ToolQuantityMonitorGuiUpdater : AbstractGuiUpdater
    {
        private readonly WcfToolQuantityMonitor mUpdate;

        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.ToQuantityGui;

        public ToolQuantityMonitorGuiUpdater(WcfToolQuantityMonitor update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // The updater takes a collection, so the single monitor is wrapped in a one-element
            // array.
            return new ToolQuantityMonitorUpdater(new WcfToolQuantityMonitor[] { mUpdate });
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            //No events to fire
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new System.NotSupportedException();
        }
    }
}
