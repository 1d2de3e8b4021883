using System;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    //  The locker hub's hardware layer on a device: its CBI board, found on a serial port, is the door control
    internal class HwAbstractionLayer : ILockerHubHAL
    {
        public string CbiVersion { get; set; }

        public IHardwareCommandExecuter DoorControlInterface { get; set; }

        public DropChute.IDropChuteDoors DropChuteDoorInterface { get; set; }

        public DropChute.IDropChuteScanner DropChuteScannerInterface { get; set; }

        public IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
        {
            return new Initializer(deviceInfo, hw);
        }

        public void Shutdown(Action<ConditionCodes> callback)
        {
            if (DoorControlInterface != null)
            {
                DoorControlInterface.Dispose();
                DoorControlInterface = null;
            }
            callback?.Invoke(ConditionCodes.NoError);
        }
    }
}
