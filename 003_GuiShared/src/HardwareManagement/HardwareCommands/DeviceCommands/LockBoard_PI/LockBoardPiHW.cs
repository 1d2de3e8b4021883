/*
 * Sets up the lock board executor. It passes a retry count of one to the base executor and
 * registers three message handlers, for drawer state changes, lock status and battery status. A
 * BatteryStatusUpdateHandler stays subscribed to the battery provider's BatteryStatusUpdated event
 * for the executor's lifetime and is detached in Dispose before the base executor is disposed.
 */
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.DrawerState;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockStatus;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.LockBoard_PI
{
    /// <summary>
    /// Holds one subscription to a provider's BatteryStatusUpdated event, added in the constructor
    /// and removed in Dispose; the provider must be non-null.
    /// </summary>
    public class BatteryStatusUpdateHandler : System.IDisposable
    {
        private readonly GuiShared.Device.Hardware.BatteryStatus.IBatteryStatusProvider mProvider;
        public BatteryStatusUpdateHandler(IBatteryStatusProvider provider)
        {
            mProvider = provider;
            mProvider.BatteryStatusUpdated += Update;
        }

        public void Dispose()
        {
            mProvider.BatteryStatusUpdated -= Update;
        }

        public void Update(BatteryControlStatus newStatus)
        {
        }
    }

    public class LockBoardPiHW : AbstractHardwareCommandExecutor
    {
        /// <summary>
        /// Retry count passed to the base executor.
        /// </summary>
        private const int COMMAND_RETRY_ATTEMPTS = 1;
        
        public DrawerStateChangeEventProvider DrawerStateChangeEventProvider { get; }
        public LockStatusProvider LockStatusProvider { get; }

        public BatteryStatusProvider BatteryStatusProvider { get; }
        private readonly BatteryStatusUpdateHandler mUpdateHandler;

        public LockBoardPiHW(
            IHardwareInterface hwInterface,
            BatteryControlConfig batteryConfig)
            : base(hwInterface, "Lock board PI", COMMAND_RETRY_ATTEMPTS, 0, false)
        {
            DrawerStateChangeEventProvider
                = CreateMessageHandler(() => new DrawerStateChangeEventProvider());
            LockStatusProvider = CreateMessageHandler(() => new LockStatusProvider());
            // The battery provider gets this executor and the battery configuration.
            BatteryStatusProvider = CreateMessageHandler(() =>
                new BatteryStatusProvider(this, batteryConfig, false));

            mUpdateHandler = new BatteryStatusUpdateHandler(BatteryStatusProvider);
        }

        public override void Dispose()
        {
            // Unsubscribes from the battery provider before the base executor is disposed.
            mUpdateHandler.Dispose();
            base.Dispose();
        }
    }
}
