using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfScheduledReport : ILoggable
    {
        [DataMember, IsDbForeignKey]
        public int LocationId { get; set; }

        [DataMember, ExcludeFromUpdateTest]
        public int Id { get; set; }

        [DataMember, ExcludeFromUpdateTest]
        public bool Delete { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// The <see cref="ReportTypes"/> ID of this report, if it's
        /// a standard report. Standard reports can be sent to
        /// tool USBs. 
        /// 
        /// When <see cref="ReportCustomId"/> is not null, this should be null.
        /// </summary>
        [DataMember]
        public ReportTypes? ReportStandardId { get; set; }

        /// <summary>
        /// An optional FK pointing to an <see cref="IDbTable.Table.Reports"/> row
        /// associated with this scheduled report. Custom reports generated according
        /// to the row CAN NOT be sent to USBs at the tools.
        /// 
        /// When <see cref="ReportStandardId"/> is not null, this should be null.
        /// </summary>
        [DataMember, IsDbForeignKey]
        public int? ReportCustomId { get; set; }

        [DataMember]
        public ReportAttachmentTypes AttachmentType { get; set; }

        /// <summary>
        /// The destination employee ID. This is either this field or the destination group ID.
        /// </summary>
        [DataMember, IsDbForeignKey]
        public int? DestEmployeeId { get; set; }

        /// <summary>
        /// The destination group ID. This is either this field or the destination employee ID.
        /// </summary>
        [DataMember, IsDbForeignKey]
        public int? DestGroupId { get; set; }

        [DataMember]
        public Languages Language { get; set; }

        /// <summary>
        /// Format string that will be used to display date and time generated reports.
        /// </summary>
        [DataMember]
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// One of the values from <see cref="TimeZoneInfo.GetSystemTimeZones"/>.Id.
        /// This tells us what timezone to use to generate the report, and what timezone
        /// reports are being scheduled to show up at. We assume that someone in one time
        /// zone will always schedule a report not for the current day, but rather for a
        /// particular day at the same local time in their time zone.
        /// </summary>
        [DataMember]
        public string TimeZoneId { get; set; }

        /// <summary>
        /// TimeOfDay expressed in minutes. For example, business shift at 7:00 am
        /// is 420 minutes (7 * 60).
        /// </summary>
        [DataMember]
        public int TimeOfDayMinutes { get; set; }

        /// <summary>
        /// Generate a <see cref="DateTime"/> for the next scheduled
        /// report at a given date. Because of differing time zones,
        /// I'm treating all times to be ABSOLUTE. That means that
        /// if someone in an Eastern time zone schedules a report for
        /// 7:00 am to run daily, that report will be generated at the
        /// same time in all time zones, regardless of where this service is.
        /// </summary>
        /// <param name="fromNow">We'll return the next time AFTER this date.</param>
        /// <returns></returns>
        public DateTime GetNextScheduledTime(DateTime fromNow)
        {
            // preconvert the argument times to the specified system time zone, so
            // that we don't have to worry about timezones after this.
            var fromHere = ConvertTimeCheckDaylightSavings(fromNow, TimeZoneInfo.Utc.Id, this.TimeZoneId);
            // the time of day
            var timeOfDay = TimeSpan.FromMinutes(this.TimeOfDayMinutes);

            // fromNow is treated as UTC and fromHere is wall-clock time in TimeZoneId. When both
            // DayOfWeek and DayOfMonth are set, DayOfWeek wins.
            if (this.DayOfWeek != null)
            {
                // the next day of the week this should run
                var currentDayOfWeek = (DaysOfWeek)(int)(Math.Pow(2, (int) fromHere.DayOfWeek));
                // A day's bit is 2^(int)DayOfWeek with Sunday as 0, so Thursday is 16, and the
                // mask 81 includes it.
                if ((this.DayOfWeek.Value & (int) currentDayOfWeek) == (int) currentDayOfWeek)
                {
                    // the report is scheduled for today
                    var todayAtReportTime = new DateTime(fromHere.Year, fromHere.Month, fromHere.Day) + timeOfDay;
                    // The comparison is strict: a run time equal to fromHere is not returned and
                    // moves to the next matching day.
                    if (fromHere < todayAtReportTime)
                    {
                        // if it will run later today, run it later today
                        return ConvertTimeCheckDaylightSavings(todayAtReportTime, this.TimeZoneId, TimeZoneInfo.Utc.Id);
                    }
                }
                // if the regularly scheduled report occurs today, but not before now run it next week
                // if the regularly scheduled report does not occur today, run it whichever next day it occurs on
                for (int d = 1; d <= 7; d++)
                {
                    // Going up to 7 days lets a mask containing only today's bit find the same
                    // weekday next week.
                    var thatDay = fromHere.AddDays(d);
                    var thatDayOfWeek = (DaysOfWeek)(int)(Math.Pow(2, (int)thatDay.DayOfWeek));
                    // A mask with none of the bits 1 to 64 set, such as 0, never matches, and the
                    // method falls through to the exception.
                    if ((this.DayOfWeek.Value & (int)thatDayOfWeek) == (int)thatDayOfWeek)
                    {
                        // Only the date of thatDay is kept; the scheduled time of day replaces
                        // fromHere's clock time.
                        var nextReportDate = new DateTime(thatDay.Year, thatDay.Month, thatDay.Day) + timeOfDay;

                        return ConvertTimeCheckDaylightSavings(nextReportDate, this.TimeZoneId, TimeZoneInfo.Utc.Id);
                    }
                }
            }
            else if (this.DayOfMonth != null)
            {
                // -1 or a day past the month's end clamps to the last day, so 31 in a 30-day month
                // runs on the 30th. Other values below 1 make the DateTime constructor throw.
                var daysInCurrentMonth = DateTime.DaysInMonth(fromHere.Year, fromHere.Month);
                // day of month of the run, or the last day of the month
                var dateTimeOfRun =
                    this.DayOfMonth == -1
                    || this.DayOfMonth > daysInCurrentMonth
                    ? new DateTime(fromHere.Year, fromHere.Month, daysInCurrentMonth) + timeOfDay
                    : new DateTime(fromHere.Year, fromHere.Month, this.DayOfMonth.Value) + timeOfDay;

                // A run exactly at fromHere counts as passed and moves to next month.
                if (fromHere >= dateTimeOfRun)
                {
                    // Starting from the 1st keeps AddMonths from clamping the day. The last-day
                    // rule is then applied again using the next month's length.
                    var nextMonth = new DateTime(fromHere.Year, fromHere.Month, 1).AddMonths(1);
                    var daysInNextMonth = DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month);
                    var dayOfRun = this.DayOfMonth == -1 || this.DayOfMonth > daysInNextMonth ? daysInNextMonth : this.DayOfMonth.Value;
                    dateTimeOfRun = new DateTime(nextMonth.Year, nextMonth.Month, dayOfRun) + timeOfDay;
                }

                // convert back to the universal time
                return ConvertTimeCheckDaylightSavings(dateTimeOfRun, this.TimeZoneId, TimeZoneInfo.Utc.Id);
            }

            // Reached when the DayOfWeek mask matches no day or both recurrence fields are null.
            var message = "GetNextScheduledTime in failed to get a valid datetime for the next scheduled report";
            throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidArgument,
                ConditionLocations.UpdateAtService,
                message), null);
        }

        /// <summary>
        /// Converts between system time zone IDs. An unknown zone ID is not caught here.
        /// </summary>
        private DateTime ConvertTimeCheckDaylightSavings(DateTime date, string fromTimeZoneInfoId, string toTimeZoneInfoId)
        {
            try
            {
                // This throws ArgumentException for a wall-clock time that does not exist in the
                // source zone, such as one skipped when clocks go forward.
                return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(date, fromTimeZoneInfoId, toTimeZoneInfoId);
            }
            catch(ArgumentException)
            {
                // Retrying one hour later moves a skipped time such as 2:30 to 3:30, which is
                // valid when the gap is one hour. A second failure propagates.
                return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(date.AddHours(1), fromTimeZoneInfoId, toTimeZoneInfoId);
            }
        }

        /// <summary>
        /// Which days of the week should this report be regenerated on?
        /// Either this field or <see cref="DayOfMonth"/> should be filled
        /// in, but not both, which defines the recurrence of the report run.
        /// 
        /// Value should be checked against <see cref="DaysOfWeek"/> by adding
        /// 2^Day-1 for each day in the bitmask. ie. Sun + Thu + Sat = 1 + 16 + 64 = 81.
        /// </summary>
        [DataMember]
        public int? DayOfWeek { get; set; }

        /// <summary>
        /// On which day of the month should this report be regenerated.
        /// If the month is shorter than the value here, the report will
        /// be forced to run on the last day of the month. A value of -1
        /// also runs the report on the last day of the month.
        ///
        /// Either this field or <see cref="DayOfWeek"/> should be filled
        /// in, but not both, which defines the recurrence of the report run.
        /// </summary>
        [DataMember]
        public int? DayOfMonth { get; set; }

        /// <summary>
        /// Returns a string representation of the object's data.
        /// </summary>
        /// <returns></returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(LocationId)} = {LocationId}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append("Description = " + Description + "; ");

            // ReportStandardId is omitted when null, while the other nullable fields are written
            // as empty values.
            if (ReportStandardId != null)
            {
                sb.Append("ReportStandardId = " + ReportStandardId.Value + "; ");
            }

            sb.Append("ReportCustomId = " + ReportCustomId + "; ");
            sb.Append($"{nameof(AttachmentType)} = {AttachmentType}; ");
            sb.Append($"{nameof(DestEmployeeId)} = {DestEmployeeId}; ");
            sb.Append($"{nameof(DestGroupId)} = {DestGroupId}; ");
            sb.Append($"{nameof(Language)} = {Language}; ");
            sb.Append("DateTimeFormat = " + DateTimeFormat + "; ");
            sb.Append("TimeZoneId = " + TimeZoneId + "; ");
            sb.Append($"{nameof(TimeOfDayMinutes)} = {TimeOfDayMinutes}; ");
            sb.Append($"{nameof(DayOfWeek)} = {DayOfWeek}; ");
            sb.Append($"{nameof(DayOfMonth)} = {DayOfMonth}; ");
            return sb.ToString();
        }
    }
}
