/*
 * Receives the service's calls on the duplex channel and acts on those addressed to this device's
 * serial number. Conditions go to the callback given at construction, pulse requests publish
 * ServiceConnectionPulseEvent, and each data change is wrapped in a GuiUpdater and applied by
 * Apply. ConcurrencyMode.Multiple with no synchronization context means these handlers run on WCF
 * worker threads, possibly several at once. Calls for another serial number are logged as warnings
 * and dropped.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Common;
using GuiShared.GuiUpdaters;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    //  The device's side of the duplex channel: the service's calls for this device's serial number, its changes applied through the GuiUpdaters
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ServiceCallbacks : IDeviceServiceCallback
    {
        private readonly IDisplayManagerBase mInfo;
        private readonly string mSerialNumber;
        /// <summary>
        /// May be null, in which case ConditionChanged only logs the condition.
        /// </summary>
        private readonly Action<ConditionLocations, ConditionInfo> mConditionCallback;

        public ServiceCallbacks(IDisplayManagerBase info, string serialNumber, Action<ConditionLocations, ConditionInfo> conditionCallback)
        {
            mInfo = info;
            mSerialNumber = serialNumber;
            mConditionCallback = conditionCallback;
        }

        public void ConditionChanged(string serialNumber, ConditionInfo condition)
        {
            if (IsForThisDevice(serialNumber))
            {
                Log.Write($"Service reports {condition.DevInfo()}");
                mConditionCallback?.Invoke(condition.Location, condition);
            }
        }

        public void PulseRequest(string serialNumber)
        {
            if (IsForThisDevice(serialNumber))
            {
                mInfo.EventManager.GetEvent<Events.ServiceConnectionPulseEvent>().Publish(true);
            }
        }

        public void ToolQuantityMonitorUpdate(string serialNumber, WcfToolQuantityMonitor update) => Apply(serialNumber, new ToolQuantityMonitorGuiUpdater(update));
        /// <summary>
        /// The third argument is true when this program is not a device program; the updater gets
        /// it alongside this device's serial number.
        /// </summary>
        public void DeviceUpdate(string serialNumber, WcfDeviceUpdate update) => Apply(serialNumber, new DeviceGuiUpdater(update, mSerialNumber, !mInfo.GuiType.IsDevice(), mInfo.UserDefinedFieldCache));
        public void DrawerSyncUpdate(string serialNumber, WcfDeviceDrawerSyncInfo update) => Apply(serialNumber, new DeviceDrawerSyncGuiUpdater(update));
        public void EventLogsAdded(string serialNumber, List<WcfEventLog> eventLogs) => Apply(serialNumber, new EventLogGuiUpdater(eventLogs), true);
        public void LocationTreeUpdate(string serialNumber, WcfLocationClosure[] update) => Apply(serialNumber, new LocationTreeGuiUpdater(update));
        public void PocketUpdate(string serialNumber, WcfPocket update) => Apply(serialNumber, new PocketGuiUpdater(update));
        public void LocationContactUpdate(string serialNumber, WcfIdRelation update) => Apply(serialNumber, new LocationContactGuiUpdater(update));
        public void ToolUpdate(string serialNumber, WcfToolUpdate update) => Apply(serialNumber, new ToolGuiUpdater(update, mInfo.UserDefinedFieldCache));

        public void LocationUpdate(string serialNumber, WcfLocationUpdate update)
        {
            // For a program whose info object is not an IDeviceInfoBase, deviceLocationId is null,
            // so the updater gets false and -2 in place of a location id.
            var deviceLocationId = (mInfo as IDeviceInfoBase)?.DeviceLocation.Id;
            Apply(serialNumber, new LocationGuiUpdater(update, deviceLocationId != null, mInfo.UserDefinedFieldCache, deviceLocationId ?? -2));
        }

        //  Saves the service's change in this program's database and announces it, as the program's own change is saved (its event logs are the
        //  service's, but for pushed event logs, which are the change itself)
        private void Apply(string serialNumber, IGuiUpdaterManager updater, bool saveEventLogs = false)
        {
            if (IsForThisDevice(serialNumber))
            {
                try
                {
                    // The catch below stops a failed update from propagating back into the
                    // service's call; the failure is logged with the updater's type name and the
                    // update is dropped.
                    updater.ManageUpdate(new LogInfo(mInfo.DbConnectionString, -1, DateTime.UtcNow), mInfo.EventManager, saveEventLogs);
                }
                catch (Exception ex)
                {
                    Log.Write(Log.Type.Error, $"Service update {updater.GetType().Name} not applied: {ex}");
                }
            }
        }

        private bool IsForThisDevice(string serialNumber)
        {
            // Case-insensitive, so 'ab12' matches 'AB12'; a null serial number never matches and
            // is logged as ignored.
            if (string.Equals(serialNumber, mSerialNumber, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            Log.Write(Log.Type.Warning, $"Service call for {serialNumber} ignored by {mSerialNumber}");
            return false;
        }
    }
}
