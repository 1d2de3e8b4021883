/*
 * Locks the door latch with "FDLK" or unlocks it with "FDUL", using the base's "-OK" reply
 * handling and string callback.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class MoveDoorLatchCommand : AbstractRotaryTambourCommand
    {
        public bool IsLocking { get; }

        public MoveDoorLatchCommand(Action<ConditionCodes, string> callback, bool isLocking) : base(callback)
        {
            IsLocking = isLocking;
            Payload = isLocking ? "FDLK" : "FDUL";
        }
    }
}
