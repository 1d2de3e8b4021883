/*
 * Sends "RCS" and, unlike the base, keeps everything after the echoed payload as status without
 * expecting or stripping "-OK"; any echoing reply without "-E" counts as success.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class GetStatusCalCommand : AbstractRotaryTambourCommand
    {
        public GetStatusCalCommand(Action<ConditionCodes, string> callback) : base(callback)
        {
            Payload = "RCS";
        }

        protected override bool ProcessResponseInternal(string response)
        {
            if (response.StartsWith(Payload))
            {
                if (!IsErrorResponse(response))
                {
                    mConditionResult = ConditionCodes.TOOL_CONTROL_SUCCESS;
                    // For the reply "RCSabc" this yields "abc".
                    mStatusString = response.Substring(Payload.Length, response.Length - Payload.Length);
                }
                return true;
            }
            return false;
        }
    }
}
