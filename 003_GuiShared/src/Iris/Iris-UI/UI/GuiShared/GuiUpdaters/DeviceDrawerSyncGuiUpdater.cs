/*
 * Applies a drawer sync to the local database and then announces the device location id. It has no
 * service call, so Execute and SendUpdateToService fail with NotSupportedException.
 */
using System;
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class DeviceDrawerSyncGuiUpdater : AbstractGuiUpdater
    {
        private WcfDeviceDrawerSyncInfo mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DrawerSyncGuiUpdater;

        public DeviceDrawerSyncGuiUpdater(WcfDeviceDrawerSyncInfo update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new DeviceDrawerSyncUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<DeviceInventorySyncEvent>().Publish(mUpdate.DeviceLocationID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // SendUpdateToService does not map NotSupportedException, so it reaches the caller
            // unchanged, unless a missing service interface is reported first.
            throw new NotSupportedException();
        }
    }
}
