/*
 * Supplies the service call and events for a tool-responsibility update to
 * AbstractToolResponsibilityGuiUpdater, passing true to its constructor. The service receives the
 * update and the target device location id. Afterwards ToolUpdateEvent is published for the
 * updated tools and, in a second publish, for any affected child tools.
 */
using Common.EventAggregator;
using GuiShared.Events;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    //  A release or request of tool responsibility sent to the service, then made on this program's database
    public class ToolResponsibilityGuiUpdater : AbstractToolResponsibilityGuiUpdater
    {
        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.ToolResponsibilityGui;

        public ToolResponsibilityGuiUpdater(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache)
            : base(update, targetDeviceLocationId, udfCache, true)
        {
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            info.ServiceInterface.ToolResponsibilityUpdate(mUpdate, mTargetDeviceLocationId);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdate.ToolIds);
            // When mUpdateManager is null no child ids are found. The second publish happens only
            // for a non-empty list, because null?.Count > 0 is false.
            var affectedChildToolIds = mUpdateManager?.GetAffectedChildToolIds();
            if (affectedChildToolIds?.Count > 0)
            {
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(affectedChildToolIds);
            }
        }
    }
}
