/*
 * Runs tool, master-tool and responsibility updates against a device database and checks the rows,
 * event logs, pending updates and published events they leave. Tool changes go through
 * ToolChangeLocalUpdater, which gets the rig's event info, the shared EventManager and the
 * connection string. The logs it publishes reach the test through the EventUpdateEvent
 * subscription in mLogged. Master-tool and responsibility updates go through the rig's Save
 * helper, given location 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.EventAggregator;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControl.Tests.GuiShared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class ToolUpdateTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");
        private readonly EventManager mEvents = new EventManager();
        /// <summary>
        /// Each EventUpdateEvent publication overwrites this array, so it holds only the latest
        /// batch.
        /// </summary>
        private WcfEventLog[] mLogged;

        public ToolUpdateTests()
        {
            mEvents.GetEvent<EventUpdateEvent>().Subscribe(logs => mLogged = logs, true);
            // Maintenance type 1, with its text row 900, is needed by every maintenance row these
            // tests write.
            mRig.Execute("INSERT INTO CustomText (ID, Localized, en) VALUES (900, 0, 'Calibration'); INSERT INTO MaintenanceTypes (ID, CustomTextID) VALUES (1, 900)");
            mRig.AddTool(10, 10, IssueBehavior.Durable);
        }

        public void Dispose() => mRig.Dispose();

        //  A change of tools on this device, as its work flows and the tool editor make one
        private WcfEventLog[] Change(params WcfToolChangeUpdate[] updates)
        {
            new ToolChangeLocalUpdater(updates.ToList(), mRig.DeviceEventInfo, null).Execute(1, mEvents, mRig.ConnectionString);
            // If the updater publishes nothing, this returns whatever the previous change left, or
            // null.
            return mLogged;
        }

        //  The master-tool editor of the tool crib's admin mode, on the device's own database
        [Fact]
        public void MasterToolGetsMaintenanceDataAndKit()
        {
            // The same master tool is saved again later with an empty maintenance list.
            var masterTool = new WcfMasterTool { Id = 10, PartNumber = "P10", Description = "Tool 10", IssueBehavior = IssueBehavior.Durable };
            mRig.Save(new MasterToolGuiUpdater(new List<WcfMasterToolUpdate>
            {
                new WcfMasterToolUpdate(masterTool, new int[0])
                {
                    // With 30 overdue days and 5 warning days, the warning date comes out as today
                    // plus 25 days.
                    MasterMaintenances = new[] { new WcfMasterMaintenance { Id = 5, MaintenanceTypeId = 1, OverdueDays = 30, InitialOverdueDays = 30, WarningDays = 5 } },
                    MasterToolData = new WcfMasterToolData { MasterToolId = 10, SignatureConstants = "k=3" },
                },
                new WcfMasterToolUpdate(new WcfMasterTool { Id = 20, PartNumber = "K20", Description = "Kit 20", IssueBehavior = IssueBehavior.Kit }, new int[0])
                {
                    // Kit 20's template takes child 10 with a minimum quantity of 2.
                    KitTemplate = new[] { new WcfMasterToolParentChild(0, 10, null, 2) },
                },
            }, 2, null));

            Assert.Equal(DateTime.Now.Date.AddDays(25), Convert.ToDateTime(mRig.Scalar("SELECT WarningDate FROM ToolMaintenance WHERE ToolID = 10 AND MasterMaintenanceID = 5")));
            Assert.Equal("k=3", mRig.Scalar("SELECT SignatureConstants FROM MasterToolsData WHERE MasterToolID = 10"));
            Assert.Equal(2.0, Convert.ToDouble(mRig.Scalar("SELECT MinQuantity FROM MasterToolsParentChild WHERE ParentId = 20 AND ChildId = 10")));

            // Saving master tool 10 with no maintenances removes the ToolMaintenance rows that
            // maintenance 5 made.
            mRig.Save(new MasterToolGuiUpdater(new List<WcfMasterToolUpdate> { new WcfMasterToolUpdate(masterTool, new int[0]) { MasterMaintenances = new WcfMasterMaintenance[0] } }, 2, null));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM ToolMaintenance"));
        }

        [Fact]
        public void StatusMaintenanceAndIssueRecord()
        {
            // Maintenance 5 has to exist on tool 10 before the change can set its due date.
            mRig.Execute("INSERT INTO MasterMaintenance (ID, MasterToolID, MaintenanceTypeID) VALUES (5, 10, 1); INSERT INTO ToolMaintenance (ToolID, MasterMaintenanceID) VALUES (10, 5)");
            var due = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var announced = new List<int>();
            // Collects the tool ids from every ToolUpdateEvent; one change per call gives one id
            // 10 each time.
            mEvents.GetEvent<ToolUpdateEvent>().Subscribe(ids => announced.AddRange(ids));
            var issue = new WcfIssuedToolUpdate(new WcfIssuedTool { EmployeeId = 1, LocationId = 1, WorkOrder = "WO-7", IssuedTime = DateTime.UtcNow }, 1, 1, 0);
            // One change carries an issue, a status and a maintenance due date for tool 10
            // together.
            var logs = Change(new WcfToolChangeUpdate(10, null, issue,
                new[] { new WcfToolStatusUpdate(new WcfToolStatus { StatusID = (int)ToolStatuses.InAdjust, DateApplied = DateTime.UtcNow }, 1) },
                new[] { new WcfToolMaintenance { MasterMaintenanceId = 5, DueDate = due } }));

            Assert.Equal("WO-7/1", mRig.Scalar("SELECT WorkOrder || '/' || Quantity FROM IssuedTools WHERE ToolID = 10 AND EmployeeID = 1"));
            Assert.Equal((long)ToolStatuses.InAdjust, mRig.Scalar("SELECT StatusID FROM ToolStatus WHERE ToolID = 10"));
            Assert.Equal(due, Convert.ToDateTime(mRig.Scalar("SELECT DueDate FROM ToolMaintenance WHERE ToolID = 10")).ToUniversalTime());
            // The logs come in the order issue, status, maintenance.
            Assert.Equal(new[] { LogActions.ToolIssued, LogActions.ToolStatusAdded, LogActions.ToolMaintenanceChanged }, logs.Select(l => l.ActionID));
            // The three changes leave three pending updates for tool 10 at the device location 2.
            Assert.Equal(3L, mRig.Scalar("SELECT COUNT(*) FROM PendingUpdates WHERE ToolID = 10 AND LocationID = 2"));

            // The second change returns the tool and removes the InAdjust status, leaving no issue
            // or status rows.
            logs = Change(new WcfToolChangeUpdate(10, null, new WcfIssuedToolUpdate(null, 1, 0, 1),
                new[] { new WcfToolStatusUpdate(new WcfToolStatus { StatusID = (int)ToolStatuses.InAdjust }, 1, StatusLogReasons.UserReported, true) }));

            Assert.Equal(0L, mRig.Scalar("SELECT (SELECT COUNT(*) FROM IssuedTools) + (SELECT COUNT(*) FROM ToolStatus)"));
            Assert.Equal(new[] { LogActions.ToolReturned, LogActions.ToolStatusRemoved }, logs.Select(l => l.ActionID));
            // Five logged events in all: three from the first change and two from the second.
            Assert.Equal(5L, mRig.Scalar("SELECT COUNT(*) FROM EventLog"));
            Assert.Equal(new[] { 10, 10 }, announced);
        }

        [Fact]
        public void ToolChangeToRecordAndCompartmentButNotDeactivatedInIt()
        {
            // Compartment 3 lies in the device location 2, so the tool can be placed in it.
            mRig.Execute("INSERT INTO Compartments (ID, LocationID, CompartmentNumber, Type) VALUES (1, 2, 3, 0)");
            var tool = new WcfTool(10, 10, 2, 1, null, 10) { CustomerID = "C-10" };
            var logs = Change(new WcfToolChangeUpdate(10, tool, compartmentNumberUpdate: 3));

            Assert.Equal("C-10", mRig.Scalar("SELECT CustomerID FROM Tools WHERE ID = 10"));
            Assert.Equal(10L, mRig.Scalar("SELECT ToolID FROM Compartments WHERE CompartmentNumber = 3"));
            // The customer-id log records the old and new value, with "-" shown for an empty old
            // value; the compartment log carries no data.
            Assert.Equal(new[] { "CustomerID: - -> C-10", null }, logs.Select(l => l.Data));
            Assert.Equal(LogActions.ToolCompartmentChanged, logs.Last().ActionID);

            tool.Deactivated = true;
            // Deactivating the tool while it sits in compartment 3 is refused, with the error on
            // the CompartmentNumber field.
            var e = Assert.Throws<ToolControlValidationException>(() => Change(new WcfToolChangeUpdate(10, tool)));
            Assert.Equal(FieldTypes.CompartmentNumber, e.ValidationErrors.Single().Field);
        }

        //  The responsibility transfer: tools released to a location and an employee, or asked back for a device
        [Fact]
        public void ResponsibilityReleasedThenRequested()
        {
            // Location 10 is added under the root as the target of the release.
            mRig.AddLocation(10, LocationTypes.Location, 1);
            mRig.Save(new ToolResponsibilityGuiUpdater(new WcfToolResponsibilityUpdate(new List<int> { 10 }, 10, 1, true, true), 2, null));

            // The release makes location 10 the tool's home and issues the tool to employee 1.
            Assert.Equal(10L, mRig.Scalar("SELECT HomeLocationID FROM Tools WHERE ID = 10"));
            Assert.Equal(1L, mRig.Scalar("SELECT EmployeeID FROM IssuedTools WHERE ToolID = 10"));

            // Asking the tool back doesn't move it at once; it queues a responsibility update for
            // tool 10 at location 1.
            mRig.Save(new ToolResponsibilityGuiUpdater(new WcfToolResponsibilityUpdate(new List<int> { 10 }, 1, true), 2, null));
            Assert.Equal(1L, mRig.Scalar($"SELECT COUNT(*) FROM PendingUpdates WHERE UpdateType = {(int)PendingUpdateTypes.ToolsAndResponsibilities} AND ToolID = 10 AND LocationID = 1"));
        }
    }
}
