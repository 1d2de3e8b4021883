/*
 * Lock board hardware executor that builds its three message handlers: drawer state, lock status
 * and battery status. It also ties a BatteryStatusUpdateHandler to the battery provider and
 * releases it before the base class disposes.
 */
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Mocks;
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockStatus;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
	public class LockBoardPiHW : AbstractHardwareCommandExecutor
	{
		private const int COMMAND_RETRY_ATTEMPTS = 1;
		
		private readonly BatteryStatusUpdateHandler mUpdateHandler;
		public DrawerStateChangeEventProvider DrawerStateChangeEventProvider { get; }
		public LockStatusProvider LockStatusProvider { get; }
		public BatteryStatusProvider BatteryStatusProvider { get; }

		public LockBoardPiHW(HardwareInterface hwInterface, BatteryControlConfig batteryConfig) : base(hwInterface,
			"Lock board PI", COMMAND_RETRY_ATTEMPTS, 0)
		{
			// Each provider is built through the base class's CreateMessageHandler, which returns
			// the new instance so it can be exposed as a property.
			DrawerStateChangeEventProvider = CreateMessageHandler(() => new DrawerStateChangeEventProvider());
			LockStatusProvider = CreateMessageHandler(() => new LockStatusProvider());
			BatteryStatusProvider =
				CreateMessageHandler(() => new BatteryStatusProvider(this, batteryConfig));
			// The battery provider must exist before this line, because the handler subscribes to
			// its event in its constructor.
			mUpdateHandler = new BatteryStatusUpdateHandler(BatteryStatusProvider);
		}

		public override void Dispose()
		{
			// Unsubscribes from the battery provider before base disposal runs.
			mUpdateHandler.Dispose();
			base.Dispose();
		}
	}
}
