/*
 * Sets the LED flash rate with "CLTF", for example "CLTF 500", using the base's "-OK" handling;
 * values outside 0-9999 throw before any payload exists.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class LedFlashRateCommand : AbstractRotaryTambourCommand
    {
        public int FlashRate { get; }

        public LedFlashRateCommand(Action<ConditionCodes, string> callback, int flashRate) : base(callback)
        {
            if (flashRate < 0 || flashRate > 9999)
            {
                throw new ArgumentOutOfRangeException($"Invalid flashRate value of {flashRate}, allowed is 0-9999");
            }
            FlashRate = flashRate;
            Payload = $"CLTF {flashRate}";
        }
    }
}
