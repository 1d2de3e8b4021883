/*
 * Kinds of report, shown through a localizing type converter; the last three names are aliases
 * sharing the values of PendingUpdate, NotificationDiagnostics and ReportsDiagnostics.
 */
using System.ComponentModel;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum ReportTypes
    {
        ToolsIssued = 0,
        IssuedToolStates,
        ToolStatusStates,
        PendingUpdate,
        NotificationDiagnostics,
        ReportsDiagnostics,
        PendingUpdateReport = PendingUpdate,
        NotificationDiagnosticReport = NotificationDiagnostics,
        ReportsDiagnosticReport = ReportsDiagnostics,
    }
}
