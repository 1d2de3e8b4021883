/*
 * Base class for hardware commands. A subclass sets mPayload, and the caller reads the command
 * code and payload through GetHardwareCommand and GetCommandPayload. It passes any reply to
 * ProcessResponse, then calls Finished to give the stored result to the callback. mResult starts
 * as Timeout, so a command that gets no reply reports Timeout. A command built as not expecting a
 * response starts as Success instead.
 */
using Common;
using GuiShared.Device.Hardware.Interfaces;
using System;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public abstract class AbstractCommandProvider : IHardwareCommandProvider
    {
        public Action<CommandResults> ResultsCallback { get; set; }
        public HardwareResponseCodes Response { get; private set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; set; }
        public bool IsExpectingResponse { get; } = true;

        /// <summary>
        /// Result reported by Finished. It stays Timeout until ProcessResponse replaces it, unless
        /// the second constructor sets it.
        /// </summary>
        protected CommandResults mResult = CommandResults.Timeout;
        protected byte[] mPayload;
        protected readonly HardwareCommands mCommand;
        private readonly bool mLogSuccessResponse;

        protected AbstractCommandProvider(HardwareCommands command, Action<CommandResults> callback, bool logSuccessResponse = true, int timeoutMillisecs = 2000)
        {
            ResultsCallback = callback;
            mCommand = command;
            mLogSuccessResponse = logSuccessResponse;
            TimeoutMillisecs = timeoutMillisecs;
        }

        /// <summary>
        /// Chains to the first constructor, then sets IsExpectingResponse. A command that expects
        /// no reply starts as Success, so Finished reports success without any response arriving.
        /// </summary>
        protected AbstractCommandProvider(HardwareCommands command, Action<CommandResults> callback, bool isExpectingResponse, int timeoutMillseconds, bool logSuccessResponse = true)
            : this(command, callback, logSuccessResponse, timeoutMillseconds)
        {
            IsExpectingResponse = isExpectingResponse;
            mResult = isExpectingResponse ? mResult : CommandResults.Success;
        }


        public HardwareCommands GetHardwareCommand()
        {
            return mCommand;
        }

        public byte[] GetCommandPayload()
        {
            return mPayload;
        }

        public void Finished()
        {
            ResultsCallback?.Invoke(mResult);
        }

        /// <summary>
        /// The response code is read from the byte at index 1, and the first byte is not examined
        /// here. Returns true in every case, including a short payload.
        /// </summary>
        public bool ProcessResponse(byte[] responsePayload)
        {
            // With fewer than two bytes no response code exists, so the result becomes Error and
            // Response keeps its previous value.
            if (responsePayload.Length < 2)
            {
                mResult = CommandResults.Error;
                Log.Write(Log.Type.Error, $"{GetCommandDetailLogString()}: insufficient length {responsePayload.Length}");
                return true;
            }
            Response = (HardwareResponseCodes)(responsePayload[1]);
            mResult = ConvertHardwareResponseToResult(Response);



            // Every non-success result is logged. Successes are logged only when
            // logSuccessResponse was set.
            if (mResult != CommandResults.Success || mLogSuccessResponse)
            {
                Log.Write($"{GetCommandDetailLogString()}: {Response} => {mResult}");
            }

            return true;
        }

        /// <summary>
        /// By default only NoError maps to Success and every other code maps to Error. Subclasses
        /// can override this mapping.
        /// </summary>
        protected virtual CommandResults ConvertHardwareResponseToResult(HardwareResponseCodes hwResponse)
        {
            return hwResponse == HardwareResponseCodes.NoError ? CommandResults.Success : CommandResults.Error;
        }

        protected virtual string GetCommandDetailLogString()
        {
            return $"{mCommand} {DeviceID}";
        }
    }
}
