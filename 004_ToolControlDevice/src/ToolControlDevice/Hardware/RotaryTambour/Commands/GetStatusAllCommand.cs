using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class GetStatusAllCommand : AbstractRotaryTambourCommand
    {
        private int mLinesReported;

        public GetStatusAllCommand(Action<ConditionCodes, string> callback) : base(callback)
        {
            Payload = "RSA";
        }

        /// <summary>
        /// Unlike the base, this takes every line, not just those starting with the payload. An
        /// error on any line ends the command.
        /// </summary>
        protected override bool ProcessResponseInternal(string response)
        {
            mLinesReported++;
            if (IsErrorResponse(response))
            {
                return true;
            }
            if (mLinesReported > 1) // Don't start capturing until the 2nd line, the first line is the same as our payload
            {
                mStatusString += "\n" + response;
            }
            // After 5 lines, the next line reported would say '-OK' with no data so we want to stop capturing before then.
            if (mLinesReported == 5)
            {
                mConditionResult = ConditionCodes.TOOL_CONTROL_SUCCESS;
                return true;
            }
            return false;
        }
    }
}
