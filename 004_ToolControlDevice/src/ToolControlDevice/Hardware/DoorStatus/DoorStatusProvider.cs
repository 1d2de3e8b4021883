/*
 * Handles door status messages from the hardware link and sends door commands. When a doorStatus
 * message comes in through HardwareMessageHandler, ProcessDoorStatus acknowledges it, checks that
 * the payload is two bytes, logs the parsed data and raises DoorStatusUpdated. UnlockDoor and
 * DoorStatusRequest wrap a caller's callback in a command object and queue it on the injected
 * executor.
 */
using System;
using Common;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.DoorStatus
{
	public class DoorStatusProvider : IDoorStatusProvider, IHardwareMessageHandler
	{
		private readonly IHardwareInterface mHardwareInterface;
		private readonly IHardwareCommandExecuter mCommandExecutor;

		public event Action<DoorStatusData> DoorStatusUpdated;


		public DoorStatusProvider(IHardwareInterface hardwareInterface, IHardwareCommandExecuter commandExecutor)
		{
			mHardwareInterface = hardwareInterface;
			mCommandExecutor = commandExecutor;
		}
		/// <summary>
		/// Returns true only for doorStatus; any other command gets false, meaning this handler did
		/// not take it.
		/// </summary>
		public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
		{
			switch (command)
			{
				case HardwareCommands.doorStatus:
					ProcessDoorStatus(payload);
					break;

				default:
					return false;
			}
			return true;
		}

		public void ProcessDoorStatus(byte[] payload)
		{
			// The acknowledgement goes out before the length check, so a malformed payload is
			// still acknowledged.
			mHardwareInterface.CommandSend(HardwareCommands.ackPayload, new byte[] { 48, 0 });

			// Only a two-byte payload is parsed; anything else is logged as a fault in hex and
			// dropped without raising the event.
			if (payload.Length != 2)
			{
				Log.Write(Log.Type.FAULT, "Unexpected DoorStatus payload received: " + payload.ToHexString());
				return;
			}

			var doorStatusData = new DoorStatusData(payload);
			Log.Write(doorStatusData.LogInfo());
			DoorStatusUpdated?.Invoke(doorStatusData);
		}

		public void UnlockDoor(Action<CommandResults> callback)
		{
			mCommandExecutor.SendCommandToDevice(new UnlockDoorCommand(callback));
		}

		public void DoorStatusRequest( Action<CommandResults> callback)
		{
			mCommandExecutor.SendCommandToDevice(new DoorStatusRequestCommand(callback));
		}

		/// <summary>
		/// Takes no error reports: every error gets false.
		/// </summary>
		public bool ReportErrorStateHandler(ReportErrorStateErrors error)
		{
			return false;
		}
	}
}
