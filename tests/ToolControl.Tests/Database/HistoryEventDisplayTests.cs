using System;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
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
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.OrgLocation) { Id = 10, Name = "Hangar" }, ParentId = 1 }, false, null));
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.OrgLocation) { Id = 11, Name = "Bay" }, ParentId = 10 }, false, null));
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.OrgLocation) { Id = 12, Name = "Other" }, ParentId = 1 }, false, null));
            var db = new EventLogDb(mRig.Connection);
            var day = new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            var e = new WcfEventLog { ID = 5, EventTime = day.AddHours(3), ActionID = (LogActions)1, LocationSourceID = 11, ToolID = 7 };

            var shown = db.ConvertWcfEventToDisplayEvent(e, new WcfDbEventStreamRequest(day, day.AddDays(1), 10, "en", "Normal"), null);

            Assert.Equal("Bay", shown.LocationSourceName);
            Assert.Null(db.ConvertWcfEventToDisplayEvent(e, new WcfDbEventStreamRequest(day, day.AddDays(1), 12, "en", "Normal"), null));
            Assert.Null(db.ConvertWcfEventToDisplayEvent(e, new WcfDbEventStreamRequest(day.AddDays(1), day.AddDays(2), 10, "en", "Normal"), null));
            Assert.Null(db.ConvertWcfEventToDisplayEvent(e, new WcfDbEventStreamRequest(day, day.AddDays(1), EventLogDataTypes.Tools, 8, "Tool 8", "en"), null));
        }
    }
}
