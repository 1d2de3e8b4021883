/*
 * Turns the LEDs off by sending "LOF" and reports through the base's "-OK" reply handling.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class LedsOffCommand : AbstractRotaryTambourCommand
    {
        public LedsOffCommand(Action<ConditionCodes, string> callback) : base(callback)
        {
            Payload = "LOF";
        }
    }
}
