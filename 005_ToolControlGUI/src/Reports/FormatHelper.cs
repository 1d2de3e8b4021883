/*
 * Builds the file names and header lines an export carries, using local time and labels from
 * GUIStrings.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Reports
{
    //  The lines and file names an export carries
    public static class FormatHelper
    {
        public static string ExportDefaultFilenameGetter(string name)
        {
            return $"{name} {DateTime.Now:yyyy-MM-dd HHmm}.xlsx";
        }

        public static string FilteredByFormattedGetter(WcfLocation location, List<string> filters)
        {
            var parts = new List<string>();
            if (location != null)
            {
                parts.Add($"{GUIStrings.Location}: {location.DisplayName}");
            }
            // Example: location "Hangar 2" and filters ["Active"] give the localized FilteredBy
            // label followed by "Location: Hangar 2; Active"; a null filter list adds nothing.
            parts.AddRange(filters ?? new List<string>());
            return $"{GUIStrings.FilteredBy}: {string.Join("; ", parts)}";
        }

        public static string RunTimeFormattedGetter()
        {
            return $"{GUIStrings.RunTime}: {DateTime.Now:g}";
        }
    }
}
