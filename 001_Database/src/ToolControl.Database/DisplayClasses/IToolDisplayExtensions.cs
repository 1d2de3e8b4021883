/*
 * Extends tool displays with a case-insensitive text filter over four of their display strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;

namespace ToolControl.Database.DisplayClasses
{
    public static class IToolDisplayExtensions
    {
        public static bool ContainsText(this IToolDisplay tool, string text)
        {
            // A null, empty or blank filter matches every tool.
            if (string.IsNullOrWhiteSpace(text)) return true;
            // Null fields count as empty. The match is an ordinal, case-insensitive substring
            // test, so "wrench" matches "Torque Wrench".
            return new List<string>
                {
                    tool.PrimaryGridData,
                    tool.ToolDescriptionString,
                    tool.IssuedToolDescriptionString,
                    tool.LocationInfo
                }.Any(s =>
                    (s ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
