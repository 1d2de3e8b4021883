using System;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class DeviceSyncTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void LocalIdsRemappedToServiceIds()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            new IssuedToolDb(mRig.Connection).Add(new WcfIssuedTool { ToolId = 10, LoggingToolId = 10, EmployeeId = 1, IssuedTime = DateTime.UtcNow, Quantity = 1 });
            mRig.Execute($"INSERT INTO ToolStatus (ToolID, StatusID, DateApplied) VALUES (10, {(int)ToolStatuses.InAdjust}, '2024-01-01')");
            var local = new WcfDefaultTool(10, "P10", "Tool 10", 10, IssueBehavior.Durable);
            var serviceMaster = new WcfMasterTool { Id = 100020, PartNumber = "P10", Description = "Tool 10", IssueBehavior = IssueBehavior.Durable };

            new DevicePartNumberSyncDb(mRig.Connection, 2, null).RemapDevicePartNumber(new WcfDevicePartNumberSyncInfo
            {
                DeviceDefaultTool = local,
                ServiceDefaultTool = new WcfDefaultTool(100030, "P10", "Tool 10", 100020, IssueBehavior.Durable),
                MasterToolUpdate = new WcfMasterToolUpdate(serviceMaster, new int[0]),
            });
            var tool = new ToolControl.Database.Getters.WcfToolGetter(mRig.Connection).GetByPrimaryKey(10);
            new DeviceToolSyncDb(mRig.Connection, 1, null).RemapTool(new WcfToolUpdate { ToolID = 10, Tool = new WcfTool(tool) { ID = 100010 }, UpdateIssuedTool = true });

            Assert.Equal("100020/100030", mRig.Scalar("SELECT MasterToolID || '/' || DefaultToolID FROM Tools WHERE ID = 100010"));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM Tools WHERE ID = 10 OR MasterToolID = 10"));
            Assert.Equal(100010L, mRig.Scalar("SELECT ToolID FROM ToolStatus"));
            Assert.Equal(100010L, mRig.Scalar("SELECT ToolID FROM IssuedTools WHERE EmployeeID = 1"));
            Assert.Equal(1L, mRig.Scalar($"SELECT COUNT(*) FROM PendingUpdates WHERE ToolID = 100010 AND UpdateType = {(int)PendingUpdateTypes.SubscriptionUpdateTool}"));
        }
    }
}
