using System;

namespace libusbK
{
// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global

	/// <summary>
	/// <para> BMREQUEST Direction bit values.</para>
	/// <para> Actual API value type: <see cref="T:byte" /></para>
	/// Direction of data transfer
	/// </summary>

	public enum BMREQUEST_DIR
	{
		/// <summary>
		/// These are field values, not masks. Direction sits in bit 7 of bmRequestType, so
		/// DEVICE_TO_HOST gives 0x80.
		/// </summary>
		HOST_TO_DEVICE = 0x00,
		DEVICE_TO_HOST = 0x01
	}

	/// <summary>
	/// <para> BMREQUEST Recipient type bit values.</para>
	/// <para> Actual API value type: <see cref="T:byte" /></para>
	/// Recipient of the request
	/// </summary>
	public enum BMREQUEST_RECIPIENT
	{
		/// <summary>
		/// Recipient sits in the low bits, so a vendor IN request to an interface is 0x80|0x40|0x01
		/// = 0xC1.
		/// </summary>
		DEVICE = (0x00),
		INTERFACE = (0x01),
		ENDPOINT = (0x02),
		OTHER = (0x03)
	}
	/// <summary>
	/// <para> BMREQUEST Type type bit values.</para>
	/// <para> Actual API value type: <see cref="T:byte" /></para>
	/// Type of request
	/// </summary>
	public enum BMREQUEST_TYPE
	{
		/// <summary>
		/// Type sits in bits 5–6, so VENDOR gives 0x40.
		/// </summary>
		STANDARD = 0x00,
		CLASS = 0x01,
		VENDOR = 0x02
	}
	/// <summary>
	/// <para> USB Endpoint Type.</para>
	/// <para> Actual API value type: <see cref="T:byte" /></para>
	/// </summary>
	public enum EndpointType
	{
		CONTROL = 0x00,
		ISOCHRONOUS = 0x01,
		BULK = 0x02,
		INTERRUPT = 0x03,
		/// <summary>
		/// MASK equals INTERRUPT but is not a type. It picks the low two bits of bmAttributes.
		/// </summary>
		MASK = 0x03,
	}
	/// <summary>
	/// <para> Device information type.</para>
	/// <para> Actual API value type: <see cref="T:byte" /></para>
	/// </summary>
	public enum DeviceInformationType
	{
		DEVICE_SPEED = 0x01
	}



	/// <summary>
	/// <para> Options used when hot plugging.. (set/get)information functions.</para>
	/// <para> Actual API value type: <see cref="uint" /></para>
	/// </summary>
	[Flags]
	public enum KHOT_FLAG
	{
		NONE = 0x00000000,
		PLUG_ALL_ON_INIT = 0x00000001,
		PASS_DUPE_INSTANCE = 0x00000002,
		POST_USER_MESSAGE = 0x00000004,
	}

	/// <summary>
	/// <para> ISO transfer flags.</para>
	/// <para> Actual API value type: <see cref="uint" /></para>
	/// </summary>
// ReSharper disable once CheckNamespace
	[Flags]
	public enum KISO_FLAG
	{
		NONE = 0x00000000,
		SET_START_FRAME = 0x00000001,
	}

	/// <summary>
	/// <para> handle type. </para>
	/// <para> Actual API value type: <see cref="uint" /></para>
	/// </summary>
	public enum KLIB_HANDLE_TYPE
	{
		/// <summary>
		/// These values are passed to the native library. Inserting or reordering members shifts
		/// every later value.
		/// </summary>
		HOTK = 0,
		USBK,
		USBSHAREDK,
		LSTK,
		LSTINFOK,
		OVLK,
		OVLPOOLK,
		STMK,

		/// <summary>
		/// COUNT is 8, one past STMK, and must stay last.
		/// </summary>
		COUNT,
	} ;

	/// <summary>
	/// <para> function bit enumerator.. processed by (set/get)information functions.</para>
	/// <para> Actual API value type: <see cref="uint" /></para>
	/// </summary>
	[Flags]
	public enum KLST_FLAG
	{
		NONE = 0x00000000,
		INCLUDE_RAWGUID = 0x00000001,
		INCLUDE_DISCONNECT = 0x00000002,
	}

	/// <summary>
	/// <para> KLST comparison type flags.</para>
	/// <para> Actual API value type: <see cref="uint" /></para>
	/// </summary>
	[Flags]
	public enum KLST_SYNC_FLAG
	{
		NONE = 0x00000000,
		UNCHANGED = 0x00000001,
		ADDED = 0x00000002,
		REMOVED = 0x00000004,
		CONNECT_CHANGE = 0x00000008,

		/// <summary>
		/// 1|2|4|8 = 0x0F, which covers all four sync states.
		/// </summary>
		MASK = (ADDED | REMOVED | CONNECT_CHANGE | UNCHANGED)
	} // used by KLST_SYNC[S]

	[Flags]
	public enum KOVL_POOL_FLAG
	{
		NONE = 0x00000000
	}
	[Flags]
	public enum KOVL_WAIT_FLAG
	{
		NONE = 0x00000000,
		RELEASE_ON_SUCCESS = 0x00000001,
		RELEASE_ON_FAIL = 0x00000002,
		/// <summary>
		/// 0x01|0x02 = 0x03.
		/// </summary>
		RELEASE_ON_SUCCESS_FAIL = (RELEASE_ON_SUCCESS | RELEASE_ON_FAIL),

		CANCEL_ON_TIMEOUT = 0x00000004,

		/// <summary>
		/// This includes CANCEL_ON_TIMEOUT, so releasing on timeout also cancels: 0x08|0x04 = 0x0C.
		/// </summary>
		RELEASE_ON_TIMEOUT = (0x00000008 | CANCEL_ON_TIMEOUT),

		/// <summary>
		/// 0x01|0x02|0x0C = 0x0F.
		/// </summary>
		RELEASE_ALWAYS = (RELEASE_ON_SUCCESS | RELEASE_ON_FAIL | RELEASE_ON_TIMEOUT),

		ALERTABLE = 0x00000010
	}

	/// <summary>
	/// <para> Hold the address and user context for each callback type.</para>
	/// <para> Actual API value type: <see langword="struct" /></para>
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 64)]
	public struct KSTM_CALLBACK

	{
	/// <summary>
	/// Size = 64 fixes the marshalled size whatever the pointer width; the six pointers take 24 or
	/// 48 bytes. Keep the field order. Delegates passed here must stay referenced while native code
	/// can call them, or the GC may collect them.
	/// </summary>
	[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]public Delegate Error;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]public Delegate Submit;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]public Delegate Complete;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]public Delegate Started;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]public Delegate Stopped;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]public Delegate BeforeComplete;
	}

	/// <summary>
	/// <para> Used by the KSTM_COMPLETE_CB stream callback to indicate whether or not the buffer should be processed.</para>
	/// <para> Actual API value type: <see cref="uint" /></para>
	/// </summary>
	public enum KSTM_COMPLETE_RESULT
	{
		/// <summary>
		/// VALID is 0 and INVALID is 1.
		/// </summary>
		VALID = 0,
		INVALID
	}
	/// <summary>
	/// <para> The stream context flags for a pipe.</para>
	/// <para> Actual API value type: <see cref="uint" /></para>
	/// </summary>
	[Flags]
	public enum KSTM_FLAG : uint
	{
		NONE = 0x00000000,
		/// <summary>
		/// The timeout fits in TIMEOUT_MASK's low 17 bits, at most 131071, and is combined with
		/// USE_TIMEOUT, e.g. USE_TIMEOUT|1000 = 0x800003E8.
		/// </summary>
		NO_PARTIAL_XFERS = 0x00100000,

		/// <summary>
		/// 0x80000000 does not fit in int, which is why this enum is uint.
		/// </summary>
		USE_TIMEOUT = 0x80000000,
		TIMEOUT_MASK = 0x0001FFFF
	}
	/// <summary>
	/// <para> Supported driver id's.</para>
	/// <para> Actual API value type: <see cref="uint" /></para>
	/// </summary>
	public enum KUSB_DRVID
	{
		/// <summary>
		/// LIBUSBK through LIBUSB0_FILTER are 0–3; COUNT is 4 and must stay last.
		/// </summary>
		LIBUSBK = 0,
		LIBUSB0,
		WINUSB,
		LIBUSB0_FILTER,

		COUNT
	}
	/// <summary>
	/// <para> libusb function map index.</para>
	/// <para> Actual API value type: <see cref="int" /></para>
	/// </summary>
	public enum KUSB_FNID
	{
		/// <summary>
		/// Each member is an index into the function map, so its position is its value. Append
		/// nothing mid-list; COUNT comes out at 34.
		/// </summary>
		Init = 0,
		Free,
		ClaimInterface,
		ReleaseInterface,
		SetAltInterface,
		GetAltInterface,
		GetDescriptor,
		ControlTransfer,
		SetPowerPolicy,
		GetPowerPolicy,
		SetConfiguration,
		GetConfiguration,
		ResetDevice,
		Initialize,
		SelectInterface,
		GetAssociatedInterface,
		Clone,
		QueryInterfaceSettings,
		QueryDeviceInformation,
		SetCurrentAlternateSetting,
		GetCurrentAlternateSetting,
		QueryPipe,
		SetPipePolicy,
		GetPipePolicy,
		ReadPipe,
		WritePipe,
		ResetPipe,
		AbortPipe,
		FlushPipe,
		IsoReadPipe,
		IsoWritePipe,
		GetCurrentFrameNumber,
		GetOverlappedResult,
		GetProperty,

		COUNT
	}
}
