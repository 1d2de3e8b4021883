/*
 * Drives the part number, tool and drawer syncers against an UpdateRig database and an
 * IDeviceService made by Answers.Create. The fake service's handler gets the list or drawer that
 * was sent and answers the way the server does, usually with each local id plus 100000. Each test
 * seeds local rows and runs a syncer or the tool conflict handler. It then queries the database to
 * check that every table that pointed at a local id now points at the returned one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GuiShared.ServiceInterface;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  A device's local rows go to the service, played here by a proxy that answers as the server does: with the service's ids
    public class SyncerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own rig and database,
        /// which Dispose releases afterwards.
        /// </summary>
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void PartNumbers_LocalDefaultsAreSent_AndTheServiceIdsReplaceTheLocalOnes()
        {
            // Tool 10 points at master and default tool 10, both local ids that the sync has to
            // replace.
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            // Each sent default tool is echoed back with a service copy whose ids are moved by
            // 100000, so default 10 and its master 10 both become 100010.
            var service = Answers.Create<IDeviceService>((op, args) => ((List<WcfNewToolMasterInfo>)args[0]).Select(sent => new WcfDevicePartNumberSyncInfo
            {
                DeviceDefaultTool = sent,
                ServiceDefaultTool = new WcfDefaultTool(sent.Id + 100000, sent.PartNumber, sent.Description, sent.MasterIdDefault + 100000, sent.IssueBehavior),
                MasterToolUpdate = new WcfMasterToolUpdate(new WcfMasterTool { Id = sent.MasterIdDefault + 100000, PartNumber = sent.PartNumber, Description = sent.Description, IssueBehavior = sent.IssueBehavior }, new int[0]),
            }).ToList());

            // Only the returned ids and the database are checked afterwards.
            var changed = new DevicePartNumberSyncer().SyncWithService(service, mRig.ConnectionString, 2, null);

            // The service id 100010 must be among the ids the syncer reports as changed.
            Assert.Contains(100010, changed);
            // Tool 10 keeps its own id, but both references now point at the service rows: 10 +
            // 100000 = 100010.
            Assert.Equal("100010/100010", mRig.Scalar("SELECT MasterToolID || '/' || DefaultToolID FROM Tools WHERE ID = 10"));
            // No default tool with a local id may remain, so the local row was replaced rather
            // than kept beside the service one.
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM DefaultTools WHERE ID < 100000"));
        }

        [Fact]
        public void Tools_LocalToolsAreSent_AndTakeTheServiceIds_WithTheirIssue()
        {
            // Tool 10 is local, but its master 100020 is already a service id, so only the tool
            // itself needs a new id.
            mRig.AddTool(10, 100020, IssueBehavior.Durable);
            // The issue row refers to tool 10 twice, as ToolId and as LoggingToolId, and both have
            // to follow the tool's new id.
            new IssuedToolDb(mRig.Connection).Add(new WcfIssuedTool { ToolId = 10, LoggingToolId = 10, EmployeeId = 1, IssuedTime = DateTime.UtcNow, Quantity = 1 });
            // Every sent update comes back with the tool's id moved by 100000, so tool 10 becomes
            // 100010.
            var service = Answers.Create<IDeviceService>((op, args) => ((List<WcfToolUpdate>)args[0])
                .Select(sent => new WcfToolUpdate { ToolID = sent.ToolID, Tool = new WcfTool(sent.Tool) { ID = sent.ToolID + 100000 } }).ToList());

            new DeviceToolSyncer().SyncWithService(service, mRig.ConnectionString, 1, null);

            // No tool row is left with a local id: tool 10 was renumbered, not copied.
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM Tools WHERE ID < 100000"));
            // The renumbered tool keeps its master, which was already a service id.
            Assert.Equal(100020L, mRig.Scalar("SELECT MasterToolID FROM Tools WHERE ID = 100010"));
            // Both columns of the issue row now hold 100010.
            Assert.Equal("100010/100010", mRig.Scalar("SELECT ToolID || '/' || LoggingToolID FROM IssuedTools WHERE EmployeeID = 1"));
        }

        [Fact]
        public void Tools_AValueTheServiceHoldsForAnotherToolIsCleared_LoggedAndFlaggedForInventory_ThenSentAgain()
        {
            // This is the conflict the service reports against tool 10's CustomerId value C-1.
            var conflict = new ValidationError(10, FieldTypes.CustomerId, 100099, "C-1");
            var sentAgain = new List<WcfToolUpdate>();
            // The first call still carries CustomerID and fails with a validation fault that holds
            // the conflict. The later call without it is recorded in sentAgain and succeeds,
            // returning id 100010.
            var service = Answers.Create<IDeviceService>((op, args) =>
            {
                var updates = (List<WcfToolUpdate>)args[0];
                // Only the first update is looked at, because the test sends just one.
                if (updates[0].Tool.CustomerID != null)
                {
                    throw new FaultException<CustomFault>(new CustomFault(new ConditionInfo(ConditionCodes.VALIDATION_ERROR, ConditionLocations.WCF), new[] { conflict }));
                }
                sentAgain.AddRange(updates);
                return new List<WcfToolUpdate> { new WcfToolUpdate { ToolID = 10, Tool = new WcfTool(updates[0].Tool) { ID = 100010 } } };
            });
            // The fake only looks at CustomerID. The other constructor values are carried along
            // unchanged.
            var update = new WcfToolUpdate { ToolID = 10, Tool = new WcfTool(100020, 100020, 2, 1, null, 10) { CustomerID = "C-1" } };

            // This handler returns whether a conflict happened along with the log entries, and
            // hands the service's final reply back through results.
            var (hadConflict, logs) = DeviceToolSyncer.ToolUpdateToServiceHandleInfoConflict(new List<WcfToolUpdate> { update }, service, out var results);

            Assert.True(hadConflict);
            // The retry sends the tool exactly once, with the conflicting value cleared to null.
            Assert.Null(Assert.Single(sentAgain).Tool.CustomerID);
            // The cleared tool carries one status, the request for an inventory check.
            Assert.Equal(StatusIds.REQUIRE_INVENTORY_CHECK, Assert.Single(sentAgain[0].ToolStatuses).StatusID);
            // The logs come in order: the clearing first, then the added status.
            Assert.Equal(new[] { LogActions.ToolInfoClearedDueToConflict, LogActions.ToolStatusAdded }, logs.Select(l => l.ActionID));
            // results holds the retry's reply, with the service id 100010.
            Assert.Equal(100010, Assert.Single(results).Tool.ID);
        }

        [Fact]
        public void Drawer_PocketsAndRoisOfADrawerAreSent_AndTakeTheServiceIds()
        {
            mRig.AddTool(10, 100020, IssueBehavior.Durable);
            // ROI 20 and pocket 30 are local ids. Pocket 30 lies in drawer 1 at location 2 and
            // points at ROI 20.
            new RoiDb(mRig.Connection, false).Add(new WcfRoi { ID = 20 });
            new PocketsDb(mRig.Connection, false).Add(new WcfPocket { ID = 30, LocationID = 2, Drawer = 1, ROIID = 20, MasterToolID = 100020, FoamFilePartNumber = "F-1" });
            // Putting tool 10 into pocket 30 makes it the pocket's local tool in the data that is
            // sent.
            mRig.Execute("UPDATE Tools SET PocketID = 30 WHERE ID = 10");
            // The fake first checks the sent ids. It then gives the pocket id 100030 and the ROI
            // id 100020, points the pocket at the new ROI and returns it.
            var service = Answers.Create<IDeviceService>((op, args) =>
            {
                var drawer = (WcfDeviceDrawerSyncInfo)args[0];
                var pocket = Assert.Single(drawer.PocketInfo);
                // Drawer 1, pocket 30, ROI 20 and tool 10 all come from the seeded rows.
                Assert.Equal((1, 30, 20, 10), (drawer.Drawer, pocket.LocalPocketID, pocket.LocalRoiID, pocket.LocalToolID));
                pocket.Pocket.ID = 100030;
                pocket.Pocket.ROIID = 100020;
                pocket.Roi.ID = 100020;
                return new List<WcfPocketSyncData> { pocket };
            });

            new DeviceDrawerSyncer().SyncWithService(service, mRig.ConnectionString, 1, 2, 1, null);

            // The tool follows its pocket to 100030.
            Assert.Equal(100030L, mRig.Scalar("SELECT PocketID FROM Tools WHERE ID = 10"));
            // Exactly one pocket is left, and it points at the new ROI.
            Assert.Equal("100030/100020", mRig.Scalar("SELECT GROUP_CONCAT(ID || '/' || ROIID) FROM Pockets"));
            // Only the service ROI id remains; local ROI 20 is gone.
            Assert.Equal("100020", mRig.Scalar("SELECT GROUP_CONCAT(ID) FROM ROIs"));
        }

        //  A pocket whose tool was taken out of it is sent too, with no local tool
        [Fact]
        public void Drawer_AnEmptyPocketIsSent()
        {
            // No UPDATE places tool 10 into pocket 30 here, so the pocket has no tool.
            mRig.AddTool(10, 100020, IssueBehavior.Durable);
            new RoiDb(mRig.Connection, false).Add(new WcfRoi { ID = 20 });
            new PocketsDb(mRig.Connection, false).Add(new WcfPocket { ID = 30, LocationID = 2, Drawer = 1, ROIID = 20, MasterToolID = 100020, FoamFilePartNumber = "F-1" });
            // Collects what is sent. The reply is empty, so no ids get replaced.
            var sent = new List<WcfPocketSyncData>();
            var service = Answers.Create<IDeviceService>((op, args) =>
            {
                sent.AddRange(((WcfDeviceDrawerSyncInfo)args[0]).PocketInfo);
                return new List<WcfPocketSyncData>();
            });

            new DeviceDrawerSyncer().SyncWithService(service, mRig.ConnectionString, 1, 2, 1, null);

            // LocalToolID is 0 when the pocket holds no tool.
            Assert.Equal((30, 0), (Assert.Single(sent).LocalPocketID, sent[0].LocalToolID));
        }
    }
}
