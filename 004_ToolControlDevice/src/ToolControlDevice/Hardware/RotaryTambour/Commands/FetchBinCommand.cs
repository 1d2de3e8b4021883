/*
 * Sends a bin fetch move that is accepted on "-CC" instead of "-OK", and treats "-CI" or "-CE" as
 * failure before the move base's door and step checks.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class FetchBinCommand : AbstractRotaryTambourMoveCommand
    {
        public FetchBinCommand(Action<ConditionCodes, string> callback, int stackAddress, int columnAddress, int upperTambourPosition, int lowerTambourPosition)
            : base(callback, timeoutMillisecs: 14000)
        {
            // For stack 2, column 11 and positions 3 and 4 the payload is "FET 12B 3 4"; the
            // column is written in hex.
            Payload = $"FET 1{stackAddress}{columnAddress:X1} {upperTambourPosition} {lowerTambourPosition}";
        }

        protected override bool IsResponseAccepted(string response)
        {
            return response.Contains("-CC");
        }

        protected override bool IsErrorResponse(string response)
        {
            if (response.Contains("-CI") || response.Contains("-CE"))
            {
                mConditionResult = ConditionCodes.TOOL_CONTROL_FAILED_TO_START_OR_COMPLETE;
                return true;
            }
            return base.IsErrorResponse(response);
        }
    }
}
