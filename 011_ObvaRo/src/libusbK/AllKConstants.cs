/*
 * Holds the libusbK DLL name, list string limit and USB bit masks.
 */
namespace libusbK
{
// ReSharper disable InconsistentNaming
	public static class AllKConstants
	{
		public const string LIBUSBK_DLL = "libusbK.dll";
		public const int KLST_STRING_MAX_LEN = 256;
		/// <summary>
		/// Masking endpoint 0x81 gives 0x80 (in).
		/// </summary>
		public const byte USB_ENDPOINT_DIRECTION_MASK = 0x80;
		public const byte USB_ENDPOINT_ADDRESS_MASK = 0x0f;
		public const byte USB_CONFIG_POWERED_MASK = 0xc0;

	}
}
