/*
 * Converts between numbers, BCD bytes, ASCII hex characters and byte arrays, and builds debug
 * dumps of bytes. The private NibbleToHexChar underlies the uint-to-hex-string methods, and
 * ByteArrayToASCIIHex uses them per byte. ASCIIHexStringToByteArray relies on the pair overload of
 * ASCIIHexToNum. All hex output uses uppercase letters.
 */
using System;
using System.Text;

namespace ObvaRo.Util {
	
	public static class FormatConversion {

    #region HEX nibble/string conversion

    /// <summary>
    /// Only the low 16 bits are used, so 0x12345 gives "2345" and 0x1A2F gives "1A2F".
    /// </summary>
    public static string UintTo4CharHexString(uint no) {
      char[] ret = new char[4];
      ret[3] = NibbleToHexChar(no & 0x0F);
      ret[2] = NibbleToHexChar((no & 0xF0) >> 4);
      ret[1] = NibbleToHexChar((no & 0xF00) >> 8);
      ret[0] = NibbleToHexChar((no & 0xF000) >> 12);
      return new string(ret);
    }

    /// <summary>
    /// Only the low 8 bits are used, so 255 gives "FF" and 0x1AB gives "AB".
    /// </summary>
    public static string UintToHexString(uint no) {
      char[] ret = new char[2];
      ret[1] = NibbleToHexChar(no & 0x0F);
      ret[0] = NibbleToHexChar((no & 0xF0) >> 4);
      return new string(ret);
    }

    static char NibbleToHexChar(uint no) {
      // After masking, the value is always in 0–15, so one of the first two branches always
      // returns.
      no &= 0x0F; //throw away anything greater than 0xF
      if ((no >= 0) && (no < 10)) {
        return (char)('0' + (char)no);
      } else if ((no >= 10) && (no < 16)) {
        return (char)('A' + (char)(no-10));
      } else {
        return '0';
      }
    }
    #endregion

    #region BCD/uint conversion

    /// <summary>
    /// For example, 0xABCD gives 0xAB from HiByte and 0xCD from LoByte.
    /// </summary>
    public static byte HiByte(ushort val) {
      return (byte)((val & 0xFF00) >> 8);
    }

    public static byte LoByte(ushort val) {
      return (byte)(val & 0x00FF);
    }

    //convert BCD as ushort to uint
    public static uint BcdUintToUint(ushort bcdVal) {
      // Each byte holds two BCD digits, so 0x1234 gives 12 * 100 + 34 = 1234.
      uint hiVal = BcdByteToUint((byte)((bcdVal & 0xFF00) >> 8));
      uint loVal = BcdByteToUint((byte)(bcdVal & 0x00FF));
      return hiVal * 100 + loVal;
    }

    //convert BCD as byte to uint
    public static uint BcdByteToUint(byte bcdVal) {
      int hiDigit = (bcdVal & 0xF0) >> 4;
      // A nibble above 10 throws, so 0x59 gives 5 * 10 + 9 = 59 and 0xB1 throws.
      if (hiDigit < 0 || hiDigit > 10)  throw new Exception("Invalid high nibble in BCD data. Should not be larger than 10.");
        
      uint loDigit = (uint)(bcdVal & 0x0F);
      if (loDigit < 0 || loDigit > 10) throw new Exception("Invalid low nibble in BCD data. Should not be larger than 10."); ;

      return (uint)(hiDigit * 10) + loDigit;
    }

    //convert uint to BCD as a byte
    public static byte UintToBCDByte(uint inVal) {

      // For example, 42 gives (4 << 4) + 2 = 0x42.
      uint hiVal = inVal / 10;
      uint loVal = inVal % 10;

      return (byte)((hiVal << 4) + loVal);
    }
    #endregion

    #region ASCII HEX to Byte conversions

    public static int ASCIIHexToNum(byte hiNibble, byte loNibble) {
      hiNibble = (byte)ASCIIHexToNum(hiNibble);
      loNibble = (byte)ASCIIHexToNum(loNibble);
      // The high character fills the top four bits, so '3','f' gives (3 << 4) + 15 = 63.
      return (hiNibble << 4) + (loNibble);
    }

    /// <summary>
    /// Upper and lower case letters are accepted, and any other byte throws.
    /// </summary>
    public static int ASCIIHexToNum(byte nibble) {
      if (nibble >= '0' && nibble <= '9')
        return nibble - '0';
      if (nibble >= 'A' && nibble <= 'F')
        return nibble - 'A' + 10;
      if (nibble >= 'a' && nibble <= 'f')
        return nibble - 'a' + 10;
      else throw new Exception("Invalid byte value " + nibble.ToString() + ". Should be [0-9A-Fa-f]");
    }

    /// <summary>
    /// This is the inverse of ASCIIHexToNum for one digit, e.g. 11 gives 'B'.
    /// </summary>
    public static byte NumToASCIIHex(int no) {
      if (no >= 0 && no <= 9)
        return (byte)(no + '0');
      else if (no >= 10 && no <= 15)
        return (byte)((no - 10) + 'A');
      else
        throw new Exception("Invalid number: " + no.ToString() + ". Should be between 0 and 15.");
    }

    #endregion

    #region ASCII HEX to BYTE ARRAY conversions

    //Convert byte array to HEX string
    public static string ByteArrayToASCIIHex(byte[] data) {
      // Null and empty input both return an empty string.
      if (data == null || data.Length == 0) return "";

      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < data.Length; i++) {
        // Each byte becomes two characters, so {0x0A, 0xFF} gives "0AFF".
        sb.Append(UintToHexString(data[i]));
      }
      return sb.ToString();
    }

    public static byte[] ASCIIHexStringToByteArray(string asciiHexData) {
      byte[] retData = new byte[asciiHexData.Length / 2];
      int iBuf=0;
      // Two characters are read per output byte, so the input length must be even.
      for (int i = 0; i < asciiHexData.Length; ) {
        retData[iBuf] = (byte)FormatConversion.ASCIIHexToNum((byte)asciiHexData[i], (byte)asciiHexData[i + 1]);
        i += 2;
        iBuf++;
      }
      return retData;
    }

    public static string ByteArrayToHexCharacterString(string label, byte[] msg, int length) {
      byte[] newMsg = new byte[length];
      // Array.Copy throws if length is larger than msg.
      Array.Copy(msg, 0, newMsg, 0, length);
      return ByteArrayToHexCharacterString(label, newMsg);
    }

    //convert byte array to hex character array for debug purposes
    public static string ByteArrayToHexCharacterString(string label, byte[] msg) {
      // With label "Rx" and {0x01, 0xAB} this gives "Rx { 0x01, 0xAB }". A null msg gives "Rx {
      // }".
      StringBuilder outString = new StringBuilder(label + " { ");
      if (msg != null) {
        for (int i = 0; i < msg.Length; i++) {
          outString.Append("0x" + msg[i].ToString("X2"));
          if (i < msg.Length - 1) {
            outString.Append(", ");
          }
        }
      }
      outString.Append(" }");
      return outString.ToString();
    }
    #endregion

  }
}
