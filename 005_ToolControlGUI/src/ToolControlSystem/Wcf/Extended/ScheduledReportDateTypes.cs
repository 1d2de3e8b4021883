/*
 * Three named kinds of scheduled report date, with no explicit values.
 */
namespace ToolControlSystem.Wcf.Extended
{
    public enum ScheduledReportDateTypes
    {
        Daily,
        Monthly,
        Last7Calendar,
    }
}
