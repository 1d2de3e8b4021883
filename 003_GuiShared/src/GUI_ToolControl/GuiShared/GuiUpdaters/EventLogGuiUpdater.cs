/*
 * Wraps a list of event log entries for local storage. GetUpdater hands the list to an
 * EventLogUpdater, and FireEvents deliberately publishes nothing afterward.
 * InternalUpdateToService throws NotSupportedException, so this class only supports the local
 * path. The list is passed on by reference and is never replaced by this class.
 */
using System;
using System.Collections.Generic;
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common.EventAggregator;

namespace GuiShared.GuiUpdaters
{
    public class EventLogGuiUpdater : AbstractGuiUpdater
    {
        List<WcfEventLog> mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.EventLogAddGui;

        public EventLogGuiUpdater(List<WcfEventLog> update)
            : base()
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new EventLogUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // do nothing
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new NotSupportedException();
        }
    }
}
