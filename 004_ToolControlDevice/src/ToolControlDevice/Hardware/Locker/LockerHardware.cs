using System;
using System.Collections.Generic;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    //  The RFID locker as the device's main hardware: its hardware layer (battery-control board and RFID reader);
    //  the door locks itself when closed, and a closing door while someone is logged in ends the session once the tags are read
    public class LockerHardware : IMainHwInterface
    {
        private const int REMOVE_POWER_SECONDS = 30;

        public IDeviceInfo Info { get; }
        public ILockerHAL HardwareLayer { get; }
        public WcfDeviceParameters DeviceParameters => Info.DeviceParameters;
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        public bool IsSimulator => false;
        public bool SupportsLogin => true;
        public bool SupportsLogout => false;
        public string HwInfo => "RFID locker " + DeviceParameters.RfidReaderConfig;
        public Action SystemChangesMenuProvider => null;
        public Action TroubleshootingMenuProvider => () => new TagInterfaceRepair(Info, HardwareLayer, null).Launch();

        public LockerHardware(IDeviceInfo info, ILockerHAL hardwareLayer)
        {
            Info = info;
            HardwareLayer = hardwareLayer;
        }

        //------------------------------------------------------------------------------------------
        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            HardwareLayer.GetInitializer(DeviceParameters).Start(result =>
            {
                if (HardwareLayer.DoorStatusInterface != null)
                {
                    HardwareLayer.DoorStatusInterface.DoorStatusUpdated -= OnDoorStatusUpdated;
                    HardwareLayer.DoorStatusInterface.DoorStatusUpdated += OnDoorStatusUpdated;
                }
                resultCallback(result);
            });
        }

        //------------------------------------------------------------------------------------------
        private void OnDoorStatusUpdated(DoorStatusData status)
        {
            if (!status.IsClosed || !Info.IsEmployeeLoggedIn || HardwareLayer.TagReaderInterface == null)
            {
                return;
            }
            var hadToolUpdates = false;
            try
            {
                hadToolUpdates = HardwareLayer.TagReaderInterface.ReadTags().ReadTagInfoList.Count > 0;
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            Info.EventManager.GetEvent<Events.RfidHardwareReadyForLogout>().Publish(hadToolUpdates);
        }

        //------------------------------------------------------------------------------------------
        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            resultCallback(ConditionCodes.NONE);
        }

        //------------------------------------------------------------------------------------------
        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            resultCallback(ConditionCodes.NONE, hardwareMonitor);
        }

        //------------------------------------------------------------------------------------------
        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            resultCallback(ConditionCodes.NotSupportedError);
        }

        //------------------------------------------------------------------------------------------
        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            HardwareLayer.Shutdown(removePower ? REMOVE_POWER_SECONDS : 0, emergencyShutdown, callback);
        }
    }
}
