using System.ComponentModel;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum DeviceHardwareTypes
    {
        Unrecognized = 0,
        Toolbox = 1,
        Locker = 2,
        RfidToolbox = 3,
        EmulatorToolbox = 4,
        ToolCrib = 5,
        EmulatorLocker = 6,
        LockerHub = 7,
        EmulatorLockerHub = 8,
        Portal = 9,
        EmulatorPortal = 10,
        ControlledAccessBox = 11,
        EmulatorCab = 12,
        RotaryTambour = 13,
        EmulatorRotaryTambour = 14,
    }
}
