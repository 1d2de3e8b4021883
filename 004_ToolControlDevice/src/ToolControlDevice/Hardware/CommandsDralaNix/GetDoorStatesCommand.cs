/*
 * Passes no callback to the base class and reports through its own typed callback instead. On an
 * error it gives a null list; otherwise it gives the open door addresses parsed from
 * mStatusString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
    //  Reads which locker hub doors stand open: the board answers with their addresses ("RDSA 3,7-OK"; none open: "RDSA-OK")
    internal class GetDoorStatesCommand : AbstractRotaryTambourCommand
    {
        public const string PAYLOAD = "RDSA";

        private readonly Action<ConditionCodes, List<int>> mResultCallback;

        public GetDoorStatesCommand(Action<ConditionCodes, List<int>> callback)
            : base(null, false, false)
        {
            mResultCallback = callback;
            Payload = PAYLOAD;
        }

        public static List<int> ParseOpenDoors(string statusString)
        {
            // Splits on commas and spaces and keeps only positive integers. For "3,7" it yields
            // [3, 7]. A non-numeric piece becomes -1 and is dropped, as is 0, and a null or empty
            // string gives an empty list.
            return (statusString ?? string.Empty)
                .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => int.TryParse(a, out int address) ? address : -1)
                .Where(a => a > 0)
                .ToList();
        }

        protected override void InvokeCallback()
        {
            if (mConditionResult != ConditionCodes.NoError)
            {
                // On failure the callback gets null, not an empty list, so an empty list means the
                // read succeeded and no door is open.
                mResultCallback?.Invoke(mConditionResult, null);
                return;
            }
            mResultCallback?.Invoke(mConditionResult, ParseOpenDoors(mStatusString));
        }
    }
}
