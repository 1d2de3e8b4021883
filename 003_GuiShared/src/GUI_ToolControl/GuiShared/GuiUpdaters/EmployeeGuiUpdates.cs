/*
 * Sends a list of employee updates to the service and keeps the list the service returns in
 * Updates. Execute calls SendUpdateToService and returns null instead of a LogInfo. The local
 * updater and event hooks are not supported here: GetUpdater and FireEvents throw
 * NotSupportedException to any caller that reaches them.
 */
using System;
using System.Collections.Generic;
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class EmployeeGuiUpdates : AbstractGuiUpdater
    {
        public List<WcfEmployeeUpdate> Updates { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GscEmployeeChangeUpdate;

        public EmployeeGuiUpdates(List<WcfEmployeeUpdate> updates)
        {
            Updates = updates;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            throw new NotSupportedException();
        }

        protected override void FireEvents(Common.EventAggregator.IEventAggregator eventAggregator)
        {
            throw new NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The returned list replaces the constructor's list, so callers read the service's
            // result from Updates after Execute.
            Updates = info.ServiceInterface.EmployeeUpdates(Updates);
        }

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            SendUpdateToService(info);
            return null;
        }
    }
}
