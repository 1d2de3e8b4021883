/*
 * Saves one WcfUnit locally through a UnitUpdater, or sends it through the service interface, and
 * then announces the unit's Id.
 */
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using Common.EventAggregator;
using GuiShared.Events;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class UnitsGuiUpdater : AbstractGuiUpdater
    {
        public WcfUnit Update;
        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.UnitsGui;
        public UnitsGuiUpdater(WcfUnit update)
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new UnitUpdater(Update);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<UnitUpdateEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Replaces Update with the unit the service returns, so every later read of Update,
            // FireEvents included, sees the service's copy.
            Update = info.ServiceInterface.UnitUpdate(Update);
        }
    }
}
