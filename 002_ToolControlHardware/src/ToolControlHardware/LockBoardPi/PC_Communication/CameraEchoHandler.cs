/*
 * Echoes a received payload back to the sender. ProcessData keeps the bytes and Respond returns
 * them inside a Success ResponseCmd, so ProcessData has to run first or the reply carries only the
 * board id and code.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class CameraEchoHandler : ICommandHandler
    {
        private byte[] mData;

        //-------------------------------------------------------------------------------
        public bool BootModeSupport => true;

        //-------------------------------------------------------------------------------
        public void ProcessData(byte[] data)
        {
            // Keeps a reference to the caller's array, and Respond appends these same bytes after
            // the board id and Success code.
            mData = data;
        }

        //-------------------------------------------------------------------------------
        public string LogData() => string.Empty;

        //-------------------------------------------------------------------------------
        public void Respond(Action<HardwareCommands, byte[], string> sendCommand)
        {
            new ResponseHandler(HardwareResponseCodes.Success, mData).Respond(sendCommand);
        }
    }
}
