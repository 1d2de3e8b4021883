/*
 * Moves one tool instance to a new master tool in the local database and then announces the
 * change. The master and location ids go to a ToolInstanceMasterToolUpdater, with the location ids
 * taken from the supplied EventLogInfo. Execute is overridden so the LogInfo is built here, and
 * the service step is not supported.
 */
using Common;
using System;
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem.Interfaces;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class ToolInstanceMasterToolGuiUpdater : AbstractGuiUpdater
    {
        private readonly int mNewMasterToolId;
        private readonly int mToolId;
        private readonly EventLogInfo mLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.MasterToolGui;

        public ToolInstanceMasterToolGuiUpdater(int toolId, int newMasterToolId, EventLogInfo logInfo, IUserDefinedFieldCacheProvider udfCache)
        {
            mToolId = toolId;
            mNewMasterToolId = newMasterToolId;
            mLogInfo = logInfo;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // Both DeviceLocationId and DeviceParentLocationId are read from mLogInfo, so the log
            // info passed in must not be null.
            return new ToolInstanceMasterToolUpdater(mToolId, mNewMasterToolId, mLogInfo.DeviceLocationId, mLogInfo.DeviceParentLocationId, mUdfCache, false);
        }

        /// <summary>
        /// Builds the LogInfo with the current UTC time; with no CurrentEmployee it records
        /// employee id -1 instead of throwing, and event logs are always saved.
        /// </summary>
        public override LogInfo Execute(IDisplayManagerBase info)
        {
            ValidateUpdate(info);
            LogInfo retVal = new LogInfo(info.DbConnectionString, info.CurrentEmployee?.Id ?? -1, DateTime.UtcNow);
            ManageUpdate(retVal, info.EventManager, true);
            return retVal;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only the moved tool is announced; the old and new master tools get no
            // MasterToolUpdateEvent from this class.
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(new List<int> { mToolId }); //Find and inform anyone watching
            //inform maintenance record chages on this tool as well
            eventAggregator.GetEvent<ToolMaintenanceUpdateEvent>().Publish(mToolId);
        }

        /// <summary>
        /// Calling this throws, so the change stays local only.
        /// </summary>
        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            //Should be not supported but needed for whatever implements work orders
            throw new NotSupportedException();
        }
    }
}
