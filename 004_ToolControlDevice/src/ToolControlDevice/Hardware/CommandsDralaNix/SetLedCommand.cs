using System;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
    //  Sets the two LEDs of the locker hub door at an address
    internal class SetLedCommand : AbstractRotaryTambourCommand
    {
        public SetLedCommand(Action<ConditionCodes, string> callback, int address, LedStatesDralaNix primary, LedStatesDralaNix secondary)
            : base(callback, false)
        {
            Payload = $"LED {address} {(int)primary} {(int)secondary}";
        }
    }
}
