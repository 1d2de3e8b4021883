/*
 * Reads the door status with "RDS" and reports a bool instead of a string, so it passes no
 * callback to the base and overrides InvokeCallback.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class GetDoorStatusCommand : AbstractRotaryTambourCommand
    {
        private readonly Action<ConditionCodes, bool> mResultCallback;

        internal GetDoorStatusCommand(Action<ConditionCodes, bool> callback)
            : base(null)
        {
            mResultCallback = callback;
            Payload = "RDS";
        }

        protected override void InvokeCallback()
        {
            // On failure the status stays empty, so this reports false.
            var doorIsOpen = mStatusString.Contains("DO-P");
            mResultCallback?.Invoke(mConditionResult, doorIsOpen);
        }
    }
}
