/*
 * Applies a device update locally and announces its inventory location. The serial number, client
 * type and user-defined field cache are passed through to DeviceUpdater, and there is no service
 * path.
 */
using System;
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class DeviceGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// All inputs are readonly, so every rebuilt manager receives the same update and
        /// arguments.
        /// </summary>
        private readonly WcfDeviceUpdate mUpdate;
        private readonly string mSerialNumber;
        private readonly bool mIsAdminClient;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceGuiUpdater;

        public DeviceGuiUpdater(WcfDeviceUpdate update, string mySerialNumber, bool isAdminClient, IUserDefinedFieldCacheProvider udfCache)
        {
            mUpdate = update;
            mIsAdminClient = isAdminClient;
            mSerialNumber = mySerialNumber;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new DeviceUpdater(mUpdate, mSerialNumber, mUdfCache, false, mIsAdminClient);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<DeviceUpdateEvent>().Publish(mUpdate.Device.InventoryLocationId);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Execute and SendUpdateToService cannot be used with this updater; only the validate
            // and ManageUpdate path reaches the database.
            throw new NotSupportedException();
        }
    }
}
