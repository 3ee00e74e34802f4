using System;

namespace ObvaRo.IR
{
    /// <summary>
    /// One entry of SigData that alternates between presses: bitNo is its index in SigData, len1
    /// and len2 are the indexes into Lengths that it takes on the first and second press.
    /// </summary>
    [Serializable]
    public struct ToggleBit
    {
        public int bitNo;
        public int len1;
        public int len2;

        public ToggleBit(int bitNo, int len1, int len2)
        {
            this.bitNo = bitNo;
            this.len1 = len1;
            this.len2 = len2;
        }
    }
}
