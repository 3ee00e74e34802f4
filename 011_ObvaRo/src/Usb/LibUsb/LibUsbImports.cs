/*
 * P/Invoke declarations for the native libusb-1.0 library, with enums and structs that mirror its
 * C constants and types so values cross the boundary unchanged. Functions report status as
 * LibUsbError or as raw ints, where negative numbers are LibUsbError codes and non-negative ones
 * are counts or lengths; callers must check them. Contexts and device handles are passed as
 * LibUsbContextHandle or LibUsbDeviceHandle in some calls and as raw IntPtr in others.
 */
namespace ObvaRo.Usb.LibUsb {
	using System;
	using System.Runtime.InteropServices;

	public class LibUsbImports {
		/// <summary>
		/// The name has no extension; the runtime adds the platform's prefix and suffix when it
		/// probes for the library.
		/// </summary>
		private const string libUsb = "libusb-1.0";
		/// <summary>
		/// libusb's wildcard value, used in hotplug registration for product ID and device class.
		/// </summary>
		public const int LIBUSB_HOTPLUG_MATCH_ANY = -1;

		public enum LibUsbOption : int {
			LIBUSB_OPTION_LOG_LEVEL = 0,
			LIBUSB_OPTION_USE_USBDK = 1
		}

		public enum LibUsbLogLevel : int {
			LIBUSB_LOG_LEVEL_NONE = 0,
			LIBUSB_LOG_LEVEL_ERROR = 1,
			LIBUSB_LOG_LEVEL_WARNING = 2,
			LIBUSB_LOG_LEVEL_INFO = 3,
			LIBUSB_LOG_LEVEL_DEBUG = 4
		}

		public enum LibUsbRequestType : byte {
			/// <summary>
			/// The request type fills bits 5–6 of bmRequestType; for example, VENDOR is 2&lt;&lt;5
			/// = 0x40.
			/// </summary>
			LIBUSB_REQUEST_TYPE_STANDARD = (0x00 << 5),
			LIBUSB_REQUEST_TYPE_CLASS = (0x01 << 5),
			LIBUSB_REQUEST_TYPE_VENDOR = (0x02 << 5),
			LIBUSB_REQUEST_TYPE_RESERVED = (0x03 << 5),
		}

		public enum LibUsbRequestRecipient : byte {
			/// <summary>
			/// The recipient fills the low bits and is ORed with the request type, so
			/// vendor-to-interface gives 0x40|0x01 = 0x41. The direction bit 7 is not defined here
			/// and must be added by the caller.
			/// </summary>
			LIBUSB_RECIPIENT_DEVICE = 0x00,
			LIBUSB_RECIPIENT_INTERFACE = 0x01,
			LIBUSB_RECIPIENT_ENDPOINT = 0x02,
			LIBUSB_RECIPIENT_OTHER = 0x03
		}

		/// <summary>
		/// Flags, so ARRIVED|LEFT = 0x03 asks for both kinds of event in one registration.
		/// </summary>
		[Flags]
		public enum LibUsbHotplugEvent : byte {
			LIBUSB_HOTPLUG_EVENT_DEVICE_ARRIVED = 0x01,
			LIBUSB_HOTPLUG_EVENT_DEVICE_LEFT = 0x02
		}

		[Flags]
		public enum LibUsbHotplugFlag : byte {
			LIBUSB_HOTPLUG_NO_FLAGS = 0,
			LIBUSB_HOTPLUG_ENUMERATE = 1
		}

		public enum LibUsbCapability : uint {
			LIBUSB_CAP_HAS_CAPABILITY = 0x0000,
			LIBUSB_CAP_HAS_HOTPLUG = 0x0001,
			LIBUSB_CAP_HAS_HID_ACCESS = 0x0100,
			LIBUSB_CAP_SUPPORTS_DETACH_KERNEL_DRIVER = 0x0101
		}

		/// <summary>
		/// Values match libusb's negative return codes; int-returning calls use zero or positive
		/// numbers for counts and lengths.
		/// </summary>
		public enum LibUsbError : int {
			LIBUSB_SUCCESS = 0,
			LIBUSB_ERROR_IO = -1,
			LIBUSB_ERROR_INVALID_PARAM = -2,
			LIBUSB_ERROR_ACCESS = -3,
			LIBUSB_ERROR_NO_DEVICE = -4,
			LIBUSB_ERROR_NOT_FOUND = -5,
			LIBUSB_ERROR_BUSY = -6,
			LIBUSB_ERROR_TIMEOUT = -7,
			LIBUSB_ERROR_OVERFLOW = -8,
			LIBUSB_ERROR_PIPE = -9,
			LIBUSB_ERROR_INTERRUPTED = -10,
			LIBUSB_ERROR_NO_MEM = -11,
			LIBUSB_ERROR_NOT_SUPPORTED = -12,
			LIBUSB_ERROR_OTHER = -99
		}

		/// <summary>
		/// libusb calls this signature; the delegate instance must stay reachable for as long as it
		/// is registered, or the native side would call freed code.
		/// </summary>
		public delegate int HotplugCallback(IntPtr context, IntPtr devicePtr, LibUsbHotplugEvent hotplugEvent, IntPtr userData);

		/// <summary>
		/// Four ushorts with Pack = 1 give 8 bytes, matching four uint16_t fields; GetVersion
		/// returns a pointer that can be read into this layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct LibUsbVersion {
			public ushort major;
			public ushort minor;
			public ushort micro;
			public ushort nano;
		}

		/// <summary>
		/// Both fields are pointer-sized; an all-zero value makes the timeout-based handling calls
		/// poll without waiting.
		/// </summary>
		public struct Timeval {
			public IntPtr tvSec;
			public IntPtr tvUSec;
		}

		[DllImport(libUsb, EntryPoint = "libusb_init")]
		internal static extern LibUsbError Init(out LibUsbContextHandle context);

		[DllImport(libUsb, EntryPoint = "libusb_exit")]
		internal static extern void Exit(IntPtr context);

		[DllImport(libUsb, EntryPoint = "libusb_get_version")]
		internal static extern IntPtr GetVersion();

		[DllImport(libUsb, EntryPoint = "libusb_set_option")]
		internal static extern LibUsbError SetOption(LibUsbContextHandle context, int option, int optionValue);

		[DllImport(libUsb, EntryPoint = "libusb_set_debug")]
		internal static extern void SetDebug(LibUsbContextHandle context, int level);

		/// <summary>
		/// Returns the device count or a negative error; the list must be released with
		/// FreeDeviceList.
		/// </summary>
		[DllImport(libUsb, EntryPoint = "libusb_get_device_list")]
		public static extern int GetDeviceList(LibUsbContextHandle context, out IntPtr devicesPtr);

		/// <summary>
		/// A nonzero unrefDevices also drops one reference from each listed device.
		/// </summary>
		[DllImport(libUsb, EntryPoint = "libusb_free_device_list")]
		internal static extern void FreeDeviceList(IntPtr devices, int unrefDevices);

		[DllImport(libUsb, EntryPoint = "libusb_get_device_descriptor")]
		internal static extern LibUsbError GetDeviceDescriptor(IntPtr devicePtr, ref DeviceDescriptor deviceDescriptor);

		[DllImport(libUsb, EntryPoint = "libusb_open")]
		internal static extern LibUsbError Open(IntPtr devicePtr, out LibUsbDeviceHandle handle);

		[DllImport(libUsb, EntryPoint = "libusb_close")]
		internal static extern void Close(IntPtr handle);

		[DllImport(libUsb, EntryPoint = "libusb_get_bus_number")]
		internal static extern byte GetBusNumber(IntPtr devicePtr);

		[DllImport(libUsb, EntryPoint = "libusb_get_port_number")]
		internal static extern byte GetPortNumber(IntPtr devicePtr);

		/// <summary>
		/// Writes at most length ASCII bytes into data and returns the string length, or a negative
		/// error.
		/// </summary>
		[DllImport(libUsb, EntryPoint = "libusb_get_string_descriptor_ascii")]
		internal static extern int GetStringDescriptor(LibUsbDeviceHandle handle, byte index, byte[] data, int length);

		[DllImport(libUsb, EntryPoint = "libusb_claim_interface")]
		internal static extern LibUsbError ClaimInterface(LibUsbDeviceHandle handle, int interfaceIndex);

		[DllImport(libUsb, EntryPoint = "libusb_release_interface")]
		internal static extern LibUsbError ReleaseInterface(LibUsbDeviceHandle handle, int interfaceIndex);

		[DllImport(libUsb, EntryPoint = "libusb_clear_halt")]
		internal static extern LibUsbError ClearHalt(LibUsbDeviceHandle handle, byte endPoint);

		[DllImport(libUsb, EntryPoint = "libusb_reset_device")]
		internal static extern LibUsbError ResetDevice(LibUsbDeviceHandle handle);

		/// <summary>
		/// Returns the bytes transferred or a negative LibUsbError; the timeout is in milliseconds,
		/// and 0 means no limit.
		/// </summary>
		[DllImport(libUsb, EntryPoint = "libusb_control_transfer")]
		internal static extern int ControlTransfer(LibUsbDeviceHandle handle, byte requestType, byte request, ushort value, ushort index, byte[] data, ushort length, int timeout);

		/// <summary>
		/// Returns 0 or a negative error, while the byte count comes back in transferred; bit 7 of
		/// endPoint (0x80) marks an IN endpoint.
		/// </summary>
		[DllImport(libUsb, EntryPoint = "libusb_bulk_transfer")]
		internal static extern int BulkTransfer(LibUsbDeviceHandle handle, byte endPoint, byte[] data, ushort length, out IntPtr transferred, int timeout);

		/// <summary>
		/// Returns nonzero when the capability is supported.
		/// </summary>
		[DllImport(libUsb, EntryPoint = "libusb_has_capability")]
		internal static extern int HasCapability(LibUsbCapability capability);

		/// <summary>
		/// vendorId, productId and devClass take LIBUSB_HOTPLUG_MATCH_ANY as a wildcard;
		/// callbackHandle receives the id later passed to HotplugDeregisterCallback.
		/// </summary>
		[DllImport(libUsb, EntryPoint = "libusb_hotplug_register_callback")]
		internal static extern LibUsbError HotplugRegisterCallback(LibUsbContextHandle context, LibUsbHotplugEvent events, LibUsbHotplugFlag flags, int vendorId, int productId, int devClass, HotplugCallback callbackFunction, IntPtr userData, ref int callbackHandle);

		[DllImport(libUsb, EntryPoint = "libusb_hotplug_deregister_callback")]
		internal static extern void HotplugDeregisterCallback(LibUsbContextHandle context, int callbackHandle);

		[DllImport(libUsb, EntryPoint = "libusb_handle_events_completed")]
		public static extern int HandleEventsCompleted(IntPtr context, ref int completed);

		/// <summary>
		/// Handles pending events, waiting up to tv; hotplug callbacks run on the calling thread
		/// during this call.
		/// </summary>
		[DllImport(libUsb, EntryPoint = "libusb_handle_events_timeout_completed")]
		public static extern int HandleEventsTimeoutCompleted(LibUsbContextHandle context, ref Timeval tv, ref int completed);

	}
}
