/*
 * Base of the AutoCrib commands. Each command is sent as AutoCribCmd with its Payload encoded as
 * ASCII. Each response arrives as a byte array at ProcessResponse, which decodes and trims it and
 * passes it to the subclass. The result starts as Timeout and becomes Success only when the
 * subclass reports a response complete. Finished then reports that result through ResultsCallback.
 * Subclasses set Payload and implement ProcessResponseInternal.
 */
using System;
using System.Text;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.CommandsAutoCrib
{
    //  A command sent as an ASCII line (Payload); each response line is handed to ProcessResponseInternal
    //  until it returns true (the command is complete)
    public abstract class AbstractAutoCribCommandProvider : IGenericCommandProvider<HardwareCommands>
    {
        private readonly bool mLogSuccessResponse;
        private readonly bool mLogAllResponses;
        /// <summary>
        /// Stays Timeout unless a complete response arrives, so a command that ends without one
        /// reports Timeout through Finished.
        /// </summary>
        protected CommandResults mResult = CommandResults.Timeout;

        public Action<CommandResults> ResultsCallback { get; set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; set; }
        public string Payload { get; protected set; }

        protected AbstractAutoCribCommandProvider(Action<CommandResults> callback, bool logSuccessResponse = true, bool logAllResponses = true, int timeoutMillisecs = 1000)
        {
            ResultsCallback = callback;
            mLogSuccessResponse = logSuccessResponse;
            mLogAllResponses = logAllResponses;
            TimeoutMillisecs = timeoutMillisecs;
        }

        //------------------------------------------------------------------------------------------
        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.AutoCribCmd;
        }

        //------------------------------------------------------------------------------------------
        public virtual byte[] GetCommandPayload()
        {
            // Payload must be set by the subclass before sending, because Encoding.GetBytes throws
            // on a null string.
            return Encoding.ASCII.GetBytes(Payload);
        }

        //------------------------------------------------------------------------------------------
        public bool ProcessResponse(byte[] responsePayload)
        {
            // Trim strips leading and trailing whitespace, including line endings, before the
            // subclass sees the text.
            string response = Encoding.ASCII.GetString(responsePayload).Trim();
            bool complete = ProcessResponseInternal(response);
            if (complete)
            {
                mResult = CommandResults.Success;
            }
            // With logAllResponses, every response is logged. With only logSuccessResponse, just
            // the completing response is logged. With both flags false, nothing is logged.
            if (mLogAllResponses || (complete && mLogSuccessResponse))
            {
                Log.Write($"{DeviceID} {Payload}: {response}");
            }
            return complete;
        }

        //------------------------------------------------------------------------------------------
        protected abstract bool ProcessResponseInternal(string response);

        //------------------------------------------------------------------------------------------
        public virtual void Finished()
        {
            // A null ResultsCallback skips the report; otherwise it receives Success or the
            // initial Timeout.
            ResultsCallback?.Invoke(mResult);
        }
    }
}
