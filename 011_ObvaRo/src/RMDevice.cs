namespace ObvaRo
{
	/// <summary>
	/// Device names that start the dongle firmware file names (see ProductDescriptor.FileNames.cs).
	/// </summary>
	public static class RMDevice
	{
		public const string OBVARO_3 = "ObvaRo3";
		public const string OBVARO_RF4CE = "ObvaRo-RF4CE";
		public const string OBVARO_BT = "ObvaRo-BT4";
	}
}
