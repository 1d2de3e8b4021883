namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Why a tool status was set or cleared (kept with the status change's event log)
    /// </summary>
    public enum StatusLogReasons
    {
        NotSet = 0,
        Unknown,
        AutoStatus,
        UserReported,
        UserSelectedReturnToolManaged,
        LockoutDoorOpenFailed,
    }
}
