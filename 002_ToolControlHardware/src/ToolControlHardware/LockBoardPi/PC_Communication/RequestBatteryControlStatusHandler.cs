/*
 * Acknowledges a battery control status request with Success and then runs the supplied update
 * callback on the thread pool. The request payload is ignored and the handler is not supported in
 * boot mode.
 */
using System;
using System.Threading.Tasks;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class RequestBatteryControlStatusHandler : ICommandHandler
    {
        /// <summary>
        /// Status update callback supplied by the owner; it may be null, in which case only the
        /// acknowledgement is sent.
        /// </summary>
        private readonly Action mUpdateStatusRequest;

        //--------------------------------------------------------------------
        public bool BootModeSupport => false;

        //--------------------------------------------------------------------
        public RequestBatteryControlStatusHandler(
            Action updateStatusRequest)
        {
            this.mUpdateStatusRequest = updateStatusRequest;
        }

        //--------------------------------------------------------------------
        public string LogData() => null;

        //--------------------------------------------------------------------
        public void ProcessData(byte[] b)
        {
        }

        //--------------------------------------------------------------------
        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            // The acknowledgement goes out before the update starts, so the reply never waits for
            // the status work.
            new ResponseHandler(HardwareResponseCodes.Success).Respond(sendMessage);
            // Task.Run returns at once and the callback runs later on a pool thread; any exception
            // it throws is not seen by the caller.
            Task.Run(() => mUpdateStatusRequest?.Invoke());
        }
    }
}
