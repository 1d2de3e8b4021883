/*
 * Test battery provider that attaches a BatteryStatusUpdateHandler to its own event, as the real
 * lock board does.
 */
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.LockBoard_PI;
using GuiShared.Device.Hardware.Mocks;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
	internal class BatteryStatusProviderMock : BaseBatteryStatusProviderMock
	{
		private BatteryStatusUpdateHandler mBatteryStatusUpdateHandler;

		internal BatteryStatusProviderMock() : base(true)
		{
			mBatteryStatusUpdateHandler = new BatteryStatusUpdateHandler(this);
		}

		public override void Dispose()
		{
			mBatteryStatusUpdateHandler?.Dispose();
			// Clearing the field makes a second Dispose skip the handler and go straight to base
			// disposal.
			mBatteryStatusUpdateHandler = null;
			base.Dispose();
		}
	}
}
