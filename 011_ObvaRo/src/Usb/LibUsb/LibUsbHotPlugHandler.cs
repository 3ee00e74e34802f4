/*
 * Watches for USB devices with the OBVARO_VID vendor ID arriving or leaving and turns them into
 * plug events that carry the device serial number. libusb runs HotPlugEventHandler while it
 * handles events, which the 250 ms timer drives through CheckEvents with a zero timeout. Because
 * of the enumerate flag, libusb also runs it during registration for devices already connected.
 * The callback only queues the event, and each timer tick then processes at most one queued item.
 * An arrival opens the device to read its serial and records it under the device pointer, so the
 * later departure can report the same serial without reading the device. Without hotplug support
 * the constructor returns early, no timer exists and Dispose does nothing.
 */
namespace ObvaRo.Usb.LibUsb {
	using System;
	using System.Collections.Concurrent;
	using System.Diagnostics;
	using System.Threading;

	public class LibUsbHotPlugHandler : UsbHotPlugHandler {
		private struct CallbackData {
			public IntPtr context, devicePtr;
			public LibUsbImports.LibUsbHotplugEvent hotplugEvent;
			public IntPtr userData;
		}
		/// <summary>
		/// Never assigned, so both fields stay zero and each event-handling call polls without
		/// blocking.
		/// </summary>
		private LibUsbImports.Timeval zeroTime;
		private readonly LibUsbContextHandle context;
		private readonly ConcurrentQueue<CallbackData> plugEventQueue = new ConcurrentQueue<CallbackData>();
		private readonly System.Threading.Timer libusbEventTimer;
		private readonly LibUsbImports.HotplugCallback callbackFnPtr;
		private readonly int callbackHandle;
		/// <summary>
		/// Maps the device pointer value to the serial read on arrival; a departure raises an event
		/// only if its pointer is found here, and a second arrival for a pointer already present is
		/// dropped.
		/// </summary>
		private readonly ConcurrentDictionary<long, int> serialNumberLookup = new ConcurrentDictionary<long, int>();
		internal LibUsbHotPlugHandler(LibUsbContextHandle context) {
			this.context = context;
			Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsbHotPlugHandler().ctor.", "USB");
			// A zero result means no support; returning here leaves the timer null and no callback
			// registered.
			if (LibUsbImports.HasCapability(LibUsbImports.LibUsbCapability.LIBUSB_CAP_HAS_HOTPLUG) == 0) {
				Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, "LibUsb does not provide hot plug capability on this platform.", "LIBUSB");
				return;
			}

			// we store the function pointer in a member variable to ensure that it is
			// not garbage collected before the hot plug callback is deregistered
			this.callbackFnPtr = this.HotPlugEventHandler;
			// Product ID and device class are wildcards, so any device with this vendor ID
			// matches.
			LibUsbImports.LibUsbError ret = LibUsbImports.HotplugRegisterCallback(context,
						LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_ARRIVED | LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_LEFT,
						LibUsbImports.LibUsbHotplugFlag.LIBUSB_HOTPLUG_ENUMERATE,
						UsbDeviceInfo.OBVARO_VID,
						LibUsbImports.LIBUSB_HOTPLUG_MATCH_ANY,
						LibUsbImports.LIBUSB_HOTPLUG_MATCH_ANY,
						callbackFnPtr,
						IntPtr.Zero,
						ref this.callbackHandle);
			if (ret != LibUsbImports.LibUsbError.LIBUSB_SUCCESS) {
				throw new LibUsbException("Error registering hotplug callback.", ret);
			}
			Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "Hotplug event callback registered.", "LIBUSB");

			TimeSpan tp = TimeSpan.FromMilliseconds(250);
			// Both the first delay and the period are 250 ms; the timer starts only after
			// registration succeeds.
			this.libusbEventTimer = new System.Threading.Timer(this.CheckEvents, null, tp, tp);
		}

		public override void Dispose() {
			if (this.libusbEventTimer == null) {
				return;
			}
			// Stops further ticks before the callback handle is released.
			this.libusbEventTimer.Dispose();
			LibUsbImports.HotplugDeregisterCallback(this.context, this.callbackHandle);
			Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "Hotplug event callback de-registered.", "LIBUSB");
		}

		private void CheckEvents(object state) {
			int completed = 0;
			// The zero timeout makes this return at once. Any hotplug callbacks libusb dispatches
			// run inside this call, before the queue is read on the next line.
			LibUsbImports.HandleEventsTimeoutCompleted(this.context, ref this.zeroTime, ref completed);
			this.HandleHotplugEventData();
		}

		private int HotPlugEventHandler(IntPtr context, IntPtr devicePtr, LibUsbImports.LibUsbHotplugEvent hotplugEvent, IntPtr userData) {
			// use a queue, the callback function is invoked in the callers calling context (and thread), 
			// and we do not want to use that in any other context
			if (hotplugEvent == LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_ARRIVED ||
				hotplugEvent == LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_LEFT) {

				CallbackData eventData = new CallbackData() {
					context = context,
					devicePtr = devicePtr,
					hotplugEvent = hotplugEvent,
					userData = userData
				};
				this.plugEventQueue.Enqueue(eventData);
			}
			else {
				Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, $"LibUsbHotPlugHandler. HOT PLUG: Unknown plug type '{hotplugEvent}'.", "USB");
			}
			// Returning 0 keeps the callback registered; in libusb a nonzero return deregisters
			// it.
			return 0;
		}

		private void HandleHotplugEventData() {
			// Only one item is taken per tick, so a burst of three events needs three ticks, about
			// 750 ms, to clear.
			if (!this.plugEventQueue.TryDequeue(out CallbackData eventData)) {
				return;
			}
			try {
				if (eventData.hotplugEvent == LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_ARRIVED) {
					UsbPlugHandlerEventArgs eventArgs = this.CreateEventArgs(DevicePlugEventEnum.Added, eventData.devicePtr);
					// If TryAdd fails because the pointer is already mapped, no event is raised.
					// On arrival the internal event is raised before the public one; on removal
					// the order is reversed.
					if (this.serialNumberLookup.TryAdd(eventData.devicePtr.ToInt64(), eventArgs.deviceSerialNumber)) {
						Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbHotPlugHandler. HOT PLUG: {eventData.hotplugEvent}. Device={eventArgs.deviceSerialNumber}", "USB");
						this.RaiseInternalUsbPlugEvent(this, eventArgs);
						this.RaiseUsbPlugEvent(this, eventArgs);
					}
				}
				else if (eventData.hotplugEvent == LibUsbImports.LibUsbHotplugEvent.LIBUSB_HOTPLUG_EVENT_DEVICE_LEFT) {
					if (!this.serialNumberLookup.TryRemove(eventData.devicePtr.ToInt64(), out int serialNumber)) {
						// not in the list so do not raise the event
						return;
					}
					UsbPlugHandlerEventArgs eventArgs = new UsbPlugHandlerEventArgs() {
						plugEventType = DevicePlugEventEnum.Removed,
						deviceSerialNumber = serialNumber
					};
					Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbHotPlugHandler. HOT PLUG: {eventData.hotplugEvent}. Device={eventArgs.deviceSerialNumber}", "USB");
					this.RaiseUsbPlugEvent(this, eventArgs);
					this.RaiseInternalUsbPlugEvent(this, eventArgs);
				}
			} catch (Exception e) {
				Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "LibUsbHotPlugHandler. Error in handler: " + e.Message, "USB");
			}
		}

		private UsbPlugHandlerEventArgs CreateEventArgs(DevicePlugEventEnum eventType, IntPtr device) {
			DeviceDescriptor deviceDescriptor = new DeviceDescriptor();
			LibUsbImports.LibUsbError ret = LibUsbImports.GetDeviceDescriptor(device, ref deviceDescriptor);
			if (ret != LibUsbImports.LibUsbError.LIBUSB_SUCCESS) {
				throw new LibUsbException("Error reading device descriptor.", ret);
			}
			// The handle exists only to read the serial string descriptor, and it is disposed once
			// that is converted.
			ret = LibUsbImports.Open(device, out LibUsbDeviceHandle deviceHandle);
			if (ret != LibUsbImports.LibUsbError.LIBUSB_SUCCESS) {
				throw new LibUsbException("Error opening device.", ret);
			}
			int serialNumber = DeviceInfo.CheckAndConvertSerialNumber(LibUsbDeviceFactory.GetStringDescriptor(deviceHandle, deviceDescriptor.iSerialNumber), false);
			deviceHandle.Dispose();

			UsbPlugHandlerEventArgs eventArgs = new UsbPlugHandlerEventArgs() { 
				plugEventType = eventType, 
				deviceSerialNumber = serialNumber 
			};
			return eventArgs;
		}
	}
}
