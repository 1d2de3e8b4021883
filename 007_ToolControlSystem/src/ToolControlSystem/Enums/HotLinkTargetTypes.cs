/*
 * Destinations a hot link can open, implicitly numbered from DashboardTab = 0 to Inventory = 24;
 * the attribute binds LocalizedEnumConverter as the TypeConverter.
 */
using System.ComponentModel;
using ToolControlSystem.Globalization;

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
        Shelf,
        Technique,
        EmployeeIssuedTools,
        TransactionsPage,
        TransactionsPageFilteredOnEmployee,
        ToolControlReportsOnlineUniqueReceiver,
        Workbench,
        MassEditEvents,
        IssuedTool,
        LocationKeyBoxEvents,
        InUseTool,
        Inventory,
        /// <summary>
        /// Aliases map to existing targets, so Employee and EmployeePage both equal EmployeesTab
        /// (3).
        /// </summary>
        Employee = EmployeesTab,
        EmployeePage = EmployeesTab,
        Group = GroupsTab,
        Location = LocationsTab,
        MasterTool = ToolsTab,
        PersonalTool = PersonalToolsOverlay,
        /// <summary>
        /// Forensics and EventLog both equal HistoryTabForensics (8); inserting a member above any
        /// target shifts both that target and its aliases.
        /// </summary>
        Forensics = HistoryTabForensics,
        EventLog = HistoryTabForensics,
    }
}
