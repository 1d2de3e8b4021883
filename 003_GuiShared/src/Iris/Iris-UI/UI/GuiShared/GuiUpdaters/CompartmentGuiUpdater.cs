/*
 * Applies compartment changes only to the local database: there is no service call, and its own
 * Execute overload validates and then applies them with a real employee id and event logging.
 * After the commit it announces the compartment ids and, when there are any, the tool ids linked
 * to them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class CompartmentGuiUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.CompartmentGuiUpdater;
        public List<WcfCompartmentUpdate> Update { get; private set; }
        private EventLogInfo mEventLogInfo;
        /// <summary>
        /// A typed copy of the manager so FireEvents can read AssociatedToolIds; it is set each
        /// time GetUpdater runs, which happens before FireEvents in ManageUpdate.
        /// </summary>
        private CompartmentUpdater mUpdater;

        public CompartmentGuiUpdater(List<WcfCompartmentUpdate> update, EventLogInfo eventLogInfo = null)
        {
            Update = update;
            mEventLogInfo = eventLogInfo;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // An EventLogInfo, when given, selects the CompartmentUpdater constructor that takes
            // it.
            if (mEventLogInfo != null)
            {
                mUpdater = new CompartmentUpdater(Update, mEventLogInfo);
            }
            else
            {
                mUpdater = new CompartmentUpdater(Update, false);
            }

            return mUpdater;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CompartmentUpdateEvent>().Publish(Update.Select(x => x.ID).ToList());
            // ToolUpdateEvent is published only when the apply found associated tools.
            if (mUpdater.AssociatedToolIds.Count > 0)
            {
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdater.AssociatedToolIds);
            }
        }

        /// <summary>
        /// Intentionally empty, so the base Execute would skip the service and only validate and
        /// apply locally.
        /// </summary>
        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
        }

        /// <summary>
        /// This overload skips SendUpdateToService. Unlike the base Execute, it passes the caller's
        /// employee id and saves event logs unless told otherwise.
        /// </summary>
        public void Execute(int currentEmployeeId, IEventAggregator eventManager, DbConnectionStringBuilder dbConnectionString, bool saveEventLogs = true)
        {
            ValidateUpdate(dbConnectionString);
            var logInfo = new LogInfo(dbConnectionString, currentEmployeeId, DateTime.UtcNow);
            ManageUpdate(logInfo, eventManager, saveEventLogs);
        }
    }
}
