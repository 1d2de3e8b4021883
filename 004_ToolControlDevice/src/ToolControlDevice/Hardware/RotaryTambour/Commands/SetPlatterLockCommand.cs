/*
 * Locks the platter with "MLK" or unlocks it with "MUL", using the base's "-OK" reply handling and
 * string callback.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class SetPlatterLockCommand : AbstractRotaryTambourCommand
    {
        public bool IsLocking { get; }

        public SetPlatterLockCommand(Action<ConditionCodes, string> callback, bool isLocking) : base(callback)
        {
            IsLocking = isLocking;
            Payload = isLocking ? "MLK" : "MUL";
        }
    }
}
