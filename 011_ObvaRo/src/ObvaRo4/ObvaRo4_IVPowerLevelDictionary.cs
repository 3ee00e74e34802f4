/*
 * Maps a power level from 0 to 16 onto a low row and a high row of five bytes each, and each row
 * repeats one byte. Levels 1 to 8 set that many bits in the low byte from the top bit down and
 * leave the high byte zero. Levels 9 to 16 keep the low byte at 0xFF and set level minus 8 bits in
 * the high byte. GetPowerLevel turns the static bit patterns into bytes through ConvertToByte.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace ObvaRo.ObvaRo4
{
    public class ObvaRo4_IVPowerLevelDictionary
    {
        /// <summary>
        /// Both arrays are reference types, so a copy of the struct shares the same bytes as the
        /// original.
        /// </summary>
        public struct ByteStruct
        {
            public byte[] HighPowerBytes { get; set; }
            public byte[] LowPowerBytes { get; set; }
        }

        /// <summary>
        /// A BitArray built from bools puts element 0 in the lowest bit when copied to a byte, so
        /// these patterns fill from bit 7 down: byteLevelOne is 0x80, byteLevelTwo 0xC0 and
        /// byteLevelSeven 0xFE. The instances are shared statics, so changing one would change
        /// every level built from it afterwards.
        /// </summary>
        private static readonly BitArray byteLevelZero = new BitArray(new[] { false, false, false, false, false, false, false, false });
        private static readonly BitArray byteLevelSeven = new BitArray(new[] { false, true, true, true, true, true, true, true });
        private static readonly BitArray byteLevelSix = new BitArray(new[] { false, false, true, true, true, true, true, true });
        private static readonly BitArray byteLevelFive = new BitArray(new[] { false, false, false, true, true, true, true, true });
        private static readonly BitArray byteLevelFour = new BitArray(new[] { false, false, false, false, true, true, true, true });
        private static readonly BitArray byteLevelThree = new BitArray(new[] { false, false, false, false, false, true, true, true });
        private static readonly BitArray byteLevelTwo = new BitArray(new[] { false, false, false, false, false, false, true, true });
        private static readonly BitArray byteLevelOne = new BitArray(new[] { false, false, false, false, false, false, false, true });

        /// <summary>
        /// Gives 0xFF; it is the low byte for levels 9 to 16 and both bytes at level 16.
        /// </summary>
        private static readonly BitArray byteLevelEight = new BitArray(new[] { true, true, true, true, true, true, true, true });

        /// <summary>
        /// Builds a new dictionary and new arrays on each call. Keys run from 0 to 16, so the
        /// indexer throws KeyNotFoundException for any other key.
        /// </summary>
        public static Dictionary<int, ByteStruct> CreatePowerLevelDictionary()
        {
            return new Dictionary<int, ByteStruct>
            {
                {0, GetPowerLevelZero()},
                {1, GetPowerLevelOne()},
                {2, GetPowerLevelTwo()},
                {3, GetPowerLevelThree()},
                {4, GetPowerLevelFour()},
                {5, GetPowerLevelFive()},
                {6, GetPowerLevelSix()},
                {7, GetPowerLevelSeven()},
                {8, GetPowerLevelEight()},
                {9, GetPowerLevelNine()},
                {10, GetPowerLevelTen()},
                {11, GetPowerLevelEleven()},
                {12, GetPowerLevelTwelve()},
                {13, GetPowerLevelThirteen()},
                {14, GetPowerLevelFourteen()},
                {15, GetPowerLevelFifteen()},
                {16, GetPowerLevelSixteen()},
            };
        }

        /// <summary>
        /// Rejects anything that is not exactly eight items, since the one-byte target holds eight
        /// bits. A BitArray's CopyTo then packs item 0 into the lowest bit.
        /// </summary>
        private static byte ConvertToByte(ICollection bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }
            var bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        /// <summary>
        /// The low pattern comes first in the argument list. Level 10 passes 0xFF and 0xC0, for
        /// example, giving a low row of five 0xFF and a high row of five 0xC0.
        /// </summary>
        protected static ByteStruct GetPowerLevel(BitArray byteLevelLow, BitArray byteLevelHigh)
        {
            var high = new BitArray[5];
            var low = new BitArray[5];

            high[0] = high[1] = high[2] = high[3] = high[4] = byteLevelHigh;
            low[0] = low[1] = low[2] = low[3] = low[4] = byteLevelLow;

            var returnHighBytes = new byte[5];
            var returnLowBytes = new byte[5];

            for (var i = 0; i < 5; i++)
            {
                returnHighBytes[i] = ConvertToByte(high[i]);
                returnLowBytes[i] = ConvertToByte(low[i]);
            }

            return new ByteStruct
            {
                HighPowerBytes = returnHighBytes, LowPowerBytes = returnLowBytes
            };
        }

        private static ByteStruct GetPowerLevelSixteen()
        {
            return GetPowerLevel(byteLevelEight, byteLevelEight);
        }

        private static ByteStruct GetPowerLevelFifteen()
        {
            // Level 15 gives a low byte of 0xFF and a high byte of 0xFE, so 8 + 7 = 15 bits are
            // set.
            return GetPowerLevel(byteLevelEight, byteLevelSeven);
        }

        private static ByteStruct GetPowerLevelFourteen()
        {
            return GetPowerLevel(byteLevelEight, byteLevelSix);
        }

        private static ByteStruct GetPowerLevelThirteen()
        {
            return GetPowerLevel(byteLevelEight, byteLevelFive);
        }

        private static ByteStruct GetPowerLevelTwelve()
        {
            return GetPowerLevel(byteLevelEight, byteLevelFour);
        }

        private static ByteStruct GetPowerLevelEleven()
        {
            return GetPowerLevel(byteLevelEight, byteLevelThree);
        }

        private static ByteStruct GetPowerLevelTen()
        {
            return GetPowerLevel(byteLevelEight, byteLevelTwo);
        }

        private static ByteStruct GetPowerLevelNine()
        {
            return GetPowerLevel(byteLevelEight, byteLevelOne);
        }

        private static ByteStruct GetPowerLevelEight()
        {
            // Level 8 is the last level whose high row is zero.
            return GetPowerLevel(byteLevelEight, byteLevelZero);
        }

        private static ByteStruct GetPowerLevelSeven()
        {
            return GetPowerLevel(byteLevelSeven, byteLevelZero);
        }

        private static ByteStruct GetPowerLevelSix()
        {
            return GetPowerLevel(byteLevelSix, byteLevelZero);
        }

        private static ByteStruct GetPowerLevelFive()
        {
            return GetPowerLevel(byteLevelFive, byteLevelZero);
        }

        private static ByteStruct GetPowerLevelFour()
        {
            return GetPowerLevel(byteLevelFour, byteLevelZero);
        }

        private static ByteStruct GetPowerLevelThree()
        {
            return GetPowerLevel(byteLevelThree, byteLevelZero);
        }

        private static ByteStruct GetPowerLevelTwo()
        {
            return GetPowerLevel(byteLevelTwo, byteLevelZero);
        }

        private static ByteStruct GetPowerLevelOne()
        {
            return GetPowerLevel(byteLevelOne, byteLevelZero);
        }

        /// <summary>
        /// Builds the all-zero rows directly; the result equals GetPowerLevel with byteLevelZero
        /// for both rows.
        /// </summary>
        private static ByteStruct GetPowerLevelZero()
        {
            return new ByteStruct
            {
                HighPowerBytes = new byte[5], LowPowerBytes = new byte[5]
            };
        }
    }
}
