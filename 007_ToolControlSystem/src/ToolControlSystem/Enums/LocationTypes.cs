using System.ComponentModel;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum LocationTypes
    {
        OrgLocation = 1,
        WorkLocation = 2,
        OpticalToolBox = 3,
        RfidCabinet = 4,
        ToolCrib = 5,
        ToolCribSub = 6,
        LockerHub = 7,
        Portal = 8,
        ControlledAccessBox = 9,
        RotaryTambour = 10,
    }
}
