/*
 * Wraps a list of tool change updates for one device location as a GUI updater. Execute takes the
 * user-defined field cache from the display manager before handing off to the base Execute.
 * GetUpdater builds a ToolChangeUpdater from the same updates, the device id and that cache.
 * InternalUpdateToService sends the updates with the device id to the service, and ManageUpdate
 * only publishes a ToolUpdateEvent for the tool ids involved.
 */
using System.Collections.Generic;
using System.Linq;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  Tool changes for a device other than this one: the service passes them on to the device, whose database
    //  holds its tools; they come back here with the next sync
    public class ToolChangeRemoteUpdater : AbstractGuiUpdater
    {
        readonly List<WcfToolChangeUpdate> mUpdates;
        readonly int mDeviceLocationId;
        /// <summary>
        /// Null until Execute runs; GetUpdater passes whatever this holds at the moment it is
        /// called.
        /// </summary>
        IUserDefinedFieldCacheProvider mUdfCache;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolsGui;

        public ToolChangeRemoteUpdater(List<WcfToolChangeUpdate> updates, int deviceLocationId)
        {
            mUpdates = updates;
            mDeviceLocationId = deviceLocationId;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ToolChangeUpdater(mUpdates, new EventLogInfo { DeviceLocationId = mDeviceLocationId }, mUdfCache);
        }

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            // Set before the base Execute so that GetUpdater, if it is called there, does not pass
            // a null cache.
            mUdfCache = info.UserDefinedFieldCache;
            return base.Execute(info);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Ids of zero or below are dropped and duplicates are merged: updates for tools 5, 5,
            // 0 and 7 publish [5, 7].
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdates.Select(u => u.Id).Where(id => id > 0).Distinct().ToList());
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            info.ServiceInterface.ToolChangeUpdates(mUpdates, mDeviceLocationId);
        }

        /// <summary>
        /// The log info and the save flag are ignored; this override only publishes the event.
        /// </summary>
        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
        {
            FireEvents(eventAggregator);
        }
    }
}
