/*
 * Applies one maintenance type change either locally through a MaintenanceTypeUpdater or through
 * the service. It then publishes the type's id with MaintenanceTypeUpdateEvent. A service call
 * replaces mUpdate with the reply, so an id assigned by the service is the one published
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
    public class MaintenanceTypeGuiUpdater : AbstractGuiUpdater
    {
        WcfMaintenanceType mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiMaintenanceTypeUpdate;

        public MaintenanceTypeGuiUpdater(WcfMaintenanceType update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new MaintenanceTypeUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Subscribers receive only the id and must reload the maintenance type to see the
            // change.
            eventAggregator.GetEvent<Events.MaintenanceTypeUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.MaintenanceTypeUpdate(mUpdate);
        }
    }
}
