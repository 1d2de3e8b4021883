/*
 * Base class for hardware commands. A subclass sets the command code and request payload, which
 * callers read through GetHardwareCommand and GetCommandPayload. The reply goes to
 * ProcessResponse, and Finished then passes the stored result to the callback. The result stays
 * NO_RESPONSE until ProcessResponse runs, so calling Finished without a reply reports no response.
 */
using System;
using Common;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI.HwTester.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public abstract class AbstractCommandProvider : IHardwareCommandProvider
    {
        /// <summary>
        /// Request bytes, which each subclass constructor is expected to set.
        /// </summary>
        protected byte[] mPayload;
        protected readonly HardwareCommands mCommand;
        private readonly bool mLogSuccessResponse;

        public Action<CommandResults> ResultsCallback { get; set; }
        public HardwareResponseCodes Response { get; private set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; set; }

        protected CommandResults mResult = CommandResults.NO_RESPONSE;

        protected AbstractCommandProvider(HardwareCommands command, Action<CommandResults> callback, bool logSuccessResponse = true, int timeoutMillisecs = 2000)
        {
            ResultsCallback = callback;
            mCommand = command;
            mLogSuccessResponse = logSuccessResponse;
            TimeoutMillisecs = timeoutMillisecs;
        }
        
        public HardwareCommands GetHardwareCommand()
        {
            return mCommand;
        }
        
        public byte[] GetCommandPayload() => mPayload;

        public void Finished()
        {
            ResultsCallback?.Invoke(mResult);
        }

        /// <summary>
        /// Reads the response code from byte 1 of the reply. A reply shorter than two bytes is
        /// logged as an error and becomes COMMAND_REJECT. Returns true on both paths. Non-success
        /// results are always logged, while successes are logged only when logSuccessResponse was
        /// set.
        /// </summary>
        public bool ProcessResponse(byte[] responsePayload)
        {
            if (responsePayload.Length < 2)
            {
                mResult = CommandResults.COMMAND_REJECT;
                Log.Write(Log.Type.ERROR, $"{GetCommandDetailLogString()}: insufficient length {responsePayload.Length}");
                return true;
            }

            Response = (HardwareResponseCodes)responsePayload[1];
            mResult = ConvertHardwareResponseToResult(Response);

            if(mResult != CommandResults.SUCCESS || mLogSuccessResponse)
                Log.Write($"{GetCommandDetailLogString()}: {Response} => {mResult}");

            return true;
        }

        /// <summary>
        /// Converts a wire response code to an acceptable value for the aggregator callback
        /// </summary>
        protected virtual CommandResults ConvertHardwareResponseToResult(HardwareResponseCodes hwResponse)
        {
            // Any code other than Success, whether known or not, yields COMMAND_REJECT.
            return hwResponse switch
            {
                HardwareResponseCodes.Success => CommandResults.SUCCESS,
                _ => CommandResults.COMMAND_REJECT
            };
        }

        protected virtual string GetCommandDetailLogString() => $"{mCommand} {DeviceID}";
    }
}
