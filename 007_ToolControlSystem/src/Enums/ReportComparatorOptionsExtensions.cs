/*
 * Turns a report comparison option into its operator symbol, for example GreaterThanOrEqual into
 * ">=".
 */
using System;
namespace ToolControlSystem.Enums
{
    public static class ReportComparatorOptionsExtensions
    {
        public static string CompareString(this ReportComparatorOptions option)
        {
            switch(option)
            {
                case ReportComparatorOptions.Equal:
                    return "=";
                case ReportComparatorOptions.GreaterThan:
                    return ">";
                case ReportComparatorOptions.GreaterThanOrEqual:
                    return ">=";
                case ReportComparatorOptions.LessThan:
                    return "<";
                case ReportComparatorOptions.LessThanOrEqual:
                    return "<=";
                // An option without a case throws NotImplementedException carrying the option's
                // name, unlike the attachment-extension mapping, which falls back to a default.
                default:
                    throw new NotImplementedException(option.ToString());
            }
        }
    }
}
