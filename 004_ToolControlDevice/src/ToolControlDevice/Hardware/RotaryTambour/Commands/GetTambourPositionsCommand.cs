/*
 * Sends "RTP" and, once the base has stored the text before "-OK", parses two tambour positions
 * into integers for a callback that takes two ints instead of a string.
 */
using Common;
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class GetTambourPositionsCommand : AbstractRotaryTambourCommand
    {
        private readonly Action<ConditionCodes, int, int> mCallback;

        internal GetTambourPositionsCommand(Action<ConditionCodes, int, int> callback)
            : base(null)
        {
            mCallback = callback;
            Payload = "RTP";
        }

        protected override void InvokeCallback()
        {
            var upperTambour = -1;
            var lowerTambour = -1;
            if (mConditionResult == ConditionCodes.TOOL_CONTROL_SUCCESS)
            {
                try
                {
                    // Each position is four hex characters, read at indexes 3 and 10 of the
                    // status; "00A0" would give 160.
                    upperTambour = Convert.ToInt32(mStatusString.Substring(3, 4), 16);
                    lowerTambour = Convert.ToInt32(mStatusString.Substring(10, 4), 16);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    // Any parse failure reports FTD_COM_FAILED_RESPONSE; a position not yet parsed
                    // stays -1.
                    mConditionResult = ConditionCodes.FTD_COM_FAILED_RESPONSE;
                }
            }
            mCallback?.Invoke(mConditionResult, upperTambour, lowerTambour);
        }
    }
}
