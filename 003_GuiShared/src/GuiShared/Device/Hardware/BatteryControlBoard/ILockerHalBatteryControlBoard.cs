using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Interfaces;

namespace GuiShared.Device.Hardware.BatteryControlBoard
{
    //  What a locker's battery-control board gives its hardware layer: batteries, door, system power
    public interface ILockerHalBatteryControlBoard
    {
        IBatteryStatusProvider BatteryStatusInterface { get; set; }
        IDoorStatusProvider DoorStatusInterface { get; set; }
        /// <summary>
        /// System power is driven through a plain command executer rather than a status provider.
        /// </summary>
        IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }
    }
}
