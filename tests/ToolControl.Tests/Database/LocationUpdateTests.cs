using System.Linq;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class LocationUpdateTests : System.IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig();

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void AddUnderParentBuildsTree()
        {
            var crib = new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.Location) { Id = 10, Name = "Crib" }, ParentId = 1 };
            var logs = mRig.Run(new LocationUpdater(crib, false, null));
            var bench = new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.Location) { Id = 11, Name = "Bench" }, ParentId = 10 };
            logs.AddRange(mRig.Run(new LocationUpdater(bench, false, null)));

            Assert.Equal("Crib", mRig.Scalar("SELECT Name FROM Locations WHERE ID = 10"));
            Assert.Equal(2L, mRig.Scalar("SELECT Depth FROM LocationsClosure WHERE Ancestor = 1 AND Descendant = 11"));
            Assert.Contains(logs, l => l.ActionID == LogActions.LocationAdded);
            Assert.Equal((long)logs.Count, mRig.Scalar("SELECT COUNT(*) FROM EventLog"));
        }

        [Fact]
        public void LocationPathRunsFromRootOrTop()
        {
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.Location) { Id = 10, Name = "Crib" }, ParentId = 1 }, false, null));
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.Location) { Id = 11, Name = "Bench" }, ParentId = 10 }, false, null));
            var treeDb = new ToolControl.Database.Update.LocationTreeDb(mRig.Connection);

            Assert.Equal("Crib/Bench", treeDb.GetLocationPath(11, 10));
            Assert.Equal(mRig.Scalar("SELECT Name FROM Locations WHERE ID = 1") + "/Crib/Bench", treeDb.GetLocationPath(11));
        }

        [Fact]
        public void AdminAncestorIsTheNearestOrgLocation()
        {
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.OrgLocation) { Id = 10, Name = "Plant" }, ParentId = 1 }, false, null));
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.ToolCrib) { Id = 11, Name = "Crib" }, ParentId = 10 }, false, null));
            var treeDb = new ToolControl.Database.Update.LocationTreeDb(mRig.Connection);

            Assert.Equal(10, treeDb.GetAdminAncestorId(11));
            Assert.Equal(10, treeDb.GetAdminAncestorId(10));
        }

        [Fact]
        public void TreeUpdaterReplacesTree()
        {
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.Location) { Id = 10, Name = "Crib" }, ParentId = 1 }, false, null));

            mRig.Run(new LocationTreeUpdater(new[]
            {
                new WcfLocationClosure { Ancestor = 1, Descendant = 1, Depth = 0 },
                new WcfLocationClosure { Ancestor = 10, Descendant = 10, Depth = 0 },
            }));

            Assert.Equal(2L, mRig.Scalar("SELECT COUNT(*) FROM LocationsClosure"));
            Assert.Null(mRig.Scalar("SELECT Depth FROM LocationsClosure WHERE Ancestor = 1 AND Descendant = 10"));
        }
    }

    public class LocationTemplateUpdateTests : System.IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig();

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void TemplateOffersGenericUntilGenericIsDeactivated()
        {
            var genericLogs = mRig.Run(new LocationGenericUpdater(new WcfLocationGeneric(5, "Bay", LocationGenericTypes.All)));
            var template = new WcfTemplateUpdate { Id = 7, Name = "Hangar", Generics = new[] { new WcfTemplateGenericJunction(0, 5, true) } };
            var templateLogs = mRig.Run(new LocationTemplateUpdater(template));

            Assert.Equal(1L, mRig.Scalar("SELECT COUNT(*) FROM LocationTemplates_Generics WHERE LocationTemplatesId = 7 AND LocationGenericsId = 5 AND WorkOrderEnabled = 1"));
            Assert.Equal(LogActions.LocationGenericAdded, genericLogs.Single().ActionID);
            Assert.Equal(LogActions.LocationTemplateAdded, templateLogs.Single().ActionID);

            var deactivateLogs = mRig.Run(new LocationGenericUpdater(new WcfLocationGeneric(5, "Bay", LocationGenericTypes.Deactivated)));

            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM LocationTemplates_Generics"));
            Assert.Equal(LogActions.LocationGenericDeactivated, deactivateLogs.Single().ActionID);

            mRig.Run(new LocationTemplateUpdater(new WcfTemplateUpdate { Id = 7, Name = "Hangar", Delete = true }));
            Assert.Equal(0L, mRig.Scalar("SELECT COUNT(*) FROM LocationTemplates"));
            Assert.Equal(3L, mRig.Scalar("SELECT COUNT(*) FROM EventLog"));
        }

        [Fact]
        public void ValidatorsRefuseDuplicateNameAndMissingGeneric()
        {
            mRig.Run(new LocationGenericUpdater(new WcfLocationGeneric(5, "Bay", LocationGenericTypes.All)));

            var duplicate = Assert.Throws<ToolControlValidationException>(() => mRig.Run(new LocationGenericUpdater(new WcfLocationGeneric(-1, "Bay", LocationGenericTypes.All), true)));
            var missing = Assert.Throws<ToolControlValidationException>(() => mRig.Run(new LocationTemplateUpdater(
                new WcfTemplateUpdate { Id = 7, Name = "Hangar", Generics = new[] { new WcfTemplateGenericJunction(0, 99, false) } })));

            Assert.Equal(ValidationErrorTypes.NotUnique, duplicate.ValidationErrors.Single().Type);
            Assert.Equal(ValidationErrorTypes.ExpectedRecordNotFound, missing.ValidationErrors.Single().Type);
        }
    }
}
