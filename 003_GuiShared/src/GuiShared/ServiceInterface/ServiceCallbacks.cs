using System;
using System.ServiceModel;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace GuiShared.ServiceInterface
{
    //  The device's side of the duplex channel: the service's calls for this device's serial number
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ServiceCallbacks : IDeviceServiceCallback
    {
        private readonly IDisplayManagerBase mInfo;
        private readonly string mSerialNumber;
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

        private bool IsForThisDevice(string serialNumber)
        {
            if (string.Equals(serialNumber, mSerialNumber, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            Log.Write(Log.Type.Warning, $"Service call for {serialNumber} ignored by {mSerialNumber}");
            return false;
        }
    }
}
