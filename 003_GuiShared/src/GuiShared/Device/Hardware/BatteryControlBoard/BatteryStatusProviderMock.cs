/*
 * Test double for the battery status provider that attaches its own status update handler and
 * releases it on disposal.
 */
using GuiShared.Device.Hardware.Mocks;

namespace GuiShared.Device.Hardware.BatteryControlBoard
{
    public class BatteryStatusProviderMock : BaseBatteryStatusProviderMock
    {
        private BatteryStatusUpdateHandler mBatteryStatusUpdateHandler;
        public BatteryStatusProviderMock() : base(true) { 
            mBatteryStatusUpdateHandler = new BatteryStatusUpdateHandler(this);
        }

        public override void Dispose()
        {
            // The null check and reset make a repeated Dispose skip the handler.
            mBatteryStatusUpdateHandler?.Dispose();
            mBatteryStatusUpdateHandler = null;
            base.Dispose();
        }
    }
}
