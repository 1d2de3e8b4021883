/*
 * Sends a list of default tools to the service, which returns the list that is applied locally.
 * Once the commit is done, the ids of that returned list are published as a single event.
 */
using System.Collections.Generic;
using System.Linq;
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class DefaultToolGuiUpdater : AbstractGuiUpdater
    {
        private List<WcfDefaultTool> mUpdateList;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolInventoryUpdater;

        public DefaultToolGuiUpdater(List<WcfDefaultTool> updateList)
        {
            mUpdateList = updateList;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new DefaultToolUpdater(mUpdateList, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<DefaultToolUpdateEvent>().Publish(mUpdateList.Select(u => u.Id).ToList());
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The whole list is replaced by the service result, so the published ids come from
            // what the service returned, not from the constructor list.
            mUpdateList = info.ServiceInterface.DefaultToolsUpdate(mUpdateList);
        }
    }
}
