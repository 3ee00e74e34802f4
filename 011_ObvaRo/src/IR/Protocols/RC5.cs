/*
 * Packs a system code and a key code into 14 bits and encodes them as two 36 kHz frames, identical
 * except for the third bit, which are returned together as a DoubleSignal; CodeToMainSignal turns
 * each bit array into run entries.
 */
using System.Collections.Generic;

namespace ObvaRo.IR.Protocols;

public class RC5
{
    public static DoubleSignal GenerateSignal(int sysCode, int keyCode)
    {
        var sig1 = new ModulatedSignal();
        var sig2 = new ModulatedSignal();
        sig1.ModulationFreq = sig2.ModulationFreq = 36000;   
        double[] len = { 0.9, 1.8 };
        sig1.Lengths = sig2.Lengths = len;
        sig1.NoRepeats = 1;
        sig1.IntraSigPause = 89.0;
        sig2.NoRepeats = 1;
        sig2.IntraSigPause = 89.0;

        byte[] vals = new byte[14]; //start bits, toggle, five bits for System Code and 6 for Key Code

        vals[0] = 1;
        vals[1] = 1;
        vals[2] = 1;
        // Only bits 4 to 0 of sysCode are used, most significant first; sysCode 5 gives 0,0,1,0,1.
        vals[3] = (byte)((sysCode & 0x10) != 0 ? 1 : 0);
        vals[4] = (byte)((sysCode & 0x8) != 0 ? 1 : 0);
        vals[5] = (byte)((sysCode & 0x4) != 0 ? 1 : 0);
        vals[6] = (byte)((sysCode & 0x2) != 0 ? 1 : 0);
        vals[7] = (byte)((sysCode & 0x1) != 0 ? 1 : 0);

        // Only bits 5 to 0 of keyCode are used, most significant first; keyCode 12 gives
        // 0,0,1,1,0,0.
        vals[8] = (byte)((keyCode & 0x20) != 0 ? 1 : 0);
        vals[9] = (byte)((keyCode & 0x10) != 0 ? 1 : 0);
        vals[10] = (byte)((keyCode & 0x8) != 0 ? 1 : 0);
        vals[11] = (byte)((keyCode & 0x4) != 0 ? 1 : 0);
        vals[12] = (byte)((keyCode & 0x2) != 0 ? 1 : 0);
        vals[13] = (byte)((keyCode & 0x1) != 0 ? 1 : 0);

        sig1.MainSignal = CodeToMainSignal(vals);
        sig1.RepeatSignal = sig1.MainSignal;

        // Changing vals[2] only after sig1 is encoded gives sig2 the opposite value in that bit
        // while every other bit stays the same.
        vals[2] = 0;

        sig2.MainSignal = CodeToMainSignal(vals);
        sig2.RepeatSignal = sig2.MainSignal;

        return new DoubleSignal(sig1, sig2);
    }

    protected static byte[] CodeToMainSignal(byte[] binVals)
    {
        List<byte> bytes = new List<byte>(16);

        // Each later bit adds two 0 entries when it equals the previous bit and one 1 entry when
        // it differs, so 1,1,0 yields 0,0,1; an even count then gets one more 0, so the result
        // always has an odd length.
        byte prevBit = binVals[0]; //1st bit always '1'           
        for (int i = 1; i < binVals.Length; i++)
        {
            if (prevBit == 0)
            {
                if (binVals[i] == 0)
                {
                    bytes.Add(0);
                    bytes.Add(0);
                }
                else
                {
                    bytes.Add(1);
                }
            }
            else
            {
                if (binVals[i] == 0)
                {
                    bytes.Add(1);
                }
                else
                {
                    bytes.Add(0);
                    bytes.Add(0);
                }
            }
            prevBit = binVals[i];
        }
        //go back to base level...
        if (bytes.Count % 2 == 0) bytes.Add(0);
        return bytes.ToArray();
    }
}
