/*
 * Applies one shift change either locally through a ShiftUpdater or through the service. It then
 * publishes the shift's id with ShiftUpdateEvent. A service call replaces Update with the reply,
 * so callers and FireEvents see the returned shift afterward.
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
    public class ShiftGuiUpdater : AbstractGuiUpdater
    {
        public WcfShift Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiShiftUpdate;

        public ShiftGuiUpdater(WcfShift update)
            : base()
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ShiftUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Subscribers receive only the shift id and must reload the shift to see the change.
            eventAggregator.GetEvent<Events.ShiftUpdateEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.ShiftUpdate(Update);
        }
    }
}
