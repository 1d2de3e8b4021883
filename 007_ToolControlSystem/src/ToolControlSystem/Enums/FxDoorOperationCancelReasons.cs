using System.ComponentModel;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum FxDoorOperationCancelReasons
    {
        NoError = 0,
        PickAnotherDoor,
        DoorWontOpen,
        DoorWontClose,
        DoorsClosedNotReading,
        RescanBarCode,
        CancelProcess,
        NoBagOrTagAvailable,
        ReopenDoors,
        TagScannerUnresponsive,
        TagsUnreadable,
        ItemSelectedAccidentally,
        BagNotInCompartment,
        TagNotAttached,
        ToolNotAvailable,
        WrongToolInCompartment,
        SkipThisItem,
    }
}
