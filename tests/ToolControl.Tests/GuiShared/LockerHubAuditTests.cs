using System.Collections.Generic;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    public class LockerHubAuditTests
    {
        //  The hub's audit answers are kept on the device's database as its audit saves them (SingleCompartmentAuditVM builds them, with no
        //  parent for the holder's location): the tool in its compartment confirmed, and one declined while issued, naming who has it and the work order
        [Fact]
        public void CompartmentAudited_IsKeptOnTheDeviceDatabase()
        {
            using var rig = new UpdateRig("LH000042");
            // Tool 501 is the one audited in compartment 12.
            rig.AddTool(501, 501, IssueBehavior.Durable);
            var auditType = new WcfAuditType { Id = 3, Name = "Weekly" };
            var logs = new List<WcfEventLog>
            {
                AuditLogBuilder.CompartmentAudited(true, rig.DeviceEventInfo, 12, 501, null, null, null, null, null, auditType),
                AuditLogBuilder.CompartmentAudited(false, rig.DeviceEventInfo, 12, 501, 1, 2, null, null, "WO-1", auditType),
            };

            new EventLogDb(rig.Connection).AddEventLogs(logs);

            // Both answers are saved, each with compartment 12 as Drawer, tool 501, audit type 3
            // as DataIdIs and parent source 1.
            Assert.Equal(2L, rig.Scalar($"SELECT COUNT(*) FROM EventLog WHERE Drawer = 12 AND ToolID = 501 AND DataIdIs = 3 AND ParentSourceID = 1"));
            // Only the declined answer carries the affected employee and the work order.
            Assert.Equal("WO-1", rig.Scalar($"SELECT WorkOrder FROM EventLog WHERE ActionID = {(int)LogActions.AuditDeclined} AND AffectedEmployeeID = 1"));
        }
    }
}
