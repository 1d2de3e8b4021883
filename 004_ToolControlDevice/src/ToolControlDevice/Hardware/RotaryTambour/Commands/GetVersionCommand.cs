/*
 * Sends "RVN" and returns the text before "-OK" through the base's string callback, without
 * logging successful replies.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class GetVersionCommand : AbstractRotaryTambourCommand
    {
        public GetVersionCommand(Action<ConditionCodes, string> callback)
            : base(callback, logSuccessResponse: false)
        {
            bgx = callback;
            Payload = "RVN";
        }
    }
}
