/*
 * Drives CompartmentGuiUpdater and PocketChangeLocalUpdater against the rig's database. Each
 * change is checked in three places: the stored row, a PendingUpdates entry of the matching type,
 * and the event logs published through EventUpdateEvent. The subscription made in the constructor
 * keeps only the most recent log array in mLogged. Each check therefore reads it straight after
 * the Execute call that produced it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.EventAggregator;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    //  What a device changes in its own hardware's records (compartments, pockets), written with its event logs and queued for the service
    public class DeviceHardwareUpdateTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");
        private readonly EventManager mEvents = new EventManager();
        /// <summary>
        /// Holds the last array published on EventUpdateEvent, and every later update overwrites
        /// it.
        /// </summary>
        private WcfEventLog[] mLogged;

        public DeviceHardwareUpdateTests()
        {
            mEvents.GetEvent<EventUpdateEvent>().Subscribe(logs => mLogged = logs, true);
        }

        public void Dispose() => mRig.Dispose();

        /// <summary>
        /// Sends one tool compartment change for location 2 and returns the logs it published. An
        /// id of -1 adds a new compartment, an existing id changes that compartment, and isDeleting
        /// removes it.
        /// </summary>
        private WcfEventLog[] Compartment(int id, int number, int? toolId, bool isDeleting = false)
        {
            new CompartmentGuiUpdater(new List<WcfCompartmentUpdate> { new WcfCompartmentUpdate(new WcfCompartment(id, 2, CompartmentTypes.Tool, number, toolId), isDeleting) }, mRig.DeviceEventInfo)
                .Execute(1, mEvents, mRig.ConnectionString);
            return mLogged;
        }

        //  The hub's and the tambour's compartment editors
        [Fact]
        public void CompartmentsAddedChangedDeleted_ButNotGivenADeactivatedTool()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            mRig.AddTool(11, 11, IssueBehavior.Durable);
            // Tool 11 is deactivated, so the later attempt to put it in a compartment is refused.
            mRig.Execute("UPDATE Tools SET Deactivated = 1 WHERE ID = 11");
            var added = Compartment(-1, 3, null);
            // Compartment 1 is the one just added, and giving it tool 10 is logged as the change
            // from no tool to 10.
            var changed = Compartment(1, 3, 10);

            Assert.Equal(10L, mRig.Scalar("SELECT ToolID FROM Compartments WHERE LocationID = 2 AND CompartmentNumber = 3"));
            // The add and the change together leave exactly one queued CompartmentChange row with
            // UpdateID 3.
            Assert.Equal(1L, mRig.Scalar($"SELECT COUNT(*) FROM PendingUpdates WHERE UpdateType = {(int)PendingUpdateTypes.CompartmentChange} AND UpdateID = 3"));
            Assert.Equal(LogActions.CompartmentAdded, added.Single().ActionID);
            Assert.Equal("ToolID: - -> 10", changed.Single().Data);
            // The refusal surfaces from Execute as a validation exception carrying a single
            // business-rule error.
            var e = Assert.Throws<ToolControlValidationException>(() => Compartment(-1, 4, 11));
            Assert.Equal(ValidationErrorTypes.BusinessRule, e.ValidationErrors.Single().Type);

            var deleted = Compartment(1, 3, 10, true);
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM Compartments"));
            Assert.Equal(LogActions.CompartmentDeleted, deleted.Single().ActionID);
            // Three logs in all, for added, changed and deleted; the refused change wrote none.
            Assert.Equal(3L, mRig.Scalar("SELECT COUNT(*) FROM EventLog"));
        }

        //  The tool editor's pocket of a tool on this device
        [Fact]
        public void PocketChanged_IsLoggedForItsToolAndQueued()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            // ROI 5 is stored first, so pocket 7 has the ROI it names.
            new RoiDb(mRig.Connection, false).Add(new WcfRoi { ID = 5, X = 10, Y = 20, Width = 50, Height = 60 });
            var pocket = new WcfPocket { ID = 7, LocationID = 2, Drawer = 1, ROIID = 5, MasterToolID = 10, FoamFilePartNumber = "F1", Tolerance = 2 };
            new PocketsDb(mRig.Connection, false).Add(pocket);
            // Tool 10 is linked to pocket 7, and the pocket log checked below carries ToolID 10.
            mRig.Execute("UPDATE Tools SET PocketID = 7 WHERE ID = 10");

            // Only the tolerance changes, from 2 to -3, so the log data names just that field. The
            // negative value is stored as given.
            pocket.Tolerance = -3;
            new PocketChangeLocalUpdater(pocket).Execute(1, mEvents, mRig.ConnectionString, true);

            Assert.Equal(-3L, mRig.Scalar("SELECT Tolerance FROM Pockets WHERE ID = 7"));
            Assert.Equal(1L, mRig.Scalar($"SELECT COUNT(*) FROM PendingUpdates WHERE UpdateType = {(int)PendingUpdateTypes.Pocket} AND UpdateID = 7"));
            Assert.Equal((10, "Tolerance: 2 -> -3"), (mLogged.Single().ToolID, mLogged.Single().Data));
        }
    }
}
