/*
 * Builds the "CAL" calibration move, for example "CAL TU" for UpperTambour, and relies on the move
 * base to collect status lines until "MC". A reported success is kept only if those collected
 * lines contain "c1".
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class CalibrateCommand : AbstractRotaryTambourMoveCommand
    {
        public enum CalibrateModes
        {
            Stacks = 0,
            Columns,
            UpperTambour,
            LowerTambour,
        }

        public CalibrateModes Mode { get; }

        internal CalibrateCommand(CalibrateModes mode, Action<ConditionCodes, string> callback)
            : base(callback, timeoutMillisecs: 14000)
        {
            Mode = mode;
            Payload = $"CAL {GetCommandCode(mode)}";
        }

        internal static string GetCommandCode(CalibrateModes mode)
        {
            switch (mode)
            {
                case CalibrateModes.Stacks:
                    return "L";
                case CalibrateModes.Columns:
                    return "S1";
                case CalibrateModes.UpperTambour:
                    return "TU";
                case CalibrateModes.LowerTambour:
                    return "T";
                default:
                    // Reached only for values cast outside the four enum members.
                    throw new NotImplementedException(mode.ToString());
            }
        }

        public override void Finished()
        {
            // Downgrades success to TOOL_CONTROL_FAILED_TO_START_OR_COMPLETE when "c1" is absent;
            // this must run before base.Finished, which hands mConditionResult to the callback.
            if (mConditionResult == ConditionCodes.TOOL_CONTROL_SUCCESS
                && !mStatusString.Contains("c1"))
            {
                mConditionResult = ConditionCodes.TOOL_CONTROL_FAILED_TO_START_OR_COMPLETE;
            }
            base.Finished();
        }

    }
}
