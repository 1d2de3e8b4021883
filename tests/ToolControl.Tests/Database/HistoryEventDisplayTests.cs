/*
 * Checks EventLogDb.ConvertWcfEventToDisplayEvent on one event at location 11, which sits under
 * 10. For a request covering branch 10 and the event's day, it returns a display row carrying the
 * location's name. It returns null when the request's branch, date range or forensics target does
 * not match.
 */
using System;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class HistoryEventDisplayTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig();

        public void Dispose() => mRig.Dispose();

        //  A live event joins the history of its location's branch, named; other branches, other dates and other forensics targets leave it out
        [Fact]
        public void LiveEvent_ShownForItsBranchAndDates()
        {
            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            mRig.AddLocation(11, LocationTypes.OrgLocation, 10, "Bay");
            mRig.AddLocation(12, LocationTypes.OrgLocation, 1);
            var db = new EventLogDb(mRig.Connection);
            // The event is stamped 03:00 UTC on this day, inside the first one-day window and
            // outside the next one.
            var day = new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            var e = new WcfEventLog { ID = 5, EventTime = day.AddHours(3), ActionID = (LogActions)1, LocationSourceID = 11, ToolID = 7 };

            var shown = db.ConvertWcfEventToDisplayEvent(e, new WcfDbEventStreamRequest(day, day.AddDays(1), 10, "en", "Normal"), null);

            Assert.Equal("Bay", shown.LocationSourceName);
            Assert.Null(db.ConvertWcfEventToDisplayEvent(e, new WcfDbEventStreamRequest(day, day.AddDays(1), 12, "en", "Normal"), null));
            Assert.Null(db.ConvertWcfEventToDisplayEvent(e, new WcfDbEventStreamRequest(day.AddDays(1), day.AddDays(2), 10, "en", "Normal"), null));
            // This request targets tool 8, while the event belongs to tool 7.
            Assert.Null(db.ConvertWcfEventToDisplayEvent(e, new WcfDbEventStreamRequest(day, day.AddDays(1), EventLogDataTypes.Tools, 8, "Tool 8", "en"), null));
        }
    }
}
