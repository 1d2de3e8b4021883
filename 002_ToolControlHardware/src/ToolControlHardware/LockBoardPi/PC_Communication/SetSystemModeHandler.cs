/*
 * Handles a system mode change: ProcessData reads the mode from the first payload byte and Respond
 * hands it to the owner's callback with a completion action. The callback decides the result code
 * and when the response is sent, by calling that action with a code that then goes out as a
 * ResponseCmd.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class SetSystemModeHandler : ICommandHandler
    {
        //-----------------------------------------------------------------------------------
        private readonly Action<SystemModes,Action<HardwareResponseCodes>> mSetSystemMode;

        /// <summary>
        /// Set by ProcessData and read by LogData and Respond, so the communication manager's order
        /// of ProcessData, log, Respond matters here.
        /// </summary>
        private SystemModes mMode;

        //-------------------------------------------------------------------------------
        public bool BootModeSupport => false;

        //-----------------------------------------------------------------------------------
        public SetSystemModeHandler(Action<SystemModes, Action<HardwareResponseCodes>> setSystemMode)
        {
            mSetSystemMode = setSystemMode;
        }

        //-----------------------------------------------------------------------------------------------------------------
        public void ProcessData(byte[] data)
        {
            // An empty payload throws IndexOutOfRangeException, which the manager turns into
            // BadData; the cast does not check the byte, so an unnamed value becomes an unnamed
            // SystemModes value.
            mMode = (SystemModes)data[0];
        }

        //-------------------------------------------------------------------------------
        public string LogData() => $"{nameof(mMode)}: {mMode}";

        //-------------------------------------------------------------------------------
        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            // If the callback never calls the completion action, no response is sent; if it calls
            // it later, the reply goes out from whatever thread makes that call.
            mSetSystemMode(
                mMode,
                (code) => new ResponseHandler(code).Respond(sendMessage)
            );
        }
    }
}
