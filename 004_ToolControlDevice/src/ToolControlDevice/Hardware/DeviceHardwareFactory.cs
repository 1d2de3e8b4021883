/*
 * Maps the configured DeviceHardwareTypes to the IMainHwInterface that drives it, with each of the
 * five pairs of related types sharing one hardware class. Any unlisted type throws
 * NotImplementedException. In test mode, the toolbox and the locker each get a battery status
 * mock, and the locker hub and rotary tambour receive isTestMode for both of their flags.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlHardware.LockBoardPi;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware
{
    //  The device's main hardware by its hardware type
    public static class DeviceHardwareFactory
    {
        //  the lock board program runs on this machine's side of the device, on its default port
        private const string LOCK_BOARD_ADDRESS = "127.0.0.1";

        /// <summary>
        /// deviceInfo is passed on to every hardware class; deviceParameters is read here only for
        /// HardwareConfig.
        /// </summary>
        public static IMainHwInterface GetMainHwInterface(IDeviceInfo deviceInfo, WcfDeviceParameters deviceParameters, bool isTestMode)
        {
            switch (deviceParameters.HardwareConfig)
            {
                case DeviceHardwareTypes.TOOLBOX_MORSE_SEQUENCED:
                case DeviceHardwareTypes.TOOLBOX_MORSE_PARALLEL:
                    // Outside test mode, null is passed where the battery status mock would go.
                    return new ToolboxHardware(deviceInfo, new ToolboxHAL(LOCK_BOARD_ADDRESS, new LockBoardSettings().Port,
                        isTestMode ? new LockBoard_PI.BatteryStatusProviderMock() : null));

                case DeviceHardwareTypes.TOOL_LOCKER_ALLEN_BRADLEY_MORSE_CODE:
                case DeviceHardwareTypes.TOOL_LOCKER_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB:
                    // The locker gets a new HwAbstractionLayer. In test mode it also gets the
                    // battery status mock, which LockerHardware.Initialize installs over the
                    // provider set by the layer's initializer.
                    return new Locker.LockerHardware(deviceInfo, new Locker.HwAbstractionLayer(),
                        isTestMode ? new GuiShared.Device.Hardware.BatteryControlBoard.BatteryStatusProviderMock() : null);

                case DeviceHardwareTypes.PORTAL_ALLEN_BRADLEY_8_SENSOR:
                case DeviceHardwareTypes.PORTAL_ALLEN_BRADLEY_12_SENSOR:
                    return new Portal.PortalHardware(deviceInfo);

                case DeviceHardwareTypes.ROTARY_3X4_HUB_ALLEN_BRADLEY:
                case DeviceHardwareTypes.ROTARY_HUB_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB:
                    return new LockerHub.LockerHubHardware(deviceInfo, isTestMode, isTestMode);

                case DeviceHardwareTypes.ROTARY_TAMBOUR_ALLEN_BRADLEY_8_SENSOR:
                case DeviceHardwareTypes.ROTARY_TAMBOUR_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB:
                    return new RotaryTambour.RotaryTambourHardware(deviceInfo, isTestMode, isTestMode);

                default:
                    // Any other hardware type has no main hardware here, and the call fails.
                    throw new System.NotImplementedException();
            }
        }
    }
}
