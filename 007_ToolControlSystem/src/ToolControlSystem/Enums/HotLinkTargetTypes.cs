using System.ComponentModel;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum HotLinkTargetTypes
    {
        DashboardTab = 0,
        LocationsTab,
        GroupsTab,
        EmployeesTab,
        ToolsTab,
        ToolsTabMaintenanceSubTab,
        ToolsOverlay,
        PersonalToolsOverlay,
        HistoryTabForensics,
        EmployeeSignature,
        IssuedToolCustodyTransferFromEmployee,
        ToolQuantityUpdate,
        ToolStatesIssuedSubTabMgdOut,
    }
}
