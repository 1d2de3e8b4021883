using Common;
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.Hardware;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    public class BatteryControlHW : AbstractHardwareCommandExecutor
    {
        private const int COMMAND_RETRY_ATTEMPTS = 2;
        public BatteryStatusProvider BatteryStatusProvider { get; }
        public DoorStatusProvider DoorStatusProvider { get; }
        private readonly BatteryStatusUpdateHandler mUpdateHandler;
        public BatteryControlHW(HardwareInterface hwInterface, BatteryControlConfig batteryConfig) 
            : base(hwInterface, "BatteryControl", COMMAND_RETRY_ATTEMPTS, responseTimeout_ms: 0)
        {
            BatteryStatusProvider = CreateMessageHandler(()=> new BatteryStatusProvider(this, batteryConfig, true));
            mUpdateHandler= new BatteryStatusUpdateHandler(BatteryStatusProvider);
            DoorStatusProvider = CreateMessageHandler(()=> new DoorStatusProvider(hwInterface, this));
        }
        public override void Dispose()
        {
            mUpdateHandler.Dispose();
            base.Dispose();
        }

    }
}
