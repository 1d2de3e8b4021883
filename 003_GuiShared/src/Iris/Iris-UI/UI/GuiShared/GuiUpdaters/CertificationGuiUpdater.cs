/*
 * Certification updater: the service returns the saved certification, which is applied locally and
 * then announced by its id.
 */
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class CertificationGuiUpdater : AbstractGuiUpdater
    {
        private WcfCertification mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolInvGuiUpd;

        public CertificationGuiUpdater(WcfCertification update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new CertificationUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CertificationUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The returned certification replaces mUpdate, so GetUpdater, called after the reset,
            // and FireEvents both see the service's version.
            mUpdate = info.ServiceInterface.CertificationUpdate(mUpdate);
        }
    }
}
