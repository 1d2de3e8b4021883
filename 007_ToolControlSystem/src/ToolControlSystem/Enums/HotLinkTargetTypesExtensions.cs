namespace ToolControlSystem.Enums
{
    public static class HotLinkTargetTypesExtensions
    {
        /// <summary>
        /// A target that opens a tab of the admin client (or a sub tab of one)
        /// </summary>
        public static bool IsTabTarget(this HotLinkTargetTypes type)
        {
            switch (type)
            {
                case HotLinkTargetTypes.DashboardTab:
                case HotLinkTargetTypes.LocationsTab:
                case HotLinkTargetTypes.GroupsTab:
                case HotLinkTargetTypes.EmployeesTab:
                case HotLinkTargetTypes.ToolsTab:
                case HotLinkTargetTypes.ToolsTabMaintenanceSubTab:
                case HotLinkTargetTypes.HistoryTabForensics:
                case HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut:
                    return true;
                default:
                    return false;
            }
        }
    }
}
