using System.Linq;
using ToolControl.Database.UpdateManagers;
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
    }
}
