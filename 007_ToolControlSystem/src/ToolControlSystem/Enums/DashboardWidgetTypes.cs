/*
 * Lists dashboard widget kinds with explicit values 0 to 9, with Undefined as the default zero;
 * the attribute makes TypeDescriptor.GetConverter return LocalizedEnumConverter for this type.
 */
using System.ComponentModel;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum DashboardWidgetTypes
    {
        Undefined = 0,
        SystemStatus = 1,
        DeviceStatusList = 2,
        WorkLocationStatusList = 3,
        EmployeeIssuedToolsBarGraph = 4,
        WorkLocationsIssuedToolsBarGraph = 5,
        DeviceIssuedToolsBarGraph = 6,
        RecentEvents = 7,
        CustomReport = 8,
        DeviceToolStatus = 9,
    }
}
