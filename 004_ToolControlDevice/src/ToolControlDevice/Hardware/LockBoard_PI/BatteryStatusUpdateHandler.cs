/*
 * Subscribes Update to a battery status provider's BatteryStatusUpdated event for as long as it
 * lives. Dispose removes that subscription.
 */
using System;
using GuiShared.Device.Hardware.BatteryStatus;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
	internal class BatteryStatusUpdateHandler : IDisposable
	{
		private readonly IBatteryStatusProvider mProvider;

		internal BatteryStatusUpdateHandler(IBatteryStatusProvider provider)
		{
			mProvider = provider;
			mProvider.BatteryStatusUpdated += Update;
		}

		public void Dispose()
		{
			mProvider.BatteryStatusUpdated -= Update;
		}

		internal void Update(BatteryControlStatus newStatus)
		{

		}
	}
}
