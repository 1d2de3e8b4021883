/*
 * Turns a scheduled report's day and time fields into two display strings. The first gives the
 * days and the time in the current UI culture, followed by the time zone id. The second gives the
 * attachment type and the date-time format.
 */
using System;
using System.Globalization;
using System.Linq;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Wcf.Extended
{
    public static class DayTimeFormatting
    {
        public static void InitScheduledReportTimeDisplay(WcfScheduledReport report, out string timePretty, out string formatPretty)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            string days;
            if (report.DayOfWeek != null)
            {
                // DayOfWeek is a bit mask with bit 0 for Sunday. For example, 34 (bits 1 and 5)
                // gives Monday, Friday, and a mask of 0 gives no day names.
                days = string.Join(", ", Enumerable.Range(0, 7).Where(d => (report.DayOfWeek.Value & (1 << d)) != 0)
                    .Select(d => culture.DateTimeFormat.GetDayName((DayOfWeek)d)));
            }
            else if (report.DayOfMonth == -1)
            {
                // A day of month of -1 marks the last day; any other value is printed as a number.
                days = GUIStrings.LastDayOfMonth;
            }
            else
            {
                days = GUIStrings.DayOfMonth + " " + report.DayOfMonth;
            }
            // The minutes after midnight are added to today's date only so the time can be
            // formatted. For example, 570 gives 9:30 AM in en-US.
            timePretty = $"{days} {DateTime.Today.AddMinutes(report.TimeOfDayMinutes).ToString("t", culture)} ({report.TimeZoneId})";
            formatPretty = $"{report.AttachmentType}, {report.DateTimeFormat}";
        }
    }
}
