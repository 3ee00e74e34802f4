using System;
using System.Collections;
using System.Globalization;
using ObvaRo.IR;
using ObvaRo.Util;

namespace ObvaRo.ObvaRo2
{
    /// <summary>
    /// An implementation of a ModulatedSignal that uses ObvaRo2 coding 
    /// of IR signals. Format for a modulated signal is:
    ///  S 	<start of signal data, redundant>
    ///  XX 	<modulating frequency>
    ///  LXXXK
    ///  LXXXK
    ///  ...	<length data, 1 to 8 lengths>
    ///	                Note: length terminates after last Kxxx data,
    ///	                so use remaining 3 positions if <8 pulses, 
    ///	                and 1 more if an odd number is used.	
    ///					The length is measured in units of 1/ 4MHz; to 
    ///					convert to microseconds divide the length by 4.
    ///					The maximum length is 0xffff (65535 decimal). 
    ///  C..CC 	<CI coded repeating signal data. A repeat is defined by the 
    ///				two standard terminating numbers, 8 and 0> ) 
    ///  PXXXX 	<inter-signal pause, in 1/4 MHz, 2us units internally as
    ///				pause/8 is used (for the ObvaRo2) 
    ///  R00XXK	<no of repeats, maximum is 0xffff; value 0,1 are same>
    ///	Uses CI codes (see any description of how to use capital I codes 
    ///	with ObvaRo2). 
    /// </summary>
    [Serializable]
    public class ObvaRo2ModulatedSignal : ModulatedSignal
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ObvaRo2ModulatedSignal()
        {
        }

        /// <summary>
        /// Constructor. As this is not a named signal, so just set data of signal.
        /// </summary>
        /// <param name="data">String data that this signal represents</param>
        /// <param name="uid">Unique identifier for this signal.</param>
        public ObvaRo2ModulatedSignal(String data, byte[] uid)
        {
            // The uid is stored before decoding, so it is already set if DecodeData throws partway
            // through.
            this.uid = uid;
            DecodeData(data, this);
        }
        
        /// <summary>
        /// Constructor. As this is a named signal, so just set data of signal.
        /// </summary>
        /// <param name="data">String data that this signal represents</param>
        /// <param name="name">Name of this signal</param>
        /// <param name="uid">Unique identifier for this signal.</param>
        public ObvaRo2ModulatedSignal(string data, string name, byte[] uid)
        {
            this.name = name;
            this.uid = uid;
            // Decoding fills this instance's fields directly; any malformed data surfaces as an
            // exception from the constructor.
            DecodeData(data, this);
        }

        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Converts a ModulatedSignal to a ObvaRo2 compatible form.
        /// </summary>
        /// <param name="sig">The ModulatedSignal.</param>
        /// <returns>The ObvaRo2 data form of sig.</returns>
        public static String ModSignalToObvaRo2Data(ModulatedSignal sig)
        {
            System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
            // The device encoding has room for at most 8 length values, so longer length tables
            // are rejected before anything is built.
            if (sig.Lengths.Length > 8)
            {
                throw new ObvaRo2SignalDataException(
                    "The ObvaRo2 cannot output this signal as there are more than 8 length values.",
                    new ObvaRo2Error(ErrorCode.OUTPUT_SIG_TOO_MANY_LENGTHS));
            }
            // Add carrier frequency
            try
            {
                // The carrier is sent as a divisor of the 4 MHz clock rather than as a frequency,
                // e.g. 38 kHz gives 4e6 / 38000 = 105. A zero or negative frequency does not
                // produce a valid divisor.
                strBuild.Append("F" + FormatConversion.UintToHexString((uint)(ObvaRo2ModulatedSignal.OBVARO2_XTAL / sig.ModulationFreq)));
            }
            catch (Exception e)
            {
                throw new ObvaRo2SignalDataException("Invalid modulation frequency value.", e, new ObvaRo2Error(ErrorCode.OUTPUT_INVALID_CARRIER_FREQ));
            }

            // Add lengths to string
            try
            {
                strBuild.Append("L");
                double[] lengths = sig.Lengths;
                for (int i = 0; i < lengths.Length; i++)
                {
                    // Lengths are held in milliseconds and sent as 4 MHz clock ticks, e.g. 0.5 ms
                    // gives 4e6 * 0.0005 = 2000. Each value is written as a 4-character field, so
                    // 0xffff ticks (about 16.4 ms) is the largest length that fits.
                    uint val = (uint)(ObvaRo2ModulatedSignal.OBVARO2_XTAL * (lengths[i] / 1000.0));
                    strBuild.Append(FormatConversion.UintTo4CharHexString(val));
                }
            }
            catch (Exception e)
            {
                throw new ObvaRo2SignalDataException("Invalid length value.", e, new ObvaRo2Error(ErrorCode.SIGNAL_OUTPUT_TIMEOUT));
            }

            // Add signal
            byte[] codes = sig.SigData;
            // The signal bytes are indexes into the length table (0..7), plus 'X' or 127 as repeat
            // markers; any other byte throws here.
            string codedStr = LengthsToCICode(codes);
            strBuild.Append("X" + codedStr);

            // Add pause
            try
            {
                strBuild.Append("P");                
                // The pause is sent in units of 8 clock ticks (2 us), e.g. 100 ms gives 4e6 * 0.1
                // / 8 = 50000. This matches the multiply by 8 in DecodeData.
                uint pause = (uint)(ObvaRo2ModulatedSignal.OBVARO2_XTAL * (sig.IntraSigPause / 8000.0));
                string pauseStr = FormatConversion.UintTo4CharHexString(pause);
                if (pauseStr.Length == 2)
                {
                    strBuild.Append("00");
                }
                strBuild.Append(pauseStr);
            }
            catch (Exception e)
            {
                throw new ObvaRo2SignalDataException("Invalid pause value.", e, new ObvaRo2Error(ErrorCode.SIGNAL_OUTPUT_TIMEOUT));
            }
            
            // Add repeat
            try
            {
                strBuild.Append("R" + FormatConversion.UintToHexString((uint)sig.NoRepeats));
            }
            catch (Exception e)
            {
                throw new ObvaRo2SignalDataException("Invalid repeat value.", e, new ObvaRo2Error(ErrorCode.SIGNAL_OUTPUT_TIMEOUT));
            }
            return strBuild.ToString();
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the fields of a <see cref="ObvaRo2ModulatedSignal"/> given
        /// a string. This string is a RR2 IR signal (output from the hardware)
        /// </summary>
        /// <param name="data">String data being decoded.</param>
        /// <param name="signal">Signal that the decoded data will be put into.</param>
        protected static void DecodeData(string data, ObvaRo2ModulatedSignal signal)
        {
            // Sanity checks
            if (data == null || data.Length == 0)
            {
                throw new InvalidSignalDataException("Null or zero length data passed!");
            }
            string obvaRo2Data = null;
            // A leading 'S' is dropped so that, in either accepted form, index 0 is the 'F' and
            // the two carrier digits follow it.
            if (data[0] == 'S')
            {
                obvaRo2Data = data.Substring(1);
            }
            else if (data[0] == 'F')
            {
                obvaRo2Data = data;
            }
            else
            {
                throw new ObvaRo2SignalDataException("First character in signal is not an 'S' or 'F'",
                                                     new ObvaRo2Error(ErrorCode.INVALID_CARRIER_FREQ));
            }
            // The raw text is kept exactly as received, without the optional 'S'.
            signal.origData = obvaRo2Data;
            // Decode modulating carrier frequency
            try
            {
                // Characters 1 and 2 are the carrier divisor in hex, e.g. "69" = 105 gives 4e6 /
                // 105 ≈ 38095 Hz.
                string modFreq = obvaRo2Data.Substring(1, 2);
                int val = Int32.Parse(modFreq, NumberStyles.HexNumber);
                signal.modFreq = OBVARO2_XTAL / val;
            }
            catch(Exception e)
            {
                throw new ObvaRo2SignalDataException("Invalid mod. frequency data.", e, new ObvaRo2Error(ErrorCode.INVALID_CARRIER_FREQ));
            }
            // A divisor of 0 yields an infinite frequency with double division, and very small
            // divisors yield high ones (57 gives about 70175 Hz). Both are rejected here, because
            // anything above 70 kHz is refused.
            if (signal.modFreq > 70000)
            {
                throw new ObvaRo2SignalDataException("Carrier/modulation frequency value is too high.", new ObvaRo2Error(ErrorCode.CARRIER_FREQ_TOO_HIGH));
            }

            // Decode pulse lengths
            // Sort out endings
            int lengthStart = obvaRo2Data.IndexOf("L");
            // The section markers L, X, P and R are not hex digits, so the first occurrence of
            // each is the marker itself and cannot be part of the data.
            if (lengthStart < 0)
            {
                throw new ObvaRo2SignalDataException("Start of length data 'L' not found.", new ObvaRo2Error(ErrorCode.INVALID_LEN));
            }
            int lengthEnd = obvaRo2Data.IndexOf("X");
            if (lengthEnd < 0)
            {
                throw new ObvaRo2SignalDataException("Start of signal character 'X' not found.", new ObvaRo2Error(ErrorCode.SIGNAL_IN_FORMAT_ERROR));
            }
            int pauseStart = obvaRo2Data.IndexOf("P");
            if (pauseStart < 0)
            {
                throw new ObvaRo2SignalDataException("Start of pause data 'P' not found.", new ObvaRo2Error(ErrorCode.COMMAND_FORMAT_ERROR));
            }
            int noRepeatsStart = obvaRo2Data.IndexOf("R");
            if (noRepeatsStart < 0)
            {
                throw new ObvaRo2SignalDataException("Number of repeats data 'R' not found.", new ObvaRo2Error(ErrorCode.INVALID_REPEAT_DATA));
            }
            // The text between 'L' and 'X' holds 4 hex characters per length, in clock ticks, e.g.
            // "07D0" = 2000 ticks = 0.5 ms.
            string lengthString = obvaRo2Data.Substring(lengthStart + 1, lengthEnd - (lengthStart + 1));
            if (lengthString.Length % 4 != 0)
            {
                throw new ObvaRo2SignalDataException("Error in length data, string length not exact multiple of 4 chars.", new ObvaRo2Error(ErrorCode.INVALID_LEN));                
            }
            try
            {
                ArrayList lengths = new ArrayList();
                for (int i = 0; i < lengthString.Length / 4; i++)
                {
                    int val = Int32.Parse(lengthString.Substring(i * 4, 4), NumberStyles.HexNumber);
                    lengths.Add((val * 1000.0) / OBVARO2_XTAL);
                }
                // The array is stored through the Lengths property, not a field, so any logic in
                // the base setter also runs.
                signal.Lengths = lengths.ToArray(typeof (double)) as double[];
            }
            catch(Exception e)
            {
                throw new ObvaRo2SignalDataException("Error in length data.", e, new ObvaRo2Error(ErrorCode.INVALID_LEN));
            }
            
            try
            {
                // Decode number of repeats
                string noRepeats = obvaRo2Data.Substring(noRepeatsStart + 1, 2);
                // Only the two hex characters after 'R' are read as the repeat count.
                signal.noRepeats = Int32.Parse(noRepeats, NumberStyles.HexNumber);
            }
            catch(Exception e)
            {
                throw new ObvaRo2SignalDataException("Error in signal repeat value.", e, new ObvaRo2Error(ErrorCode.INVALID_REPEAT_DATA));
            }

            // Decode signal data.
            try
            {
                // The CI-coded data lies between 'X' and 'P'. If that span is empty, SigData is
                // set to null.
                string signalData = obvaRo2Data.Substring(lengthEnd + 1, pauseStart - (lengthEnd + 1));
                signal.SigData = DecodeCIData(signalData);
            }
            catch(Exception e)
            {
                throw new ObvaRo2SignalDataException("Error in signal data.", e, new ObvaRo2Error(ErrorCode.SIGNAL_IN_FORMAT_ERROR));                
            }

            // Decode repeat pause
            if (signal.noRepeats > 0)
            {
                string pauseValue = obvaRo2Data.Substring(pauseStart + 1, 4);
                // Multiplying by 8 undoes the 2 us pause unit, e.g. 50000 * 8 = 400000 ticks = 100
                // ms.
                int val = Int32.Parse(pauseValue, NumberStyles.HexNumber) * 8;
                signal.IntraSigPause = (val * 1000.0) / OBVARO2_XTAL;
            }
        }
      
        /// <summary>
        /// Indexes 0..7 are the length-table codes and index 8 is the repeat terminator. No code is
        /// a prefix of another, so at most one code can match at any bit position.
        /// </summary>
        private static string[] ciCodes =
            {
                "0100", "00", "1", "0111", "01010", "01011", "011010", "011011", "01100" 
            };

        /// <summary>
        /// Convert a series of lengths/pauses to RC CI code format. See ObvaRo2 documentation
        ///	for a full description of CI coding. Coded in C# as the Capital I is not valid
        ///	ASCII. Much simpler to represent a code I code in human readable form
        ///	rather than semi-illegaII as in the ObvaRo2 manual
        /// </summary>
        /// <param name="lVals">The array of lengths/pauses.</param>
        /// <returns>The Capital-I coded string.</returns>
        public static string LengthsToCICode(Byte[] lVals)
        {
            int noRS = 0;
            System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
            for (int i = 0; i < lVals.Length; i++)
            {
                byte codeVal = lVals[i];
                // The first test is always true for a byte; only the upper bound actually limits
                // this branch.
                if (codeVal >=0 && codeVal <= 7)
                {
                    strBuild.Append(ciCodes[codeVal]);
                }
                else if (codeVal == 'X' || codeVal == 127)
                {
                    strBuild.Append(ciCodes[8]);
                    noRS++;
                }
                else
                {
                    throw new InvalidSignalDataException("Invalid character in input string: " + codeVal);
                }
            }           
            /* Add a terminating code if fewer than two are present */
            if (noRS < 2)
            {
                strBuild.Append(ciCodes[8]);
            }

            /* make sure we have a multiple of four ouput characters */
            while (strBuild.Length % 4 != 0)
            {
                // Zero padding fills the last nibble, so the bit string converts cleanly into
                // whole hex characters.
                strBuild.Append('0');
            }

            /* Now convert binary to hex */
            System.Text.StringBuilder outRes = new System.Text.StringBuilder();
            String buildStr = strBuild.ToString();
            for (int i = 0; i < buildStr.Length; i += 4)
            {
                outRes.Append(BinaryNibbleToHex(buildStr.Substring(i, 4)));
            }
  
            /* ObvaRo2 requires an even number of ouput characters */
            while (outRes.Length % 2 != 0)
            {
                outRes.Append('0');
            }
            return outRes.ToString();
        }
    

         /// <summary>
         /// Convert a Obvaro2 Capital I format string to a stream of CI ordinal codes. 
         /// </summary>
         /// <param name="ciData">The data to decode in Cap I format.</param>
         /// <returns>An array of ordinals made from the Cap I data</returns>
        protected static byte[] DecodeCIData(string ciData)
        {
            int BUF_LEN = 1024;
 
            // May be empty for no intra signal pause
            if (ciData == null || ciData.Length < 1)
            {
                // Empty input returns null rather than an empty array; callers then store a null
                // SigData.
                return null;
            }

            // Convert from a hex string to a binary string. 
            // Only 4 characters are needed to describe a 
            // stream of ordinals 0..9
            System.Text.StringBuilder convToBinStr = new System.Text.StringBuilder(BUF_LEN);
            for (int i = 0; i < ciData.Length; i++)
            {
                int iVal = FormatConversion.ASCIIHexToNum((byte) ciData[i]);
                // Each hex character is expanded into 4 bits, most significant bit first, to match
                // how LengthsToCICode packed them.
                for (int ii = 0; ii < 4; ii++)
                {
                    if ((iVal & (1 << (3 - ii))) != 0)
                    {
                        convToBinStr.Append(1);
                    }
                    else
                    {
                        convToBinStr.Append(0);
                    }
                }
            }
            // Now parse the binary string
            String outStr = convToBinStr.ToString();
            byte[] resBuf = new Byte[BUF_LEN];
            int pos = 0;
            int found;
            int numFound = 0;
            int res_pos = 0;
            bool isFirst = true;
            // Decoding stops after the second terminator is found; any bits after it, such as
            // padding, are ignored.
            do
            {
                found = -1;
                /* Find which code matches code starting at pos */
                for (int i = 0; i < ciCodes.Length; i++)
                {
                    int tPos = pos + ciCodes[i].Length;
                    // The length check stops a partial code at the end of the bit string from
                    // being compared past its end.
                    if (tPos <= outStr.Length && ciCodes[i].Equals(outStr.Substring(pos, ciCodes[i].Length)))
                    {
                        found = i;
                    }
                }
                if (found == -1)
                {
                    byte[] arTmp = new Byte[res_pos];
                    Array.Copy(resBuf, 0, arTmp, 0, res_pos);
                    throw new InvalidSignalDataException("CI code not found. Res so far is " + RR2ByteDataToString(arTmp));
                }
                if (found == 8)
                {
                    // When isFirst is set, a terminator overwrites the previous entry instead of
                    // being appended after it. isFirst flips after every code, so this depends on
                    // the position of the terminator.
                    if (isFirst)
                    {
                        isFirst = false;
                        res_pos = res_pos - 1;
                    }
                    resBuf[res_pos] = 127;
                    numFound++;
                }
                else
                {
                    resBuf[res_pos] = (byte)found;
                }
                pos = pos + ciCodes[found].Length;
                res_pos++;
                // This stops decoding once more than BUF_LEN codes have been produced.
                if (res_pos > BUF_LEN)
                {
                    throw new InvalidSignalDataException("Res buffer not large enough!");
                }
                isFirst = !isFirst;
            } while (numFound < 2);


            byte[] retBuf = new Byte[res_pos];

            for (int i = 0; i < res_pos; i++)
            {
                retBuf[i] = resBuf[i];
            }
            return retBuf;
        }

        /// <summary>
        /// Format a byte array as a string where I values are used for 
        /// ObvaRo2 separator codes.
        /// </summary>
        /// <param name="bData">The byte data.</param>
        /// <returns>A string containg the formatted data.</returns>
        protected static string RR2ByteDataToString(byte[] bData)
        {
            if (bData == null)
            {
                return "";
            }
            System.Text.StringBuilder sRes = new System.Text.StringBuilder();

            for (int i = 0; i < bData.Length; i++)
            {
                int val = bData[i];
                // 0x7f is the repeat marker and is shown as 'X'; every other byte is shown as a
                // decimal number.
                if (val == 0x7f)
                {
                    sRes.Append("X");
                }
                else
                {
                    sRes.Append(val);
                }
            }
            return sRes.ToString();
        }


        /// <summary>
        /// Convert a 4 character binary string into a hex character.
        /// </summary>
        /// <param name="nibble">The string to convert.</param>
        /// <returns>The nibble value.</returns>
        protected static char BinaryNibbleToHex(string nibble)
        {
            int val = 0;
            if (nibble[0] == '1')
            {
                val += 0x08;
            }
            if (nibble[1] == '1')
            {
                val += 0x04;
            }
            if (nibble[2] == '1')
            {
                val += 0x02;
            }
            if (nibble[3] == '1')
            {
                val += 0x01;
            }
            char retVal;
            // Hex letters are produced in upper case, the only form the device accepts in the
            // checksum pattern.
            if (val >= 0 && val <= 9)
            {
                retVal = (char)(val + '0');
            }
            else
            {
                retVal = (char)(val - 10 + 'A');
            }
            return retVal;
        }
     
        #endregion

        #region Overrides

        /// <summary>
        /// Gives a string representation of this signal.
        /// </summary>
        /// <returns>A string representation of this signal.</returns>
        public override string ToString()
        {
            return "[ObvaRo2ModulatedSignal]: " + base.ToString();
        }
        #endregion

        #region Convenience Variables

        /// <summary>
        /// The clock frequency of the ObvaRo2.
        /// </summary>
        public static double OBVARO2_XTAL = 4e6;

        #endregion

        #region Instance Variables

        /// <summary>
        /// Cached constructing raw signal data.
        /// </summary>
        protected string origData;
        #endregion
    }

    /// <summary>
    /// A subclass of SignalDataException specific for the ObvaRo2.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ObvaRo2SignalDataException : InvalidSignalDataException
    {
        /// <summary>
        /// The initializing constructor.
        /// </summary>
        /// <param name="initMessage">The message.</param>
        /// <param name="origEx">The original exception.</param>
        /// <param name="initErr">The ObvaRo2 specific error information.</param>
        public ObvaRo2SignalDataException(String initMessage, Exception origEx, ObvaRo2Error initErr) :
            base(initMessage, origEx)
        {
            this.err = initErr;
        }

        /// <summary>
        /// The initializing constructor.
        /// </summary>
        /// <param name="initMessage">The message.</param>
        /// <param name="origEx">The original exception.</param>
        public ObvaRo2SignalDataException(String initMessage, Exception origEx) :
            base(initMessage, origEx)
        {
        }

        /// <summary>
        /// The initializing constructor.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <param name="initErr">The ObvaRo2 specific error information.</param>
        public ObvaRo2SignalDataException(String msg, ObvaRo2Error initErr) :
            base(msg)
        {
            this.err = initErr;
        }

        /// <summary>
        /// The ObvaRo2 specific error information
        /// </summary>
        public ObvaRo2Error Error
        {
            get { return this.err; }
        }
        
        /// <summary>
        /// The error information.
        /// </summary>
        protected ObvaRo2Error err;
    }
}
