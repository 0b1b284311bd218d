using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    /// <summary>
    /// Lighting LEDs for half inch slots in a tambour.
    /// </summary>
    /// <remarks>
    /// The payload holds 30 hex digits of 4 bits each, one bit per half inch slot, 120 slots total (0-119).
    /// Slot 119 is encoded in the first digit, slot 0 in the lowest bit of the last digit.
    /// </remarks>
    internal class LedsOnCommand : AbstractRotaryTambourCommand
    {
        /// <summary>
        /// Total number of LedDigits command parameter.  All tambour sizes will be 30 digits long.
        /// </summary>
        public const int TOTAL_LED_DIGITS = 30;

        /// <summary>
        /// Total number of LED bits in a tambour, equals total number of half inch slots
        /// </summary>
        public const int TOTAL_LED_BITS = 120;

        /// <summary>
        /// Half inch slots to light in range: [0-119]
        /// </summary>
        public LedsOnCommand(Action<ConditionCodes, string> callback, List<int> halfInchSlotsToLight) : 
            base(callback, timeoutMillisecs: 1000)
        {
            // The filler runs before SetPayload, so an out-of-range slot throws from the
            // constructor and no payload is set.
            SetPayloadUsingIntegerArray(arrayFiller: (intArray) =>
            {
                foreach (var halfInchSlot in halfInchSlotsToLight)
                {
                    // Valid slots are 0 to 119. Duplicate slots are harmless because setting a bit
                    // twice leaves it set.
                    if (halfInchSlot > TOTAL_LED_BITS-1 || halfInchSlot < 0)
                    {
                        throw new ArgumentOutOfRangeException($"{halfInchSlot} is invalid value");
                    }
                    SetLedAtSlot(halfInchSlot, intArray);
                }
            });

        }

        /// <summary>
        /// Light a contiguous block of slots by height
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="shelfHeightInches"></param>
        /// <param name="binHeightInches"></param>
        public LedsOnCommand(Action<ConditionCodes, string> callback, int shelfHeightInches, int binHeightInches) : 
            base(callback, timeoutMillisecs: 1000)
        {
            SetPayloadUsingIntegerArray(arrayFiller: (intArray) =>
            {
                //In half inch units
                int startHalfInchSlot = shelfHeightInches * 2;
                // Example: shelf 10, bin 3 gives slots 20 to 25, which is six half-inch slots.
                int endHalfInchSlot = startHalfInchSlot + (binHeightInches * 2) - 1;

                // A bin height of zero or less makes the end fall below the start, so it is
                // rejected as well.
                if (startHalfInchSlot < 0 || endHalfInchSlot > TOTAL_LED_BITS - 1 || endHalfInchSlot < startHalfInchSlot)
                {
                    throw new ArgumentOutOfRangeException($"{startHalfInchSlot} : {endHalfInchSlot} is invalid range");
                }

                for (int halfInchSlot = startHalfInchSlot; halfInchSlot <= endHalfInchSlot; halfInchSlot++)
                {
                    SetLedAtSlot(halfInchSlot, intArray);
                }
            });
        }

        /// <summary>
        /// Contiguous blocks of slots from lists of shelf height, bin height
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="listOfBinsToLight"></param>
        public LedsOnCommand(Action<ConditionCodes, string> callback, List<(int shelfHeightInches, int binHeightInches)> listOfBinsToLight) : 
            base(callback, timeoutMillisecs: 1000)
        {

            SetPayloadUsingIntegerArray(arrayFiller: (intArray) =>
            {
                // Overlapping bins OR into the same bits. One bad entry throws and stops the whole
                // payload.
                foreach (var (shelfHeightInches, binHeightInches) in listOfBinsToLight)
                {
                    //In half inch units
                    int startHalfInchSlot = shelfHeightInches * 2;
                    int endHalfInchSlot = startHalfInchSlot + (binHeightInches * 2) - 1;

                    if (startHalfInchSlot < 0 || endHalfInchSlot > TOTAL_LED_BITS - 1 || endHalfInchSlot < startHalfInchSlot)
                    {
                        throw new ArgumentOutOfRangeException($"{startHalfInchSlot} : {endHalfInchSlot} is invalid range");
                    }

                    for (int halfInchSlot = startHalfInchSlot; halfInchSlot <= endHalfInchSlot; halfInchSlot++)
                    {
                        SetLedAtSlot(halfInchSlot, intArray);
                    }
                }
            });
        }

        /// <summary>
        /// Light all LEDs on the tambour (no parameters).
        /// </summary>
        /// <param name="callback"></param>
        public LedsOnCommand(Action<ConditionCodes, string> callback) : 
            base(callback, timeoutMillisecs: 1000)
        {
            // Every digit is set to 'F', so all 120 bits come out set.
            char[] requestedDigits = new char[TOTAL_LED_DIGITS] ;

            // Turning all LEDs on, sets all digits to F
            for (int i=0; i< TOTAL_LED_DIGITS; i++)
            {
                requestedDigits[i] = 'F';
            }

            SetPayload(requestedDigits);
        }

        /// <summary>
        /// Sets LED to on for specified half inch slot.
        /// Accepts the integer array and sets the specific bit
        /// </summary>
        private void SetLedAtSlot(int halfInchSlot, int[] intArray)
        {
            // Digits run from slot 119 down to slot 0. Example: slot 0 gives row 29, col 0, and
            // slot 119 gives row 0, col 3.
            int row = (TOTAL_LED_BITS - 1 - halfInchSlot) / 4;
            // Within one digit, col equals (119 - slot) % 4 reversed, because 120 is a multiple of
            // 4. So the lower slot of each group of four sits in the lower bit.
            int col = halfInchSlot % 4;

            // OR keeps any bits already set by earlier slots in the same digit.
            intArray[row] |= 1 << col;
        }

        /// <summary>
        /// Sets the payload via integer array.
        /// </summary>
        /// <param name="arrayFiller">Simple lambda with an int array as a parameter, to fill the array appropriately.</param>
        /// <remarks>Digits of the array should leave in the range [0-15] and should be only one digit each before
        /// calling this function.
        /// </remarks>
        private void SetPayloadUsingIntegerArray(Action<int[]> arrayFiller)
        {
            int[] ints = new int[TOTAL_LED_DIGITS];

            for (int i = 0; i < TOTAL_LED_DIGITS; i++)
            {
                ints[i] = 0;
            }

            arrayFiller?.Invoke(ints);

            // "X1" yields a single uppercase hex digit only while the value stays in 0-15.
            // SetLedAtSlot sets at most bits 0-3, so each digit stays in range.
            SetPayload(ints.Select(i => i.ToString("X1")[0]).ToArray());

        }

        private void SetPayload(char[] requestedDigits)
        {
            // The result is "LON " followed by exactly 30 hex digits.
            Payload = "LON " + new string(requestedDigits);
        }
    }
}
