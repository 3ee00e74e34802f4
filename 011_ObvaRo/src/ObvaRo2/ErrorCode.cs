namespace ObvaRo.ObvaRo2
{
	/// <summary>
	/// The ObvaRo2Error codes given to faults found while converting a signal to or from ObvaRo2
	/// data.
	/// </summary>
	public static class ErrorCode
	{
		public const int CARRIER_FREQ_TOO_HIGH = ObvaRo2Error.ERR_MOD_FREQ_TOO_HIGH;
		public const int COMMAND_FORMAT_ERROR = ObvaRo2Error.ERR_INVALID_EOM;
		public const int INVALID_CARRIER_FREQ = ObvaRo2Error.ERR_DATA_MOD_FREQ;
		public const int INVALID_LEN = ObvaRo2Error.ERR_DATA_LEN_VALUES;
		public const int INVALID_REPEAT_DATA = ObvaRo2Error.ERR_DATA_REPEAT;
		public const int OUTPUT_INVALID_CARRIER_FREQ = ObvaRo2Error.ERR_MOD_FREQ_LOW;
		public const int OUTPUT_SIG_TOO_MANY_LENGTHS = ObvaRo2Error.ERR_TOO_MANY_LENGTHS;
		public const int SIGNAL_IN_FORMAT_ERROR = ObvaRo2Error.ERR_DATA_SIGNAL;
		public const int SIGNAL_OUTPUT_TIMEOUT = ObvaRo2Error.ERR_DOWNLOAD_SIG_DATA;
	}
}
