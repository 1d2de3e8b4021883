/*
 * Checks two IssuedToolDb queries: the tools issued to one employee, and the tagged tools of
 * device 2 with whether each is issued.
 */
using System;
using System.Linq;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class IssuedToolQueryTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void OnlyTheEmployeesIssuedToolsAreListed()
        {
            var db = new IssuedToolDb(mRig.Connection);
            new EmployeeDb(mRig.Connection).Add(new WcfEmployee { Id = 7, LastName = "Lee", HomeLocationId = 1 });
            // Tools 10 and 12 go to employee 1 and tool 11 goes to employee 7, so the list for
            // employee 1 must leave 11 out.
            foreach (var (toolId, employeeId) in new[] { (10, 1), (11, 7), (12, 1) })
            {
                mRig.AddTool(toolId, toolId, IssueBehavior.Durable);
                db.Add(new WcfIssuedTool { ToolId = toolId, LoggingToolId = toolId, EmployeeId = employeeId, IssuedTime = DateTime.UtcNow, Quantity = 1 });
            }

            // The result is sorted here, because the query's own order is not part of what is
            // checked.
            Assert.Equal(new[] { 10, 12 }, db.GetListOfAllIssuedToEmployee(1).Select(t => t.ToolId).OrderBy(id => id));
        }

        [Fact]
        public void TaggedToolsOfTheDeviceComeByTagWithTheirIssuedState()
        {
            foreach (var toolId in new[] { 10, 11, 12 })
            {
                mRig.AddTool(toolId, toolId, IssueBehavior.Durable);
            }
            mRig.Execute("INSERT INTO Tags (Tag, ToolID) VALUES ('B', 10), ('A', 11)");
            new IssuedToolDb(mRig.Connection).Add(new WcfIssuedTool { ToolId = 10, LoggingToolId = 10, EmployeeId = 1, IssuedTime = DateTime.UtcNow, Quantity = 1 });

            // Rows are expected in tag order, A before B. Tool 12 has no tag and does not appear,
            // and only tool 10 is issued.
            Assert.Equal(new[] { (11, "A", false), (10, "B", true) }, new IssuedToolDb(mRig.Connection).GetTaggedToolStatesOfDevice(2));
        }
    }
}
