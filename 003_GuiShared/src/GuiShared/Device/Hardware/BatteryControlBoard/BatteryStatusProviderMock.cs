using GuiShared.Device.Hardware.Mocks;

namespace GuiShared.Device.Hardware.BatteryControlBoard
{
    internal class BatteryStatusProviderMock : BaseBatteryStatusProviderMock
    {
        private BatteryStatusUpdateHandler mBatteryStatusUpdateHandler;
        internal BatteryStatusProviderMock() : base(true) { 
            mBatteryStatusUpdateHandler = new BatteryStatusUpdateHandler(this);
        }

        public override void Dispose()
        {
            mBatteryStatusUpdateHandler?.Dispose();
            mBatteryStatusUpdateHandler = null;
            base.Dispose();
        }
    }
}
