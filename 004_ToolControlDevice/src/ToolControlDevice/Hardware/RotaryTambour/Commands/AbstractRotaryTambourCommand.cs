/*
 * Base class for the rotary tambour serial commands. A subclass sets Payload, and
 * GetCommandPayload sends it as ASCII followed by a carriage return. ProcessResponseInternal then
 * matches reply lines that echo the payload, and Finished hands the outcome to the callback.
 * mConditionResult starts at FTD_COMM_FAILED and is raised to success only when a reply carrying
 * "-OK" is parsed, so a timeout or an unrecognised reply reports a communication failure.
 * mStatusString holds the data that sat between the echoed payload and "-OK".
 */
using Common;
using System;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal abstract class AbstractRotaryTambourCommand : ToolControlDevice.Hardware.CommandsAutoCrib.AbstractAutoCribCommandProvider
    {
        /// <summary>
        /// Result callback for the plain-string case; subclasses with typed results pass null here
        /// and keep their own delegate.
        /// </summary>
        protected Action<ConditionCodes, string> bgx;
        protected const string OK_RESPONSE = "-OK";
        protected const string ERROR_RESPONSE = "-E";
        protected string mStatusString = string.Empty;
        internal ConditionCodes mConditionResult = ConditionCodes.FTD_COMM_FAILED;

        protected AbstractRotaryTambourCommand(Action<ConditionCodes, string> callback, bool logSuccessResponse = true, bool logAllResponses = true, int timeoutMillisecs = 1000)
            : base(null, logSuccessResponse, logAllResponses, timeoutMillisecs)
        {
            bgx = callback;
        }

        public override byte[] GetCommandPayload()
        {
            Log.Write("Sending " + Payload);
            return Encoding.ASCII.GetBytes(Payload + "\r");
        }

        protected override bool ProcessResponseInternal(string response)
        {
            if (response.StartsWith(Payload))
            {
                // A reply that echoes the payload but has neither "-E" nor "-OK" still ends
                // matching, leaving FTD_COMM_FAILED in place.
                if (IsErrorResponse(response))
                {
                    return true;
                }
                if (IsResponseAccepted(response))
                {
                    mConditionResult = ConditionCodes.TOOL_CONTROL_SUCCESS;
                    // Keeps only the text between the echoed payload and the trailing "-OK": for
                    // Payload "RVN" and reply "RVNxyz-OK" (9 characters) the length is 9 - (3 + 3)
                    // = 3, giving "xyz".
                    mStatusString = response.Substring(Payload.Length, response.Length - (Payload.Length + OK_RESPONSE.Length));
                }
                return true;
            }
            return false;
        }

        protected virtual bool IsResponseAccepted(string response)
        {
            return response.Contains(OK_RESPONSE);
        }

        protected virtual bool IsErrorResponse(string response)
        {
            if (response.Contains(ERROR_RESPONSE))
            {
                mConditionResult = ConditionCodes.TOOLCONTROL_UNIVERSAL_INTERNAL_ERROR_BUT_NO_MESSAGE;
                return true;
            }
            return false;
        }

        public override void Finished()
        {
            // Invoke the callback regardless of success or failure
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(InvokeCallback);
        }

        protected virtual void InvokeCallback()
        {
            bgx?.Invoke(mConditionResult, mStatusString);
        }
    }
}
