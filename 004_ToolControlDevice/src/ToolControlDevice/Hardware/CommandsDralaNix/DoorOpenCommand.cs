using System;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
    //  Unlatches the locker hub door at an address; the door springs open
    internal class DoorOpenCommand : AbstractRotaryTambourCommand
    {
        public DoorOpenCommand(Action<ConditionCodes, string> callback, int address)
            : base(callback)
        {
            Address = address;
            Payload = $"DO {address}";
        }

        public int Address { get; }
    }
}
