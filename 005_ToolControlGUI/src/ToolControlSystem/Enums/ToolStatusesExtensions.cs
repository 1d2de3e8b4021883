namespace ToolControlSystem.Enums
{
    public static class ToolStatusesExtensions
    {
        /// <summary>
        /// A status that puts the tool in a process (adjustment, inspection) until the process completes
        /// </summary>
        public static bool IsToolProcessStatus(this ToolStatuses status)
        {
            return status == ToolStatuses.InAdjust || status == ToolStatuses.NEEDS_INSPECTION;
        }

        public static bool IsToolProcessStatus(this int statusId)
        {
            return ((ToolStatuses)statusId).IsToolProcessStatus();
        }

        /// <summary>
        /// A status that belongs to the pocket the tool sits in (it locks the pocket) rather than to the tool itself
        /// </summary>
        public static bool IsLockedWithPocket(this ToolStatuses status)
        {
            return status == ToolStatuses.Locked || status == ToolStatuses.StatusIssueLockout;
        }
    }
}
