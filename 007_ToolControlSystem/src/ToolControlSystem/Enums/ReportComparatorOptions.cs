/*
 * Comparison operators for reports, numbered 0 to 4 in declaration order.
 */
namespace ToolControlSystem.Enums
{
    public enum ReportComparatorOptions
    {
        Equal = 0,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
    }
}
