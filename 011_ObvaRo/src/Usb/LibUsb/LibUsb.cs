/*
 * Wraps the native libusb-1.0 library for the USB layer. SafeHandle subclasses own a libusb
 * context and an open device handle, and release them through libusb_exit and libusb_close.
 * P/Invoke declarations expose the libusb calls, and LibUsbException carries a libusb error code
 * in its message. On Linux, LibUsbHotPlugHandler registers a hotplug callback filtered on the
 * vendor ID; the callback only queues arrival and removal events. A 250 ms timer pumps libusb
 * events without blocking and then handles one queued event per tick. On arrival the device is
 * opened briefly to read its serial number, which is stored per device pointer so the later
 * removal event can report the same serial number.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ObvaRo.Util;
using ObvaRo.USB.Xmos;

namespace ObvaRo.USB.LibUsb
{
    /// <summary>
    /// Owns a libusb context created through Init's out parameter; because ownsHandle is true,
    /// disposal or finalization runs ReleaseHandle, which ends the context with libusb_exit.
    /// </summary>
    public sealed class LibUsbContextHandle : SafeHandle
    {
        /// <summary>
        /// Starts with a zero handle, which IsInvalid reports as invalid until native code stores a
        /// real pointer.
        /// </summary>
        public LibUsbContextHandle() : base(IntPtr.Zero, true)
        {
        }

        protected override bool ReleaseHandle()
        {
            // Skips libusb_exit for a zero or negative handle, for example when Init failed and
            // the handle stayed at zero.
            if (!this.IsInvalid)
            {
                LibUsbImports.Exit(this.handle);
                this.SetHandleAsInvalid();
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsb context closed.", LibUsbDeviceFactory.traceCat);
            }

            return true;
        }

        /// <summary>
        /// Treats zero, and any value that is negative when read as a 64-bit integer, as invalid.
        /// </summary>
        public override bool IsInvalid => this.handle == IntPtr.Zero || this.handle.ToInt64() <= 0;
    }

    /// <summary>
    /// Owns a device handle returned by Open; ReleaseHandle closes it with libusb_close, so
    /// disposing the object closes the device, as CreateEventArgs relies on.
    /// </summary>
    public class LibUsbDeviceHandle : SafeHandle
    {
        public LibUsbDeviceHandle() : base(IntPtr.Zero, true)
        {
        }

        protected override bool ReleaseHandle()
        {
            if (!this.IsInvalid)
            {
                LibUsbImports.Close(this.handle);
                this.SetHandleAsInvalid();
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsb device handle closed.", LibUsbDeviceFactory.traceCat);
            }

            return true;
        }

        public override bool IsInvalid => this.handle == IntPtr.Zero || this.handle.ToInt64() <= 0;
    }

    /// <summary>
    /// Device information that also owns the open libusb handle used to talk to the device;
    /// disposing it closes that handle, and the null-conditional call tolerates a null handle.
    /// </summary>
    public class LibUsbDeviceInfo : UsbDeviceInfo, IDisposable
    {
        public LibUsbDeviceInfo(LibUsbDeviceHandle usbDeviceHandle, string company, string productName, int serialNumber, ushort vendorId, ProductDescriptor.ProductId productId, string instanceId, Version productVersion, string globalName) : base(company, productName, serialNumber, vendorId, productId, instanceId, productVersion)
        {
            this.UsbDeviceHandle = usbDeviceHandle;
            this.GlobalName = globalName;
        }

        public LibUsbDeviceHandle UsbDeviceHandle { get; }

        public void Dispose()
        {
            this.UsbDeviceHandle?.Dispose();
        }
    }

    public class LibUsbException : Exception
    {
        /// <summary>
        /// The message is the error name, so LIBUSB_ERROR_ACCESS gives "Error LIBUSB_ERROR_ACCESS".
        /// </summary>
        public LibUsbException(LibUsbImports.LibUsbError errorCode) : base($"Error {errorCode}")
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Prefixes the caller's text, so CreateEventArgs can produce "Error opening device.: Error
        /// LIBUSB_ERROR_BUSY".
        /// </summary>
        public LibUsbException(string msg, LibUsbImports.LibUsbError errorCode) : base($"{msg}: Error {errorCode}")
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructors without an error code leave ErrorCode at its default, LIBUSB_SUCCESS
        /// (zero).
        /// </summary>
        public LibUsbException(string msg) : base(msg)
        {
        }

        public LibUsbException(string msg, Exception ex) : base(msg, ex)
        {
        }

        private LibUsbImports.LibUsbError ErrorCode { get; }
    }

    /// <summary>
    /// C wrapper for libUsb.
    /// </summary>
    public class LibUsbImports
    {
        /// <summary>
        /// Library name given to every DllImport below; the runtime resolves it to the platform's
        /// shared library file.
        /// </summary>
        internal const string libUsb = "libusb-1.0";

        #region Enums

        public enum LibUsbLogLevel
        {
            LIBUSB_LOG_LEVEL_NONE = 0,
            LIBUSB_LOG_LEVEL_ERROR,
            LIBUSB_LOG_LEVEL_WARNING,
            LIBUSB_LOG_LEVEL_INFO,
            LIBUSB_LOG_LEVEL_DEBUG
        }

        public enum LibUsbOption
        {
            LIBUSB_OPTION_LOG_LEVEL = 0,
            LIBUSB_OPTION_USE_USBDK = 1
        }

        /// <summary>
        /// Mirrors libusb's return codes: zero is success and every failure is negative, so an int
        /// result can be cast and compared against these values.
        /// </summary>
        public enum LibUsbError
        {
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

        public enum LibUsbCapability : uint
        {
            LIBUSB_CAP_HAS_CAPABILITY = 0,
            /** The libusb_hotplug_register_callback() function is available. */
            LIBUSB_CAP_HAS_HOTPLUG = 1,
            /** The library can access HID devices without requiring user intervention. */
            LIBUSB_CAP_HAS_HID_ACCESS = 0x0100,
            /** The library supports detaching of the default USB driver. */
            LIBUSB_CAP_SUPPORTS_DETACH_KERNEL_DRIVER = 0x0101
        }

        /// <summary>
        /// Flag values combine with bitwise OR; registering for both arrival and removal passes 1 |
        /// 2 = 3.
        /// </summary>
        [Flags]
        public enum LibUsbHotplugEvent : byte
        {
            LIBUSB_HOTPLUG_EVENT_DEVICE_ARRIVED = 1 << 0,
            LIBUSB_HOTPLUG_EVENT_DEVICE_LEFT = 1 << 1
        }

        [Flags]
        public enum LibUsbHotplugFlag : byte
        {
            LIBUSB_HOTPLUG_NO_FLAGS = 0,
            /// <summary>
            /// LIBUSB_HOTPLUG_ENUMERATE makes libusb report arrival events for devices already
            /// connected when the callback is registered, so devices present at startup are seen
            /// too.
            /// </summary>
            LIBUSB_HOTPLUG_ENUMERATE = 1 << 0
        }

        /// <summary>
        /// Values occupy bits 5 and 6 of bmRequestType and are ORed with a recipient and the
        /// direction bit; a vendor request to an interface gives 0x40 | 0x01 = 0x41.
        /// </summary>
        public enum LibUsbRequestType : byte
        {
            LIBUSB_REQUEST_TYPE_STANDARD = 0x00 << 5,
            LIBUSB_REQUEST_TYPE_CLASS = 0x01 << 5,
            LIBUSB_REQUEST_TYPE_VENDOR = 0x02 << 5,
            LIBUSB_REQUEST_TYPE_RESERVED = 0x03 << 5,
        }

        public enum LibUsbRequestRecipient : byte
        {
            LIBUSB_RECIPIENT_DEVICE = 0x00,
            LIBUSB_RECIPIENT_INTERFACE = 0x01,
            LIBUSB_RECIPIENT_ENDPOINT = 0x02,
            LIBUSB_RECIPIENT_OTHER = 0x03,
        }

        #endregion

        /// <summary>
        /// Wildcard accepted by HotplugRegisterCallback for the vendor, product or class filter.
        /// </summary>
        public const int LIBUSB_HOTPLUG_MATCH_ANY = -1;

        /// <summary>
        /// On success the marshaller wraps the new context pointer in a LibUsbContextHandle, which
        /// then owns it.
        /// </summary>
        [DllImport(libUsb, EntryPoint = "libusb_init")]
        internal static extern LibUsbError Init(out LibUsbContextHandle context);

        [DllImport(libUsb, EntryPoint = "libusb_exit")]
        internal static extern void Exit(IntPtr context);

        [DllImport(libUsb, EntryPoint = "libusb_set_option")]
        internal static extern LibUsbError SetOption(LibUsbContextHandle context, int option, int optionValue);

        [DllImport(libUsb, EntryPoint = "libusb_set_debug")]
        internal static extern void SetDebug(LibUsbContextHandle context, int level);
        
        /// <summary>
        /// Returns the number of devices in the list, or a negative LibUsbError; the list pointer
        /// must be handed back to FreeDeviceList.
        /// </summary>
        [DllImport(libUsb, EntryPoint = "libusb_get_device_list")]
        public static extern int GetDeviceList(LibUsbContextHandle context, out IntPtr devicesPtr);

        [DllImport(libUsb, EntryPoint = "libusb_free_device_list")]
        internal static extern void FreeDeviceList(IntPtr devices, int unrefDevices);

        [DllImport(libUsb, EntryPoint = "libusb_get_device_descriptor")]
        internal static extern LibUsbError GetDeviceDescriptor(IntPtr devicePtr, ref DeviceDescriptor deviceDescriptor);

        /// <summary>
        /// On success this yields a LibUsbDeviceHandle that owns the open device; callers dispose
        /// it to close the device.
        /// </summary>
        [DllImport(libUsb, EntryPoint = "libusb_open")]
        internal static extern LibUsbError Open(IntPtr devicePtr, out LibUsbDeviceHandle handle);

        [DllImport(libUsb, EntryPoint = "libusb_close")]
        internal static extern void Close(IntPtr handle);

        [DllImport(libUsb, EntryPoint = "libusb_get_bus_number")]
        internal static extern byte GetBusNumber(IntPtr devicePtr);

        [DllImport(libUsb, EntryPoint = "libusb_get_port_number")]
        internal static extern byte GetPortNumber(IntPtr devicePtr);

        /// <summary>
        /// Fills data with an ASCII copy of the string descriptor at index and returns its length,
        /// or a negative LibUsbError.
        /// </summary>
        [DllImport(libUsb, EntryPoint = "libusb_get_string_descriptor_ascii")]
        internal static extern int GetStringDescriptor(LibUsbDeviceHandle handle, byte index, byte[] data, int length);

        [DllImport(libUsb, EntryPoint = "libusb_claim_interface")]
        internal static extern LibUsbError ClaimInterface(LibUsbDeviceHandle handle, int interfaceIndex);

        [DllImport(libUsb, EntryPoint = "libusb_release_interface")]
        internal static extern LibUsbError ReleaseInterface(LibUsbDeviceHandle handle, int interfaceIndex);

        /// <summary>
        /// Returns the number of bytes transferred, or a negative LibUsbError; timeout is in
        /// milliseconds, and zero means no limit.
        /// </summary>
        [DllImport(libUsb, EntryPoint = "libusb_control_transfer")]
        internal static extern int ControlTransfer(LibUsbDeviceHandle handle, byte requestType, byte request, ushort value,
            ushort index, byte[] data, ushort length, int timeout);


        /// <summary>
        /// Returns nonzero when the capability is supported.
        /// </summary>
        [DllImport(libUsb, EntryPoint = "libusb_has_capability")]
        internal static extern int HasCapability(LibUsbCapability capability);

        /// <summary>
        /// Registers a hotplug callback function with the context. The callback will fire
        /// when a matching event occurs on a matching device.
        /// </summary>
        /// <param name="context">context the context to register this callback</param>
        /// <param name="events">events which events to register for.</param>
        /// <param name="flags">flags hotplug callback flags</param>
        /// <param name="vendorId">vendorId the vendor ID to match, or LIBUSB_HOTPLUG_MATCH_ANY</param>
        /// <param name="productId">productId the product ID to match, or LIBUSB_HOTPLUG_MATCH_ANY</param>
        /// <param name="devClass">devClass the device class to match, or LIBUSB_HOTPLUG_MATCH_ANY</param>
        /// <param name="callbackFunction">cbFn the function to be invoked on a matching event/device. Can be NULL if LIBUSB_HOTPLUG_NO_CALLBACK is set.</param>
        /// <param name="userData">userData user data to pass to the callback function</param>
        /// <param name="callbackHandle">callbackHandle pointer to store the handle of the allocated callback</param>
        /// <returns>LIBUSB_SUCCESS on success</returns>
        [DllImport(libUsb, EntryPoint = "libusb_hotplug_register_callback")]
        internal static extern LibUsbError HotplugRegisterCallback(LibUsbContextHandle context,
            LibUsbHotplugEvent events, LibUsbHotplugFlag flags, Int32 vendorId, Int32 productId, Int32 devClass,
            HotplugCallback callbackFunction, IntPtr userData, ref Int32 callbackHandle);
        /// <summary>
        /// Signature that libusb calls for each matching event; returning zero keeps the callback
        /// registered, while a nonzero return makes libusb deregister it.
        /// </summary>
        public delegate Int32 HotplugCallback(IntPtr context, IntPtr devicePtr, LibUsbHotplugEvent hotplugEvent, IntPtr userData);

        /// <summary>
        /// Deregisters a hotplug callback, to prevent it firing
        /// </summary>
        /// <param name="context">context context this callback is registered with</param>
        /// <param name="callbackHandle">callbackHandle the handle of the callback to deregister</param>
        [DllImport(libUsb, EntryPoint = "libusb_hotplug_deregister_callback")]
        internal static extern void HotplugDeregisterCallback(LibUsbContextHandle context, Int32 callbackHandle);

        [DllImport(libUsb, EntryPoint = "libusb_handle_events_completed")]
        public static extern int HandleEventsCompleted(IntPtr context, ref Int32 completed);

        /// <summary>
        /// With a zero Timeval this processes pending events and returns at once instead of
        /// blocking.
        /// </summary>
        [DllImport(libUsb, EntryPoint = "libusb_handle_events_timeout_completed")]
        public static extern int HandleEventsTimeoutCompleted(IntPtr context, ref Timeval tv, ref Int32 completed);        


        /// <summary>
        /// Matches C struct timeval using pointer-sized fields, so the layout follows the native
        /// word size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Timeval
        {
            public IntPtr tvSec; /* seconds */
            public IntPtr tvUSec; /* and microseconds */
        }
    }

    /// <summary>
    /// Implementation of <see cref="UsbHotPlugHandler"/> for LibUsb.
    /// </summary>
    public class LibUsbHotPlugHandler : UsbHotPlugHandler
    {
        /// <summary>
        /// Context the callback is registered with; it stays null on non-Linux platforms.
        /// </summary>
        private readonly LibUsbContextHandle context;

        /// <summary>
        /// Events recorded by the native callback and drained by the timer, one per tick.
        /// </summary>
        private readonly ConcurrentQueue<CallbackData> plugEventQueue = new ConcurrentQueue<CallbackData>();
        private readonly Timer libusbEventTimer;

        /// <summary>
        /// Left at its default, so both fields are zero and each event poll returns immediately.
        /// </summary>
        private LibUsbImports.Timeval zeroTime;

        /// <summary>
        /// Held in a field so the delegate passed to native code stays reachable; if the garbage
        /// collector reclaimed it, libusb would call into a freed thunk.
        /// </summary>
        private readonly LibUsbImports.HotplugCallback callbackFnPtr;
        /// <summary>
        /// Filled in by HotplugRegisterCallback and needed to deregister the callback in Dispose.
        /// </summary>
        private readonly Int32 callbackHandle;

        /// <summary>
        /// Table used to look up serial numbers. We can get device descriptor info on a connected device,
        /// but on a hot-unplug we have already closed the handle and so can get nothing. So we store the 
        /// unique device pointer, and store the serial number so that on unplug we can call the plug event
        /// with proper argss.
        /// </summary>
        private readonly ConcurrentDictionary<Int64, Int32> serialNumberLookup = new ConcurrentDictionary<Int64, Int32>();

        internal LibUsbHotPlugHandler(LibUsbContextHandle context)
        {
            // Returning here leaves the timer null, which Dispose uses to skip deregistration.
            if (!FeatureSet.IsLinux)
            {
                return;
            }

            this.context = context;

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsbHotPlugHandler().ctor.", "USB");

            // Without hotplug support nothing is registered and no timer starts, so this handler
            // raises no plug events.
            if (LibUsbImports.HasCapability(LibUsbImports.LibUsbCapability.LIBUSB_CAP_HAS_HOTPLUG) == 0)
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, $"LibUsb does not provide hot plug capability on this platform.", "LIBUSB");
                return;
            }

            this.callbackFnPtr = new LibUsbImports.HotplugCallback(this.HotPlugEventHandler);
        

            // Filters on the vendor ID only, with any product and class. Because of ENUMERATE,
            // arrival events for devices already attached are queued here and handled by the first
            // timer ticks.
            LibUsbImports.LibUsbError result = LibUsbImports.HotplugRegisterCallback(context,
                LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_ARRIVED |
                LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_LEFT,
                LibUsbImports.LibUsbHotplugFlag.LIBUSB_HOTPLUG_ENUMERATE, UsbDeviceInfo.OBVARO_VID,
                LibUsbImports.LIBUSB_HOTPLUG_MATCH_ANY, LibUsbImports.LIBUSB_HOTPLUG_MATCH_ANY,
                this.callbackFnPtr, IntPtr.Zero, ref this.callbackHandle);

            // A registration failure throws out of the constructor before the timer is created.
            if (result != LibUsbImports.LibUsbError.LIBUSB_SUCCESS)
            {
                throw new LibUsbException("Error registering hotplug callback.", result);
            }

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "Hotplug event callback registered.", "LIBUSB");

            // Polling period for libusb events; each tick handles at most one queued event, so a
            // burst of N events takes about N × 250 ms to deliver.
            var interval = TimeSpan.FromMilliseconds(250);
            this.libusbEventTimer = new Timer(CheckEvents, null, interval, interval);
        }

        public override void Dispose()
        {
            // A null timer means the constructor returned early and no callback was registered.
            if (this.libusbEventTimer == null)
            {
                return;
            }

            // Stops further ticks, then removes the callback from libusb using the handle saved at
            // registration.
            this.libusbEventTimer.Dispose();
            LibUsbImports.HotplugDeregisterCallback(context, this.callbackHandle);

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "Hotplug event callback de-registered.", "LIBUSB");
        }

        /// <summary>
        /// Check if any new comms from USB, and trigger callback.
        /// </summary>
        /// <param name="state">unused</param>
        private void CheckEvents(object state)
        {
            // completed stays zero, so the call handles whatever is pending and, with zeroTime,
            // does not wait for more.
            int completed = 0;
            // Hotplug callbacks run inside this call on the timer's thread, adding to the queue
            // before it is read below.
            LibUsbImports.HandleEventsTimeoutCompleted(this.context.DangerousGetHandle(), ref this.zeroTime, ref completed);

            HandleHotplugEventData();
        }

        /// <summary>
        /// Just copy the event into the queue for later processing.
        /// </summary>
        private int HotPlugEventHandler(IntPtr context, IntPtr devicePtr, LibUsbImports.LibUsbHotplugEvent hotplugEvent, IntPtr userData)
        {
            // Only records the event; opening the device and raising events happen later, in
            // HandleHotplugEventData on a timer tick.
            if (hotplugEvent == LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_ARRIVED ||
                hotplugEvent == LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_LEFT)
            {
                var callbackData = new CallbackData
                {
                    context = context,
                    devicePtr = devicePtr,
                    hotplugEvent = hotplugEvent,
                    userData = userData
                };
                this.plugEventQueue.Enqueue(callbackData);
            }
            else
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, $"LibUsbHotPlugHandler. HOT PLUG: Unknown plug type '{hotplugEvent}'.", "USB");
            }

            // Zero keeps the callback registered with libusb.
            return 0;
        }

        /// <summary>
        /// Check any data put into queue by "real" event callback.
        /// </summary>
        private void HandleHotplugEventData()
        {
            // Takes a single event per call; any others wait for later ticks.
            bool dataAvailable = this.plugEventQueue.TryDequeue(out CallbackData callbackData);
            if (!dataAvailable)
            {
                return;
            }

            try
            {
                if (callbackData.hotplugEvent == LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_ARRIVED)
                {
                    // The device is opened to read its serial number before the duplicate check,
                    // so a repeated arrival still opens the device once more.
                    UsbPlugHandlerEventArgs args = CreateEventArgs(DevicePlugEventEnum.Added, callbackData.devicePtr);

                    // The same arrived event can be called multiple times, for some reason.
                    // So only trigger events when handle is NOT already present in our table of
                    // known devices.
                    if (!this.serialNumberLookup.TryAdd(((IntPtr)callbackData.devicePtr).ToInt64(), args.deviceSerialNumber))
                    {
                        return;
                    }

                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbHotPlugHandler. HOT PLUG: {callbackData.hotplugEvent}. Device={args.deviceSerialNumber}", "USB");

                    // Added events go to the internal handlers first, then to the public ones; the
                    // removal branch below uses the reverse order.
                    RaiseInternalUsbPlugEvent(this, args);
                    RaiseUsbPlugEvent(this, args);
                }
                else if (callbackData.hotplugEvent == LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_LEFT)
                {
                    // The key is the device pointer as a 64-bit integer, the same key used on
                    // arrival; a removal for a pointer that was never recorded, or was already
                    // removed, raises nothing.
                    bool foundDevice = this.serialNumberLookup.TryRemove(((IntPtr)callbackData.devicePtr).ToInt64(), out int serialNumber);
                    if (!foundDevice)
                    {
                        return;
                    }

                    // The serial number comes from the table because the device can no longer be
                    // opened to read it.
                    var args = new UsbPlugHandlerEventArgs
                    {
                        plugEventType = DevicePlugEventEnum.Removed,
                        deviceSerialNumber = serialNumber
                    };

                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbHotPlugHandler. HOT PLUG: {callbackData.hotplugEvent}. Device={args.deviceSerialNumber}", "USB");

                    RaiseUsbPlugEvent(this, args);
                    RaiseInternalUsbPlugEvent(this, args);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a descriptor or open error from CreateEventArgs or an
                // exception while raising the events, is logged and that event is dropped.
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "LibUsbHotPlugHandler. Error in handler: " + ex.Message, "USB");
            }
        }

        /// <summary>
        /// Given an event and the device pointer, open the device and
        /// create an event with serial number.
        /// </summary>
        private UsbPlugHandlerEventArgs CreateEventArgs(DevicePlugEventEnum eventType, IntPtr device)
        {
            // Reads the descriptor first because its iSerialNumber field is the string index
            // needed below.
            DeviceDescriptor dd = new DeviceDescriptor();

            LibUsbImports.LibUsbError result = LibUsbImports.GetDeviceDescriptor(device, ref dd);
            if (result != LibUsbImports.LibUsbError.LIBUSB_SUCCESS)
            {
                throw new LibUsbException("Error reading device descriptor.", result);
            }

            result = LibUsbImports.Open(device, out LibUsbDeviceHandle handle);
            if (result != LibUsbImports.LibUsbError.LIBUSB_SUCCESS)
            {
                throw new LibUsbException("Error opening device.", result);
            }

            // Reads the serial string through the open handle and converts it to the integer that
            // events carry and that keys serialNumberLookup.
            int serialNumber = DeviceInfo.CheckAndConvertSerialNumber(
                LibUsbDeviceFactory.GetStringDescriptor(handle, dd.iSerialNumber), false);

            // Disposing runs ReleaseHandle and closes the device, so it is held open only long
            // enough to read the serial number.
            handle.Dispose();

            return new UsbPlugHandlerEventArgs { plugEventType = eventType, deviceSerialNumber = serialNumber };
        }

        /// <summary>
        /// Copy of the native callback arguments; only devicePtr and hotplugEvent are used when the
        /// queue is drained.
        /// </summary>
        private struct CallbackData
        {
            public IntPtr context;

            public IntPtr devicePtr;
            public LibUsbImports.LibUsbHotplugEvent hotplugEvent;
            public IntPtr userData;
        }
    }

}
