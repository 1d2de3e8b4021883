/*
 * Builds the database update for the device's batteries from one BatteryControlStatus and stamps
 * each battery with the device location taken from the event info; it fires no events and sends
 * nothing to the service itself.
 */
using System.Linq;
using Common.EventAggregator;
using GuiShared.GuiUpdaters;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    //  The device's batteries into its Batteries table, with a pending update that reports them to the service
    public class BatteryStatusDeviceUpdater : AbstractGuiUpdater
    {
        private readonly BatteryControlStatus mStatus;
        private readonly EventLogInfo mEventInfo;

        /// <summary>
        /// Marks the update as touching both the location tree and the battery conditions.
        /// </summary>
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTree | ConditionLocations.Battery;

        public BatteryStatusDeviceUpdater(BatteryControlStatus status, EventLogInfo eventInfo)
        {
            mStatus = status;
            mEventInfo = eventInfo;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // Every battery status must be a WcfBattery, or Cast throws InvalidCastException when
            // the list is built.
            var batteries = mStatus.BatteryStatuses.Cast<WcfBattery>().ToList();
            batteries.ForEach(battery => battery.LocationID = mEventInfo.DeviceLocationId);
            return new BatteryUpdater(batteries, mEventInfo);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
        }
    }
}
