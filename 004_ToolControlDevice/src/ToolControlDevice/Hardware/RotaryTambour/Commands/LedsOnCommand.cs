/*
 * Builds an "LON" command whose argument is 30 hex digits, each switching four of 120 LEDs, one
 * LED per half inch. The constructors accept single half-inch slots, one shelf-and-bin span, a
 * list of spans, or nothing, which lights all LEDs. Each of the first three fills an int array
 * through SetPayloadUsingIntegerArray, which turns every entry into one hex character.
 * Out-of-range input throws ArgumentOutOfRangeException from the constructor, so no command is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    internal class LedsOnCommand : AbstractRotaryTambourCommand
    {
        public const int TOTAL_LED_DIGITS = 30;
        public const int TOTAL_LED_BITS = 120;

        public LedsOnCommand(Action<ConditionCodes, string> callback, List<int> halfInchSlotsToLight) : base(callback)
        {
            SetPayloadUsingIntegerArray(intArray =>
            {
                foreach (var slot in halfInchSlotsToLight)
                {
                    // Valid slots are 0-119; duplicate slots do no harm because the bits are ORed.
                    if (slot > TOTAL_LED_BITS - 1 || slot < 0)
                    {
                        throw new ArgumentOutOfRangeException($"{slot} is invalid value");
                    }
                    SetLedAtSlot(slot, intArray);
                }
            });
        }

        public LedsOnCommand(Action<ConditionCodes, string> callback, int shelfHeightInches, int binHeightInches) : base(callback)
        {
            SetPayloadUsingIntegerArray(intArray =>
            {
                // Inches become half-inch slots: shelf 1 with bin 1 gives slots 2 to 3. A zero or
                // negative bin height makes the end fall below the start, which throws.
                var startLedSlot = shelfHeightInches * 2;
                var endLedSlot = startLedSlot + (binHeightInches * 2) - 1; // subtract 1 because our start and end are inclusive
                if ((startLedSlot < 0)
                || (endLedSlot > (TOTAL_LED_BITS - 1))
                || (endLedSlot < startLedSlot))
                {
                    throw new ArgumentOutOfRangeException($"{startLedSlot} : {endLedSlot} is invalid range");
                }

                for (int ndx = startLedSlot; ndx <= endLedSlot; ndx++)
                {
                    SetLedAtSlot(ndx, intArray);
                }
            });
        }

        public LedsOnCommand(Action<ConditionCodes, string> callback, List<(int shelfInches, int binInches)> listOfBinsToLight) : base(callback)
        {
            SetPayloadUsingIntegerArray(intArray =>
            {
                // Overlapping spans set the same bits again; a single bad span throws and discards
                // the whole command.
                foreach (var tuple in listOfBinsToLight)
                {
                    var startLedSlot = tuple.shelfInches * 2;
                    var endLedSlot = startLedSlot + (tuple.binInches * 2) - 1; // subtract 1 because our start and end are inclusive
                    if ((startLedSlot < 0)
                        || (endLedSlot > (TOTAL_LED_BITS - 1))
                        || (endLedSlot < startLedSlot))
                    {
                        throw new ArgumentOutOfRangeException($"{startLedSlot} : {endLedSlot} is invalid range");
                    }

                    for (int ndx = startLedSlot; ndx <= endLedSlot; ndx++)
                    {
                        SetLedAtSlot(ndx, intArray);
                    }
                }
            });
        }

        public LedsOnCommand(Action<ConditionCodes, string> callback) : base(callback)
        {
            var requestedLedCharArray = new char[TOTAL_LED_DIGITS];
            for (var ndx = 0; ndx < TOTAL_LED_DIGITS; ndx++)
            {
                // 'F' sets all four bits of a digit, so all 120 LEDs light.
                requestedLedCharArray[ndx] = 'F';
            }

            SetPayload(requestedLedCharArray);
        }

        /// <summary>
        /// Digits run from the highest slots down to the lowest: slot 0 lands in digit 29 bit 0,
        /// slot 3 in digit 29 bit 3, and slot 4 in digit 28 bit 0. Slots 2 and 3 together give 4 |
        /// 8 = 12, written as 'C'.
        /// </summary>
        private void SetLedAtSlot(int halfInchSlot, int[] intArray)
        {
            // Each led digit controls 4 leds
            var ndx = (TOTAL_LED_BITS - 1 - halfInchSlot) / 4;
            var shift = halfInchSlot % 4;
            intArray[ndx] |= (1 << shift);
        }

        private void SetPayloadUsingIntegerArray(Action<int[]> arrayFiller)
        {
            var requestedLedIntArray = new int[TOTAL_LED_DIGITS];

            for (var ndx = 0; ndx < TOTAL_LED_DIGITS; ndx++)
            {
                requestedLedIntArray[ndx] = 0;
            }

            arrayFiller?.Invoke(requestedLedIntArray);

            // Each entry is at most 15, so "X1" yields exactly one hex character per digit.
            var requestedLedCharArray = requestedLedIntArray.Select(i => i.ToString("X1")[0]).ToArray();

            SetPayload(requestedLedCharArray);
        }

        private void SetPayload(char[] requestedDigits)
        {
            Payload = $"LON {new string(requestedDigits)}";
        }
    }
}
