/*
 * Handles door status. It claims incoming DoorStatusRequest messages, acknowledges each one,
 * parses two-byte payloads into DoorStatusData and raises DoorStatusUpdated. It also sends unlock
 * and status-request commands through the command executor. It never claims error states, which
 * leaves them to the executor's default handling.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.DoorStatus
{
    public class DoorStatusProvider : IDoorStatusProvider, IHardwareMessageHandler
    {
        public event Action<DoorStatusData> DoorStatusUpdated;

        private readonly IHardwareInterface mHardwareInterface;
        private readonly IHardwareCommandExecuter mCommandExecutor;

        public DoorStatusProvider(IHardwareInterface hardwareInterface, IHardwareCommandExecuter commandExecutor)
        {
            mHardwareInterface = hardwareInterface;
            mCommandExecutor = commandExecutor;
        }



        /// <summary>
        /// Returning true stops the executor from asking other handlers or using its own switch.
        /// </summary>
        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            if (command == HardwareCommands.DoorStatusRequest) { ProcessDoorStatus(payload); }
            else { return false; }
            return true;
        }

        /// <summary>
        /// The acknowledgement is sent before the length check, so a malformed payload is still
        /// acknowledged and then only logged.
        /// </summary>
        public void ProcessDoorStatus(byte[] payload)
        {
            // Send door status acknowledge
            mHardwareInterface.CommandSend(HardwareCommands.DeviceResponse, new byte[] { 48, 0 });

            if (payload.Length != 2)
            {
                Log.Write(Log.Type.Error, "Unexpected DoorStatus payload received: " + payload.ToHexString());
                return;
            }

            // Only a payload of exactly two bytes reaches parsing and the event.
            var data = new DoorStatusData(payload);
            Log.Write(data.LogInfo());
            DoorStatusUpdated?.Invoke(data);
        }

        public void UnlockDoor(Action<CommandResults> callback)
        {
            mCommandExecutor.SendCommandToDevice(new UnlockDoorCommand(callback, 2000));
        }

        public void DoorStatusRequest(Action<CommandResults> callback)
        {
            mCommandExecutor.SendCommandToDevice(new DoorStatusRequestCommand(callback));
        }

        public bool ReportErrorStateHandler(ReportErrorStateErrors error)
        {
            return false;
        }
    }
}
