/*
 * Serialisable copy of a toggle bit: BitNum, Length1 and Length2 hold its bit number and two
 * lengths, converted both ways by ToToggleBit and FromToggleBit.
 */
using ObvaRo.IR;

namespace ObvaRo.Util.Serialization.DataObjects
{
    public class ToggleBitDataObject
    {
        public int BitNum { get; set; }

        public int Length1 { get; set; }

        public int Length2 { get; set; }

        public ToggleBit ToToggleBit()
        {
            return new ToggleBit(BitNum, Length1, Length2);
        }

        public static ToggleBitDataObject FromToggleBit(ToggleBit toggleBit)
        {
            return new ToggleBitDataObject()
            {
                BitNum = toggleBit.bitNo,
                Length1 = toggleBit.len1,
                Length2 = toggleBit.len2,
            };
        }
    }
}
