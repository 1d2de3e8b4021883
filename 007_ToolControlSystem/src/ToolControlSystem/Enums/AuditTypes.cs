using System;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// How an audit confirms each tool (AuditTypes.ConfirmationType)
    /// </summary>
    [Flags]
    public enum AuditConfirmationTypes
    {
        UserConfirmation = 1,
        ConfirmProperSlot = 2,
        ConfirmAll = 4,
        VerifyIssue = 8,
    }

    /// <summary>
    /// Which tools an audit covers and what it may report (AuditTypes.ToolType)
    /// </summary>
    [Flags]
    public enum AuditToolTypes
    {
        AllToolTypesAuditsOnly = 1,
        KitToolsAuditsOnly = 2,
        Damaged = 4,
        MaintenanceTag = 8,
        OpenDrawer = 16,
        OutOfService = 32,
        ReportEmptySlot = 64,
    }
}
