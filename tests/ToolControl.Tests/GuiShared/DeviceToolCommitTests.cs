using System;
using System.Collections.Generic;
using Common.EventAggregator;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    public class DeviceToolCommitTests
    {
        [Fact]
        public void ToolsTheLockerFoundTakenAndBroughtBackAreSavedAndAnnounced()
        {
            using var rig = new UpdateRig("LH000042");
            rig.AddTool(10, 10, IssueBehavior.Durable);
            rig.AddTool(11, 11, IssueBehavior.Durable);
            var issuedTools = new IssuedToolDb(rig.Connection);
            issuedTools.Add(new WcfIssuedTool { ToolId = 11, LoggingToolId = 11, EmployeeId = 1, IssuedTime = DateTime.UtcNow, Quantity = 1 });
            var events = new EventManager();
            var announced = new List<int>();
            events.GetEvent<ToolUpdateEvent>().Subscribe(ids => announced.AddRange(ids));

            var issue = new WcfIssuedTool { ToolId = 10, LoggingToolId = 10, EmployeeId = 1, IssuedTime = DateTime.UtcNow, IssueBehavior = IssueBehavior.Direct, Quantity = 1m };
            new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate>
            {
                new WcfToolChangeUpdate(10, null, new WcfIssuedToolUpdate(issue, 1, 1m, 0m, false), null, null, null, null, null, null, null),
                new WcfToolChangeUpdate(11, null, new WcfIssuedToolUpdate(issuedTools.GetById(11), 1, 0m, 1m, false), null, null, null, null, null, null, null),
            }, rig.DeviceEventInfo, null).Execute(1, events, rig.ConnectionString);

            Assert.Equal(10L, rig.Scalar("SELECT ToolID FROM IssuedTools"));
            Assert.Equal(1L, rig.Scalar("SELECT COUNT(*) FROM IssuedTools"));
            Assert.Equal(new[] { 10, 11 }, announced);
        }
    }
}
