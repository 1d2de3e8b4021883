using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class LockerHubConfigTests : System.IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig();

        public void Dispose() => mRig.Dispose();

        //  The hub's return asks for a tag scan when its location's Configs.ToolConfirms holds the return flag, its issue when it holds the issue flag
        [Fact]
        public void ToolConfirmsFlagsComeBackFromTheLocationsSettings()
        {
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.LockerHub) { Id = 10, Name = "Hub" }, ParentId = 1 }, false, null));
            var settings = WcfConfig.GetDefault(10);
            settings.ToolConfirms = ToolConfirmOptions.LH_ReturnTag;
            new ConfigDb(mRig.Connection).Add(settings);

            var config = new WcfConfigGetter(mRig.Connection).GetAppliedConfigForLocationId(10);

            Assert.True(config.ToolConfirms.HasFlag(ToolConfirmOptions.ReqTagScanToReturn));
            Assert.False(config.ToolConfirms.HasFlag(ToolConfirmOptions.IssueScan));
        }
    }
}
