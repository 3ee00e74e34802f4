/*
 * Turns an ObvaRo2 error reply, or a raw number, into an error code and maps that code to a
 * message through one static table shared by all instances. The table is built lazily on the first
 * call to AddToErrorList, isKnownError or ErrorMessage. Callers may register extra codes with
 * AddToErrorList. ToString joins the code and message, and ObvaRo2Exception uses that text as its
 * exception message.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ObvaRo.ObvaRo2
{
	/// <summary>
	/// Class to encapsulate a <b>ObvaRo</b> error response. 
	/// </summary>
	[ComVisible(false)]
	public class ObvaRo2Error 
	{
		// Get error strings
		public const int NO_ERROR = 0;
		public const string NO_ERROR_MSG = "No error!";
		public const int ERR_UNKNOWN = 1;
		public const string ERR_UNKNOWN_MSG = "Unknown error returned from ObvaRo2";
		public const int ERR_CHAR_RX = 2;
		public const string ERR_CHAR_RX_MSG = "Error in reception of character from host.";
		public const int ERR_ASCII_HEX_CONV = 3;
		public const string ERR_ASCII_HEX_CONV_MSG = "Error in the ASCII HEX byte conversion.";
		public const int ERR_EEPROM_RW = 5;
		public const string ERR_EEPROM_RW_MSG = "Error in EEPROM read/write.";
		public const int ERR_LONG_DOWNLOAD = 6;
		public const string ERR_LONG_DOWNLOAD_MSG = "Downloaded message is too long.";
		public const int ERR_CHECKSUM = 7;
		public const string ERR_CHECKSUM_MSG = "Checksum error in downloaded message.";

		// Get and output signal related errors
		public const int ERR_TOO_MANY_LENGTHS = 17;
		public const string ERR_TOO_MANY_LENGTHS_MSG = "Too many length values in captured signal.";
		public const int ERR_MOD_FREQ_LOW = 18;
		public const string ERR_MOD_FREQ_LOW_MSG = "Modulation frequency is too low.";
		public const int ERR_INTRO_PULSE_TOO_SHORT = 19;
		public const string ERR_INTRO_PULSE_TOO_SHORT_MSG = "Introductory pulse of IR signal is too short.";
		public const int ERR_NOT_ENOUGHG_MEM = 20;
		public const string ERR_NOT_ENOUGHG_MEM_MSG = "Not enough memory for signal data.";
		public const int ERR_GENERAL_SIG_COVERT = 21;
		public const string ERR_GENERAL_SIG_CONVERT_MSG = "Error in signal conversion.";

		// Downloading new signal data errors
		public const int ERR_INVALID_EOM = 32;
		public const string ERR_INVALID_EOM_MSG = "Closing ']' or checksum not in expected position.";
		public const int ERR_DATA_MOD_FREQ = 33;
		public const string ERR_DATA_MOD_FREQ_MSG = "Error reading modulation frequency value in data.";
		public const int ERR_MOD_FREQ_TOO_HIGH = 34;
		public const string ERR_MOD_FREQ_TOO_HIGH_MSG = "The modulation frequency required for output is too high.";
		public const int ERR_DATA_LEN_VALUES = 35;
		public const string ERR_DATA_LEN_VALUES_MSG = "Error in downloading the \"length\" values in the signal data.";
		public const int ERR_DATA_SIGNAL = 36;
		public const string ERR_DATA_SIGNAL_MSG = "Error in the signal code part of the signal data.";
		public const int ERR_DATA_REPEAT = 37;
		public const string ERR_DATA_REPEAT_MSG = "Error in the signal repeat value.";
		public const int ERR_DATA_CHECKSUM = 38;
		public const string ERR_DATA_CHECKSUM_MSG = "Error in the signal data checksum.";
		public const int ERR_DOWNLOAD_SIG_DATA = 48;
		public const string ERR_DOWNLOAD_SIG_DATA_MSG = "An invalid length value in the signal data.";

		// Signal input errors
		public const int ERR_SIG_INPUT_GENERAL = 64;
		public const string ERR_SIG_INPUT_GENERAL_MSG = "Error when inputting signal.";


		/// <summary>
		/// The code held by this instance; it may be any int, including ones with no entry in
		/// errList.
		/// </summary>
		protected int errorCode;
		/// <summary>
		/// Static and null until first needed; keys are boxed ints and values are the message
		/// strings.
		/// </summary>
		protected static Hashtable errList;

		
		/// <summary>
		/// Reads the two characters at indexes 1 and 2 of the reply as ASCII hex digits, so the
		/// character at index 0 is skipped. Replies of three characters or fewer become
		/// ERR_UNKNOWN, and a null string throws on the Length check.
		/// </summary>
		public ObvaRo2Error(string data)
		{
			if (data.Length > 3)
				errorCode = Util.FormatConversion.ASCIIHexToNum((byte)data[1], (byte)data[2]);
			else
				errorCode = ERR_UNKNOWN;
		}


		public ObvaRo2Error(int code)
		{
			errorCode = code;
		}
		
		
		/// <summary>
		/// Builds the default table first, so a code added here is never lost by a later
		/// SetupErrorList call. The Hashtable indexer returns null for a missing key, which is how
		/// a duplicate is detected; adding an existing code such as 7 throws rather than replacing
		/// its message.
		/// </summary>
		public static void AddToErrorList(int code, string msg)
		{
			if (errList == null)
				SetupErrorList();
			string str = (string)errList[code];
			if (str != null)
				throw new Exception("Error code " + code + " already exists.");
			errList.Add(code, msg);
		}
		
		
		/// <summary>
		/// True only if errorCode has an entry, whether it is a default entry or one added through
		/// AddToErrorList.
		/// </summary>
		public bool isKnownError()
		{
			if (errList == null)
				SetupErrorList();
			string str = (string)errList[errorCode];
			if (str == null)
				return false;
			return true;
		}
		
		
		public int ErrorCode
		{
			get {return errorCode;}
		}


		/// <summary>
		/// Never returns null; a code with no table entry, or with a null message, yields "Unknown
		/// Error".
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				if (errList == null)
					SetupErrorList();
				string str = (string)errList[errorCode];
				if (str == null)
					str = "Unknown Error";
				return str;
			}
		}
		
		/// <summary>
		/// Replaces errList with a fresh table holding only the default codes; it is reached only
		/// while errList is still null.
		/// </summary>
		private static void SetupErrorList()
		{
			errList = new Hashtable();
			errList.Add(NO_ERROR, NO_ERROR_MSG);
			errList.Add(ERR_UNKNOWN, ERR_UNKNOWN_MSG);
			errList.Add(ERR_CHAR_RX, ERR_CHAR_RX_MSG);
			errList.Add(ERR_ASCII_HEX_CONV, ERR_ASCII_HEX_CONV_MSG);
			errList.Add(ERR_EEPROM_RW, ERR_EEPROM_RW_MSG);
			errList.Add(ERR_LONG_DOWNLOAD, ERR_LONG_DOWNLOAD_MSG);
			errList.Add(ERR_CHECKSUM, ERR_CHECKSUM_MSG);
			errList.Add(ERR_TOO_MANY_LENGTHS, ERR_TOO_MANY_LENGTHS_MSG);
			errList.Add(ERR_MOD_FREQ_LOW, ERR_MOD_FREQ_LOW_MSG);
			errList.Add(ERR_INTRO_PULSE_TOO_SHORT, ERR_INTRO_PULSE_TOO_SHORT_MSG);
			errList.Add(ERR_NOT_ENOUGHG_MEM, ERR_NOT_ENOUGHG_MEM_MSG);
			errList.Add(ERR_INVALID_EOM, ERR_INVALID_EOM_MSG);
			errList.Add(ERR_DATA_MOD_FREQ, ERR_DATA_MOD_FREQ_MSG);
			errList.Add(ERR_MOD_FREQ_TOO_HIGH, ERR_MOD_FREQ_TOO_HIGH_MSG);
			errList.Add(ERR_DATA_LEN_VALUES, ERR_DATA_LEN_VALUES_MSG);
			errList.Add(ERR_DATA_SIGNAL, ERR_DATA_SIGNAL_MSG);
			errList.Add(ERR_DATA_REPEAT, ERR_DATA_REPEAT_MSG);
			errList.Add(ERR_DATA_CHECKSUM, ERR_DATA_CHECKSUM_MSG);
			errList.Add(ERR_DOWNLOAD_SIG_DATA, ERR_DOWNLOAD_SIG_DATA_MSG);
		}
        /// <summary>
        /// For example, code 7 gives "(Code = 7) Checksum error in downloaded message." and an
        /// unregistered code 99 gives "(Code = 99) Unknown Error".
        /// </summary>
        public override string ToString()
        {
            return "(Code = " + errorCode + ") " + ErrorMessage;
        }
    }
}
