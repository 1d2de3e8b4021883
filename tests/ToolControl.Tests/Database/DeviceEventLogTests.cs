using System;
using System.Collections.Generic;
using ToolControl.Database.Update;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class DeviceEventLogTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("TC000042");

        public void Dispose() => mRig.Dispose();

        //  The device's own events (the crib's attendant in and out, a drawer audited, a diagnostics screen opened, a battery ejected)
        //  are kept on its database as DeviceInfo.SaveEventLogsToDatabase writes them, filed under the device's parent location
        [Fact]
        public void DeviceEvents_AreSavedUnderTheDevicesParent()
        {
            // The info must carry device 2, parent location 1 and employee 1, the values the count
            // below filters on.
            var info = mRig.DeviceEventInfo;
            var logs = new List<WcfEventLog>
            {
                AccessLogBuilder.ToolCribAttendantLogin(info),
                AccessLogBuilder.ToolCribAttendantLogout(info),
                AuditLogBuilder.DrawerAudited(true, info, 3, new WcfAuditType { Id = 1, Name = "Weekly" }),
                DiagnosticsLogBuilder.DiagnosticsModeStarted(info, "Rotary Tambour Diagnostics"),
                BatteryLogBuilder.Ejected(null, "B-1", 2, false, info),
            };

            // All five logs go in one call. Each must be filed under parent 1, device 2 and
            // employee 1 for the count to reach five.
            new EventLogDb(mRig.Connection).AddEventLogs(logs);

            // The expected count is cast to long so its type matches the value Scalar returns. An
            // int would not compare equal to it.
            Assert.Equal((long)logs.Count, mRig.Scalar("SELECT COUNT(*) FROM EventLog WHERE ParentSourceID = 1 AND DeviceID = 2 AND EmployeeID = 1"));
        }
    }
}
