/*
 * Numbers device hardware kinds 0 to 19, with emulator counterparts beside several real kinds; the
 * values are plain codes, not flags, and the attribute ties the enum to LocalizedEnumConverter.
 */
using System.ComponentModel;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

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
        /// <summary>
        /// Values 15 to 19 have only these upper-case names.
        /// </summary>
        TOOLBOX_MORSE_PARALLEL = 15,
        TOOL_LOCKER_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB = 16,
        ROTARY_HUB_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB = 17,
        PORTAL_ALLEN_BRADLEY_12_SENSOR = 18,
        ROTARY_TAMBOUR_ALLEN_BRADLEY_POWERED_BY_TOOL_CRIB = 19,
        /// <summary>
        /// These aliases share numbers with earlier members, e.g. TOOLBOX_MORSE_SEQUENCED equals
        /// Toolbox = 1, so ToString on such a value may return either name.
        /// </summary>
        TOOL_CRIB_SERIES = ToolCrib,
        TOOLBOX_MORSE_SEQUENCED = Toolbox,
        TOOL_LOCKER_ALLEN_BRADLEY_MORSE_CODE = Locker,
        ROTARY_3X4_HUB_ALLEN_BRADLEY = LockerHub,
        PORTAL_ALLEN_BRADLEY_8_SENSOR = Portal,
        ROTARY_TAMBOUR_ALLEN_BRADLEY_8_SENSOR = RotaryTambour,
    }
}
