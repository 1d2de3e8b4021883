/*
 * Command handler that ignores incoming payload bytes, reports boot-mode support, and on respond
 * runs the action given at construction instead of sending a reply.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.Mediator
{
    public class BootLoaderExecuteHandler : ICommandHandler
    {
        private readonly Action mExecute;

        public bool BootModeSupport => true;

        public BootLoaderExecuteHandler(Action executeAction)
        {
            mExecute = executeAction;
        }

        public void ProcessData(byte[] b)
        {
        }

        public string LogData()
        {
            return null;
        }

        /// <summary>
        /// The sendMessage callback is never used; the injected action is the whole response.
        /// </summary>
        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            mExecute();
        }
    }
}
