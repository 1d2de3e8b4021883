using System;
using System.ComponentModel;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// What a status does to a tool; stored as the flag columns of the StatusTypes table
    /// </summary>
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum StatusTypeBehaviors
    {
        None = 0,
        GenerateWarning,
        GenerateAlert,
        HideIssuedTool,
        UndefinedState,
    }

    /// <summary>
    /// Andon light behavior of a status (StatusTypes.AndonCustomBehavior, 0 to 2)
    /// </summary>
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum StatusTypeAndonCustomBehaviors
    {
        None = 0,
        Warning = 1,
        Alert = 2,
    }

    [Flags]
    public enum StatusTypeSupportedDevices
    {
        NotSet = 0,
        Toolbox = 1 << 0,
        ToolboxTool = 1 << 1,
        Locker = 1 << 2,
        LockerTool = 1 << 3,
        Toolcrib = 1 << 4,
        ToolcribTool = 1 << 5,
        LockerHub = 1 << 6,
        LockerHubTool = 1 << 7,
        LockerHubToolDropOff = 1 << 8,
        PickupPortal = 1 << 9,
        PickupPortalTool = 1 << 10,
        Cab = 1 << 11,
        ToolDropOffLocation = LockerHubToolDropOff,
        NoKiosk = Toolbox | ToolboxTool | Locker | LockerTool | Toolcrib | ToolcribTool | LockerHub | LockerHubTool | LockerHubToolDropOff | PickupPortal | PickupPortalTool | Cab,
    }
}
