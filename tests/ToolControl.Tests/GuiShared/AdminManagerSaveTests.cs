using System;
using System.Collections.Generic;
using System.Linq;
using Common.EventAggregator;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  What the admin client's manager screens write to their database once the service has taken a save, and read back for their lists
    public class AdminManagerSaveTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig();
        private readonly EventManager mEvents = new EventManager();
        private readonly List<int> mAnnounced = new List<int>();

        public void Dispose() => mRig.Dispose();

        private void Save(AbstractGuiUpdater updater)
        {
            updater.ManageUpdate(new LogInfo(mRig.ConnectionString, -1, DateTime.UtcNow), mEvents, false);
        }

        [Fact]
        public void LocationAddedUnderTheRoot_HangsUnderItInTheTree()
        {
            mEvents.GetEvent<LocationUpdateEvent>().Subscribe(mAnnounced.Add);

            Save(new LocationGuiUpdater(new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.Location) { Id = 10, Name = "Crib" }, ParentId = 1 }, false, null));

            var tree = new LocationTreeDb(mRig.Connection).GetLocationTreeDisplay(1);
            var root = tree.Single(l => l.Id == 1);
            Assert.Equal(1, tree.Single(l => l.Id == 10).ParentId);
            Assert.Equal(root.Id, root.ParentId);
            Assert.Equal("Crib", new LocationTreeDb(mRig.Connection).GetSingleLocationTreeDisplay(10).DisplayName);
            Assert.Equal(new[] { 10 }, mAnnounced);
        }

        [Fact]
        public void StatusTypeEdited_IsListedWithItsNewName()
        {
            mEvents.GetEvent<StatusTypeUpdateEvent>().Subscribe(mAnnounced.Add);
            var status = new WcfStatusTypeGetter(mRig.Connection).GetByPrimaryKey((int)ToolStatuses.NeedsVerification);
            status.NameText = new WcfCustomText("Check me");
            status.Background = "#123456";

            Save(new StatusTypeGuiUpdater(status));

            var listed = new WcfStatusTypeGetter(mRig.Connection).GetAll().Single(s => s.Id == (int)ToolStatuses.NeedsVerification);
            Assert.Equal("Check me", listed.DisplayName);
            Assert.Equal("#123456", listed.Background);
            Assert.Equal(new[] { (int)ToolStatuses.NeedsVerification }, mAnnounced);
        }
    }
}
