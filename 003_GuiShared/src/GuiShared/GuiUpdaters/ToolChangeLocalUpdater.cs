using Common;
using Common.EventAggregator;
using GuiShared.Events;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    /// <summary>
    /// Applies tool change updates to the local database only, with no service call.
    /// </summary>
    public class ToolChangeLocalUpdater : AbstractGuiUpdater
    {
        private readonly List<WcfToolChangeUpdate> mUpdates;
        private readonly EventLogInfo mEventLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// Set in GetUpdater; FireEvents reads its ResultingPendingUpdates, so events must fire
        /// after the updater exists.
        /// </summary>
        ToolChangeUpdater mUpdater;

        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.NoServiceCommunication;

        public ToolChangeLocalUpdater(List<WcfToolChangeUpdate> updates, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider udfCache)
        {
            mUpdates = updates;
            mEventLogInfo = eventLogInfo;
            mUdfCache = udfCache;
        }

        public ToolChangeLocalUpdater(List<WcfToolChangeUpdate> updates, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
            : this(updates, new EventLogInfo() { DeviceLocationId = deviceLocationId }, udfCache)
        { }

        /// <summary>
        /// Keeps the updater so FireEvents can report tools touched by pending updates.
        /// </summary>
        protected override IDbUpdateManager GetUpdater()
        {
            mUpdater = new ToolChangeUpdater(mUpdates, mEventLogInfo, mUdfCache);
            return mUpdater;
        }

        /// <summary>
        /// ToolUpdateEvent gets update ids plus pending-update tool ids, positive and deduplicated:
        /// ids 5 and 0 with pending 5 and 7 publish [5, 7].
        /// </summary>
        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            //inform slaves
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdates.Select(u => u.Id).Concat(mUpdater.ResultingPendingUpdates.Select(pu => pu.ToolId)).Where(id => id > 0).Distinct().ToList()); //Find and inform anyone watching

            //inform masters
            var masterToolIds = mUpdates.Where(u => u.ToolChange != null).Select(u => u.ToolChange.MasterToolID).Distinct().ToList();
            // Master and compartment events are skipped when their lists are empty; maintenance
            // events fire once per tool with changes.
            if (masterToolIds.Count > 0)
                eventAggregator.GetEvent<MasterToolUpdateEvent>().Publish((masterToolIds, null));

            //inform maintenance records if any updates
            mUpdates.Where(u => u.ToolMaintenanceChanges?.Length > 0).Select(u => u.Id).ToList()
                .ForEach(id => eventAggregator.GetEvent<ToolMaintenanceUpdateEvent>().Publish(id));

            //inform compartments
            var compartmentNumbers = mUpdates.Where(u => u.CompartmentNumberUpdate != null).Select(u => u.CompartmentNumberUpdate.Value).ToList();
            if (compartmentNumbers.Count > 0)
                eventAggregator.GetEvent<CompartmentUpdateEvent>().Publish(compartmentNumbers);

        }

        /// <summary>
        /// Left empty because this updater works only on the local database.
        /// </summary>
        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            //Should be not supported but needed for whatever implements work orders
        }

        /// <summary>
        /// Validates, stamps the log with the employee and UTC now, then applies; saveEventLogs is
        /// passed on to ManageUpdate.
        /// </summary>
        public LogInfo Execute(int currentEmployeeId, IEventAggregator eventManager, DbConnectionStringBuilder dbConnectionString, bool saveEventLogs = true)
        {
            ValidateUpdate(dbConnectionString);
            LogInfo retVal = new LogInfo(dbConnectionString, currentEmployeeId, DateTime.UtcNow);
            ManageUpdate(retVal, eventManager, saveEventLogs);
            return retVal;
        }

        /// <summary>
        /// Executes the Update using the provided log info.
        /// Use the FireEventsPostScope method to fire the events after a scope is created (if managing your own scope)
        /// </summary>
        public void Execute(LogInfo logInfo) => ManageUpdate(logInfo, true);
        
        /// <summary>
        /// Updates all components outside of the context of the scope using the provided event manager
        /// </summary>
        /// <param name="eventManager"></param>
        public void FireEventsPostScope(IEventAggregator eventManager) => FireEvents(eventManager);
    }
}
