using System;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class VerificationUpdateTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void VerificationAssignedToMasterToolThenDeleted()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            var verification = new WcfVerification { Id = 3, Name = "Torque check", Description = "Check the setting", CustomText = new WcfCustomText("Set to 20 Nm") };
            var logs = mRig.Run(new VerificationUpdater(new WcfVerificationUpdate { Verification = verification, MasterToolIdsForIssue = new[] { 10 } }, false));

            Assert.Equal(3L, mRig.Scalar("SELECT IssueVerify FROM MasterTools WHERE ID = 10"));
            Assert.Equal("Set to 20 Nm", mRig.Scalar("SELECT c.en FROM Verifications v JOIN CustomText c ON c.ID = v.CustomTextID WHERE v.Name = 'Torque check'"));
            Assert.Equal(LogActions.VerificationAdded, logs.Single().ActionID);

            mRig.Run(new VerificationUpdater(new WcfVerificationUpdate { Verification = verification, Delete = true }, false));
            Assert.Null(mRig.Scalar("SELECT IssueVerify FROM MasterTools WHERE ID = 10"));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM Verifications"));
        }
    }

    public class ServiceObjectUpdateTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig(TableCreation.DatabaseTargets.Service);

        public ServiceObjectUpdateTests()
        {
            mRig.Execute(@"INSERT INTO Locations (ID, Deactivated, Name, LocationType) VALUES (1, 0, 'Top', 0);
                INSERT INTO Employees (ID, Deactivated, LastName, FirstName, MiddleInitial, Title, DisplayName, HomeLocationID) VALUES (7, 0, 'Ito', 'Ken', '', '', 'Ken Ito', 1)");
        }

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void PersonalToolAddedChangedDeleted()
        {
            var tool = new WcfPersonalTool { OwnerId = 7, PartNumber = "PT-1", Description = "Own multimeter" };
            var added = mRig.Run(new PersonalToolUpdater(tool, false), 7);
            tool.Notes = "Calibrated";
            var changed = mRig.Run(new PersonalToolUpdater(tool, false), 7);

            Assert.Equal("Calibrated", mRig.Scalar($"SELECT Notes FROM PersonalTools WHERE ID = {tool.Id} AND OwnerID = 7"));
            Assert.Equal((LogActions.PersonalToolAdded, 7), (added.Single().ActionID, added.Single().AffectedEmployeeID));
            Assert.Equal("Notes: - -> Calibrated", changed.Single().Data);

            Assert.Equal(LogActions.PersonalToolDeleted, mRig.Run(new PersonalToolUpdater(tool, true), 7).Single().ActionID);
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM PersonalTools"));
        }

        [Fact]
        public void TrackingBagAddedOnceThenDeleted()
        {
            var added = new TrackingBagUpdater("BAG-1", false);
            var logs = mRig.Run(added, 7);

            Assert.Equal((long)added.TrackingBagId, mRig.Scalar("SELECT t.TrackingID FROM Tags t JOIN TrackingBags b ON b.ID = t.TrackingID WHERE t.Tag = 'BAG-1'"));
            Assert.Equal(LogActions.TrackingBagAdded, logs.Single().ActionID);
            Assert.Equal(TagCollisionTypes.TrackingBag, Assert.Throws<ToolControlValidationException>(() => mRig.Run(new TrackingBagUpdater("BAG-1", false), 7)).ValidationErrors.Single().TagCollisionType);

            Assert.Equal(LogActions.TrackingBagDeleted, mRig.Run(new TrackingBagUpdater("BAG-1", true), 7).Single().ActionID);
            Assert.Equal(0L, mRig.Scalar("SELECT (SELECT COUNT(*) FROM Tags) + (SELECT COUNT(*) FROM TrackingBags)"));
        }
    }
}
