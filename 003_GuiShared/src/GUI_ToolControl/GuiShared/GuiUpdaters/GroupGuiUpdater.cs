/*
 * Applies one group change either locally through a GroupUpdater or through the service, then
 * announces the group's id with GroupUpdateEvent. After a service call the returned update
 * replaces mUpdate. If FireEvents runs after that call, the id it publishes comes from the
 * service's reply.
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
    public class GroupGuiUpdater : AbstractGuiUpdater
    {
        private WcfGroupUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiGroupUpdate;

        public GroupGuiUpdater(WcfGroupUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new GroupUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only the group id is published, so subscribers must reload the group to see what
            // changed.
            eventAggregator.GetEvent<Events.GroupUpdateEvent>().Publish(mUpdate.Group.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.GroupUpdate(mUpdate);
        }
    }
}
