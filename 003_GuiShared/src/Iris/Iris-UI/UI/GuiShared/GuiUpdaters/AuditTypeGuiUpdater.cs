/*
 * Sends an audit type update to the service, keeps the returned update for the local apply, and
 * then announces the audit type id to the UI.
 */
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class AuditTypeGuiUpdater : AbstractGuiUpdater
    {
        public WcfAuditTypeUpdate Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.AuditTypeGuiUpdater;

        public AuditTypeGuiUpdater(WcfAuditTypeUpdate update)
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new AuditTypeUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<AuditTypeUpdateEvent>().Publish(Update.AuditType.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Replaces Update with the service's returned copy. Because the base resets the cached
            // manager, the local apply and FireEvents both use that copy.
            Update = info.ServiceInterface.AuditTypeUpdate(Update);
        }
    }
}
