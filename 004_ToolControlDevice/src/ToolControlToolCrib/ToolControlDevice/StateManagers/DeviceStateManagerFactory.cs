/*
 * Chooses the state manager class for a device from its configured hardware type. Each pair of
 * hardware variants shares one manager, and an unlisted type throws NotImplementedException.
 */
using ToolControlDevice.Events;
using ToolControlDevice.Hardware;
using ToolControlSystem.Enums;

namespace ToolControlDevice.StateManagers
{
    public static class DeviceStateManagerFactory
    {
        public static IStateManager GetHardwareLayer(IDeviceInfo deviceInfo)
        {
            // Each manager is built with the device info alone, so RotaryTambourStateManager's
            // optional testMode keeps its default of false.
            switch (deviceInfo.DeviceParameters.HardwareConfig)
            {
                case DeviceHardwareTypes.TOOL_CRIB_SERIES:
                    return new ToolCribStateManager(deviceInfo);
                case DeviceHardwareTypes.TOOLBOX_MORSE_SEQUENCED:
                case DeviceHardwareTypes.TOOLBOX_MORSE_PARALLEL:
                    return new ToolboxStateManager(deviceInfo);
                case DeviceHardwareTypes.TOOL_LOCKER_ALLEN_BRADLEY_MORSE_CODE:
                case DeviceHardwareTypes.TOOL_LOCKER_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB:
                    return new LockerStateManager(deviceInfo);
                case DeviceHardwareTypes.ROTARY_3X4_HUB_ALLEN_BRADLEY:
                case DeviceHardwareTypes.ROTARY_HUB_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB:
                    return new LockerHubStateManager(deviceInfo);
                case DeviceHardwareTypes.PORTAL_ALLEN_BRADLEY_8_SENSOR:
                case DeviceHardwareTypes.PORTAL_ALLEN_BRADLEY_12_SENSOR:
                    return new PortalStateManager(deviceInfo);
                case DeviceHardwareTypes.ROTARY_TAMBOUR_ALLEN_BRADLEY_8_SENSOR:
                case DeviceHardwareTypes.ROTARY_TAMBOUR_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB:
                    return new RotaryTambourStateManager(deviceInfo);

                // A hardware type with no case here throws NotImplementedException, and no state
                // manager is created.
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
