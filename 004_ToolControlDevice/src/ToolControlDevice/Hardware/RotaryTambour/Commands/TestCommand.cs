/*
 * Builds the "TST" test move, "TST L" for stacks or "TST S" for columns, and relies on the move
 * base to wait for "-OK" and then "MC", with a 14-second timeout.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class TestCommand : AbstractRotaryTambourMoveCommand
    {
        public enum TestModes
        {
            Stacks = 0,
            Columns
        }

        public TestModes Mode { get; }

        internal TestCommand(TestModes mode, Action<ConditionCodes, string> callback)
            : base(callback, timeoutMillisecs: 14000)
        {
            Mode = mode;
            Payload = $"TST {GetCommandCode(mode)}";
        }

        internal static string GetCommandCode(TestModes mode)
        {
            switch (mode)
            {
                case TestModes.Stacks:
                    return "L";
                case TestModes.Columns:
                    return "S";
                default:
                    // Reached only for values cast outside the two enum members.
                    throw new NotImplementedException(mode.ToString());
            }
        }
    }

}
