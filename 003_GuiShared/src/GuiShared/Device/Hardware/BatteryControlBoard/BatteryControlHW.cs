/*
 * Sets up a battery control board on a hardware interface. The base executor is given a device
 * name and a retry count. Battery and door status providers are then created through
 * CreateMessageHandler. An update handler is attached to the battery provider.
 */
using Common;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.DoorStatus;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Hardware.BatteryControlBoard
{
    public class BatteryControlHW : AbstractHardwareCommandExecutor
    {
        /// <summary>
        /// Retry count passed to the base executor for each command.
        /// </summary>
        private const int COMMAND_RETRY_ATTEMPTS = 2;
        public BatteryStatusProvider BatteryStatusProvider { get; }
        public DoorStatusProvider DoorStatusProvider { get; }
        private readonly BatteryStatusUpdateHandler mUpdateHandler;
        public BatteryControlHW(IHardwareInterface hwInterface, BatteryControlConfig batteryConfig) 
            : base(hwInterface, "BatteryControl", COMMAND_RETRY_ATTEMPTS)
        {
            BatteryStatusProvider = CreateMessageHandler(()=> new BatteryStatusProvider(this, batteryConfig, true));
            // Takes the battery provider, so it must come after BatteryStatusProvider is assigned,
            // or it would receive null.
            mUpdateHandler= new BatteryStatusUpdateHandler(BatteryStatusProvider);
            DoorStatusProvider = CreateMessageHandler(()=> new DoorStatusProvider(hwInterface, this));
        }
        public override void Dispose()
        {
            // The update handler is released before the base executor is disposed.
            mUpdateHandler.Dispose();
            base.Dispose();
        }

    }
}
