using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Wcf;
using ToolControlSystem.Wcf.Extensions;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    public class LockerHubAuditTests
    {
        //  A compartment's audit answer is logged against its door and tool; an issued tool's log names who has it and where
        [Fact]
        public void CompartmentAudited_NamesDoorToolAndHolder()
        {
            var info = new EventLogInfo { DeviceLocationId = 40, CurrentEmployeeId = 7 };
            var auditType = new WcfAuditType { Id = 3, Name = "Weekly" };

            var issued = AuditLogBuilder.CompartmentAudited(false, info, 12, 501, 9, 55, 50, 2, "WO-1", auditType);
            Assert.Equal(LogActions.AuditDeclined, issued.ActionID);
            Assert.Equal(12, issued.Drawer);
            Assert.Equal(501, issued.ToolID);
            Assert.Equal(9, issued.AffectedEmployeeID);
            Assert.Equal(55, issued.LocationDestID);
            Assert.Equal(50, issued.ParentDestID);
            Assert.Equal("WO-1", issued.WorkOrder);
            Assert.Equal(7, issued.EmployeeID);
            Assert.Equal(3, issued.DataIdIs);

            var inPlace = AuditLogBuilder.CompartmentAudited(true, info, 12, 501, null, null, null, null, null, auditType);
            Assert.Equal(LogActions.AuditConfirmed, inPlace.ActionID);
            Assert.Equal(40, inPlace.LocationDestID);
            Assert.Null(inPlace.AffectedEmployeeID);
        }

        //  The hub's tool list reads the tools in process again only when a step of theirs has ended
        [Fact]
        public void TipProcessTransitions_OnlyEndedStepsComplete()
        {
            Assert.True(TipProcessTransitions.DropOffCompleted.IsComplete());
            Assert.True(TipProcessTransitions.ReceiveCompleted.IsComplete());
            Assert.False(TipProcessTransitions.DropOffStarted.IsComplete());
            Assert.False(TipProcessTransitions.DeliveryStarted.IsComplete());
        }
    }
}
