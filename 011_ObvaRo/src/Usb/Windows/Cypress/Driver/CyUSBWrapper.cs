using System;
using CyUSB;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ObvaRo.StreamIO;

namespace ObvaRo.Usb.Windows.Cypress.Driver {
    /// <summary>
    /// Not exposed to COM; callers reach the device through IDriverWrapper.
    /// </summary>
    [ComVisible(false)]
    public class CyUSBWrapper : IDriverWrapper {
        /// <summary>
        /// The kinds of device listed: each has its vendor ID and its device name prefix.
        /// </summary>
        public enum DeviceType { ObvaRo, Cypress, UControl3 }

        /// <summary>
        /// Values of the USB setup packet and endpoint descriptor fields used here.
        /// </summary>
        protected enum EndPointAttribs : byte { BULK = 2 }
        protected enum Configuration : byte { DEVICE = 0 }
        protected enum RequestType : byte { VENDOR = 2 }
        protected enum USBRequest : byte { FIRMWARE_DOWNLOAD = 0xA0 }

        public event EventHandler AsyncDataIn;

        /// <summary>
        /// Seconds allowed for a bulk OUT or control transfer.
        /// </summary>
        public static int USBTimeout { get; set; } = 1;

        /// <summary>
        /// Vendor IDs pick which attached devices are counted: CypressVID for DeviceType.Cypress,
        /// ObvaRoVID otherwise.
        /// </summary>
        public const ushort ObvaRoVID = 0x112A;
        public const ushort CypressVID = 0x4B4;
        /// <summary>
        /// Name prefixes are followed by a zero-based index among devices of one vendor, so
        /// "ObvaRo-0" is the first ObvaRoVID device in list order.
        /// </summary>
        public const string OBVARO_II_NAME = "ObvaRo-";
        public const string CYDEV_NAME = "CyDev-";
        public const string UCONTROL3_NAME = "UControl3-";
        /// <summary>
        /// All bits set, used as the bulk IN timeout so reads wait for data rather than timing out.
        /// </summary>
        public const uint DEFAULT_BULK_EP_TIMEOUT = 0xFFFFFFFF;

        /// <summary>
        /// Shared by every instance and the static helpers; created lazily and kept current by the
        /// PnP handler.
        /// </summary>
        protected static USBDeviceList usbDevList;
        protected CyUSBDevice usbDevice;
        protected string deviceName;

        protected CyBulkEndPoint ep1In, ep2In;

        //Constructor does the following: 
        //  1. Create the USBDeviceList
        //  2. Pick out, from the list, the USB device corresponding to the name
        public CyUSBWrapper(string devName, DeviceType type) {
            // Parsed before the list is touched, so a malformed name throws FormatException
            // without opening the driver.
            int wantedDevNo = ExtractDeviceNumber(devName);

            if (usbDevList == null)
                CreateDeviceList();

            // devNo only advances on devices of the wanted vendor, so indices match the names
            // FindUSBDevices hands out.
            int devNo = 0;
            foreach (CyUSB.USBDevice usbDev in usbDevList) {
                if (IsOfType(usbDev, type)) {
                    if (devNo == wantedDevNo) {
                        this.usbDevice = (CyUSBDevice)usbDev;
                        break;
                    }
                    devNo++;
                }
            }
            // No match means the index is at or beyond the number of devices of that vendor.
            if (this.usbDevice == null)
                throw new Exception("Unable to create an instance of CyUSBDevice for device name: " + devName);

            this.deviceName = devName;
        }

        //The constructor uses this to create the USBDeviceList if it has not already been created
        protected static void CreateDeviceList() {
            //This code registers the PnpEvent callback that is called by the driver to indicate when a device has been added or removed from the bus.
            //Hook in to PnP device events
            App_PnP_Callback pnpCallback = new App_PnP_Callback(PnP_Event_Handler);
            // The callback keeps usbDevList in step with plug and unplug events after creation.
            usbDevList = new USBDeviceList(CyConst.DEVICES_CYUSB, pnpCallback);
        }

        //This function is registered with the driver and is called:
        //When a USB device is disconnected from/connected to the bus
        protected static void PnP_Event_Handler(IntPtr pnpEvent, IntPtr hRemovedDevice) {
            // The serial number is read before Remove, because the device entry is gone
            // afterwards; it stays null if no handle matches.
            if (pnpEvent.Equals(CyConst.DBT_DEVICEREMOVECOMPLETE)) {
                string devRemSerialNo = null;

                if (usbDevList != null) {
                    //As hRemovedDevice is passed in and we have access to the USBDevList,
                    //we can say which device is being removed:
                    foreach (CyUSB.USBDevice usbDev in usbDevList) {
                        CyUSBDevice cyUsbDev = usbDev as CyUSBDevice;
                        if (cyUsbDev != null && cyUsbDev.DeviceHandle == hRemovedDevice) {
                            devRemSerialNo = cyUsbDev.SerialNumber;
                        }
                    }
                }

                //Refresh the device list:
                usbDevList.Remove(hRemovedDevice);

                //Create and fire the device removed event:
                CypressUsbDevice.DeviceRemoved(DeviceInfo.CheckAndConvertSerialNumber(devRemSerialNo, false));
            }

            //A device has been added
            if (pnpEvent.Equals(CyConst.DBT_DEVICEARRIVAL)) {
                //Refresh the device list:
                usbDevList.Add();

                //Create and fire the device added event:
                CypressUsbDevice.DeviceAdded();
            }
        }

        //Checks that a device with the given name exists
        public static bool CheckDevice(string devName, DeviceType type) {
            //if the deviceNo (from the name) is less than the number of such USB devices then it must exist
            return ExtractDeviceNumber(devName) < FindNoUSBDevices(type);
        }

        //Frees up the USB devices.
        public static void DisposeOfUSBDevList() {
            // Setting the field to null lets the next lookup build a fresh list and re-register
            // the PnP callback.
            if (usbDevList != null) {
                usbDevList.Dispose();
                usbDevList = null;
            }
        }

        //Finds the names of all the USB devices of the wanted kind.
        public static string[] FindUSBDevices(DeviceType type) {
            // Names are generated from a count, not read from devices, so they follow the current
            // list order; with no devices the array is empty.
            int noUSBDevs = FindNoUSBDevices(type);

            //create a string array and pick out the names of the devices and add them to the array
            string[] devices = new string[noUSBDevs];
            for (int i = 0; i < noUSBDevs; i++)
                devices[i] = NamePrefix(type) + i.ToString();

            return devices;
        }

        //Finds the number of USB devices attached
        protected static int FindNoUSBDevices(DeviceType type) {
            int noRedRats = 0;
            if (usbDevList == null)
                CreateDeviceList();

            foreach (CyUSB.USBDevice usbDev in usbDevList) {
                if (IsOfType(usbDev, type))
                    noRedRats++;
            }

            return noRedRats;
        }

        /// <summary>
        /// A UControl3 is the ObvaRo vendor's device of that product ID; any other device of the vendor is an ObvaRo.
        /// </summary>
        protected static bool IsOfType(CyUSB.USBDevice usbDev, DeviceType type) {
            bool uControl3 = usbDev.ProductID == (ushort)ProductDescriptor.ProductId.UControl_III;
            switch (type) {
                case DeviceType.Cypress: return usbDev.VendorID == CypressVID;
                case DeviceType.UControl3: return usbDev.VendorID == ObvaRoVID && uControl3;
                default: return usbDev.VendorID == ObvaRoVID && !uControl3;
            }
        }

        protected static string NamePrefix(DeviceType type) {
            return type == DeviceType.Cypress ? CYDEV_NAME : type == DeviceType.UControl3 ? UCONTROL3_NAME : OBVARO_II_NAME;
        }

        //Extracts the device number from its name
        protected static int ExtractDeviceNumber(string deviceName) {
            // The number is what follows the first '-', whatever the prefix.
            return int.Parse(deviceName.Substring(deviceName.IndexOf('-') + 1));
        }

        //Converts a structure to a byte[]
        protected static byte[] StructureToByteArray(object obj) {
            // The buffer is freed after the copy; if StructureToPtr or Copy throws, it is not
            // freed.
            int len = Marshal.SizeOf(obj);     //Get the number of bytes required
            byte[] arr = new byte[len];        //Create the array of bytes
            IntPtr ptr = Marshal.AllocHGlobal(len);     //Allocate memory for these bytes - dest
            Marshal.StructureToPtr(obj, ptr, true);     //Marshall these bytes - src
            Marshal.Copy(ptr, arr, 0, len);             //Copy PTR data onto the ARR
            Marshal.FreeHGlobal(ptr);                   //Release the memory
            return arr;
        }

        protected void CheckHaveDevice() {
            if (this.usbDevice == null)
                throw new Exception("Do not have an instance of CyUSBDevice to use for device: " + this.deviceName);
        }

        public string DeviceName {
            get { return this.deviceName; }
        }

        protected CyUSBEndPoint LookupEndPoint(int pipeNo) {
            //Control pipe
            if (pipeNo == -1)
                return usbDevice.ControlEndPt;

            //End point 1 and end point 2 IN
            if (pipeNo == 1 || pipeNo == 2)
                return LookupBulkInEndpoint(pipeNo);

            //Bulk out pipe
            if (pipeNo == 0) {
                // Bulk OUT is matched as endpoint address 0x01; IN endpoints have bit 0x80 set, so
                // EP1 IN is 0x81.
                foreach (CyUSBEndPoint endPoint in usbDevice.EndPoints) {
                    if (endPoint.Attributes == (byte)EndPointAttribs.BULK && endPoint.Address == 0x01)
                        return endPoint;
                }
            }
            throw new Exception("No end point corresponding to pipe number: " + pipeNo);
        }

        protected CyBulkEndPoint LookupBulkInEndpoint(int pipeNo) {
            if (pipeNo == 1) {
                // Endpoints are cached after the first lookup, and the timeout is set only on that
                // first lookup.
                if (ep1In != null)
                    return ep1In;
                foreach (CyUSBEndPoint endPoint in usbDevice.EndPoints) {
                    if (endPoint.Attributes == (byte)EndPointAttribs.BULK && endPoint.Address == (0x1 | 0x80)) {
                        ep1In = (CyBulkEndPoint)endPoint;
                        ep1In.TimeOut = DEFAULT_BULK_EP_TIMEOUT;
                        return ep1In;
                    }
                }
                throw new Exception("Unable to find end point 1 IN.");
            }

            if (pipeNo == 2) {
                if (ep2In != null)
                    return ep2In;

                foreach (CyUSBEndPoint endPoint in usbDevice.EndPoints) {
                    if (endPoint.Attributes == (byte)EndPointAttribs.BULK && endPoint.Address == (0x2 | 0x80)) {
                        ep2In = (CyBulkEndPoint)endPoint;
                        ep2In.TimeOut = DEFAULT_BULK_EP_TIMEOUT;
                        return ep2In;
                    }
                }
                throw new Exception("Unable to find end point 2 IN.");
            }
            // Reached for any pipe number other than 1 or 2.
            throw new Exception("Can only use pipe numbers for EP1_IN amd EP2_IN.");
        }

        public int GetUSBAddress() {
            CheckHaveDevice();
            return usbDevice.USBAddress;
        }

        #region IDriverWrapper Members

        /// <summary>
        /// The device is opened by the constructor and closed by CloseDriver, so a container has nothing more to do.
        /// </summary>
        public void ContainerManagedOpen() {
        }

        public void ContainerManagedClose() {
        }

        public void CyclePort() {
            CheckHaveDevice();
            usbDevice.ReConnect();
        }

        /// <summary>
        /// Reads the pipe on a pool thread and raises AsyncDataIn with the data, or the exception, as DataReadEventArgs.
        /// </summary>
        public void BulkInAsync(int pipeNo) {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => {
                DataReadEventArgs args;
                try {
                    args = new DataReadEventArgs(BulkIn(pipeNo));
                }
                catch (Exception e) {
                    args = new DataReadEventArgs(e);
                }
                AsyncDataIn?.Invoke(this, args);
            });
        }

        public void AbortPipe(int pipeNo) {
            CheckHaveDevice();
            CyUSBEndPoint endPoint = LookupEndPoint(pipeNo);
            endPoint.Abort();
        }
        public byte[] BulkIn(int pipeNo) {
            CheckHaveDevice();
            CyBulkEndPoint endPoint = LookupBulkInEndpoint(pipeNo);

            // Reads at most 64 bytes; the returned array is always 64 long even when fewer bytes
            // arrived, so callers cannot tell the real length from it.
            int len = 64;
            byte[] data = new byte[len];

            bool ok = endPoint.XferData(ref data, ref len);
            if (ok && len > 0)
                return data;
            throw new Exception("Bulk in failed.");
        }
        public void BulkOut(byte[] data, int dataSize, int pipeNo) {
            CheckHaveDevice();
            if (pipeNo != 0)
                throw new Exception("The wrong pipe number has been given for this operation.");

            CyBulkEndPoint bulkOutEndPoint = usbDevice.BulkOutEndPt;
            if (bulkOutEndPoint == null)
                throw new Exception("Unable to obtain a reference to the bulk out endpoint.");
            bulkOutEndPoint.TimeOut = (uint)USBTimeout * 1000;

            // Succeeds only if the driver reports every byte sent; a partial transfer throws.
            int len = dataSize; //number of bytes to transfer.

            bool ok = bulkOutEndPoint.XferData(ref data, ref len);
            if (ok && len == dataSize)
                return;
            throw new Exception("Bulk out failed.");
        }
        public void CloseDriver() {
            //Nothing extra to do.
        }
        public void FirmwareDownload(byte[] data, ushort offset, uint dataSize) {
            CheckHaveDevice();
            CyControlEndPoint controlEndPoint = usbDevice.ControlEndPt;
            if (controlEndPoint == null)
                throw new Exception("Unable to obtain a reference to the control endpoint.");

            controlEndPoint.Target = (byte)Configuration.DEVICE;
            controlEndPoint.ReqType = (byte)RequestType.VENDOR;
            controlEndPoint.ReqCode = (byte)USBRequest.FIRMWARE_DOWNLOAD;
            // The firmware offset goes in the wValue field of the vendor request.
            controlEndPoint.Value = offset;
            controlEndPoint.Index = 0;

            int len = (int)dataSize; //number of bytes to transfer.

            bool ok = controlEndPoint.Write(ref data, ref len);
            if (ok && len == dataSize)
                return;
            throw new Exception("Firmware download failed.");
        }

        public byte[] GetConfigDescriptor() {
            CheckHaveDevice();

            int noConfigDescBytes = Marshal.SizeOf(typeof(USB_CONFIGURATION_DESCRIPTOR));
            int noInterfaceDescBytes = Marshal.SizeOf(typeof(USB_INTERFACE_DESCRIPTOR));
            int noEndPointDescBytes = Marshal.SizeOf(typeof(ConfigDescriptor.EndPointDescriptor));

            USB_CONFIGURATION_DESCRIPTOR configDesc = new USB_CONFIGURATION_DESCRIPTOR();
            usbDevice.GetConfigDescriptor(ref configDesc);
            byte[] configDescData = StructureToByteArray(configDesc);

            USB_INTERFACE_DESCRIPTOR interfaceDescriptor = new USB_INTERFACE_DESCRIPTOR();
            usbDevice.GetIntfcDescriptor(ref interfaceDescriptor);
            byte[] interfaceDescData = StructureToByteArray(interfaceDescriptor);

            // Layout is one config descriptor, one interface descriptor, then one entry per
            // endpoint, e.g. 9 + 9 + 7 * 3 = 39 bytes for three endpoints with standard sizes.
            byte[] descs = new byte[noConfigDescBytes + noInterfaceDescBytes + noEndPointDescBytes * usbDevice.EndPointCount];

            Array.Copy(configDescData, descs, noConfigDescBytes);
            Array.Copy(interfaceDescData, 0, descs, noConfigDescBytes, noInterfaceDescBytes);

            for (int i = 0; i < usbDevice.EndPointCount; i++) {
                CyUSBEndPoint endPoint = usbDevice.EndPoints[i];
                ConfigDescriptor.EndPointDescriptor epDesc = new ConfigDescriptor.EndPointDescriptor();
                // Endpoint descriptors are rebuilt from CyUSBEndPoint properties rather than read
                // raw from the device.
                epDesc.length = (byte)noEndPointDescBytes;
                epDesc.descriptorType = endPoint.DscType;
                epDesc.number = endPoint.Address;
                epDesc.epType = endPoint.Attributes;
                epDesc.maxPacketSize = (ushort)endPoint.MaxPktSize;
                epDesc.pollingInterval = endPoint.Interval;

                byte[] endPointData = StructureToByteArray(epDesc);

                int offset = noConfigDescBytes + noInterfaceDescBytes + noEndPointDescBytes * i;
                Array.Copy(endPointData, 0, descs, offset, noEndPointDescBytes);
            }

            return descs;
        }

        public byte[] GetDeviceDescriptor() {
            CheckHaveDevice();
            USB_DEVICE_DESCRIPTOR desc = new USB_DEVICE_DESCRIPTOR();
            this.usbDevice.GetDeviceDescriptor(ref desc);
            return StructureToByteArray(desc);
        }

        public string GetDeviceName() {
            return deviceName;
        }

        public string[] GetStringDescriptors(byte noDesc) {
            CheckHaveDevice();
            // Order is manufacturer, product, serial; zero gives an empty array.
            if (noDesc > 3)
                throw new Exception("Can only read a maximum of 3 string descriptors.");

            string[] strDescs = new string[noDesc];
            if (noDesc > 0)
                strDescs[0] = usbDevice.Manufacturer;
            if (noDesc > 1)
                strDescs[1] = usbDevice.Product;
            if (noDesc > 2)
                strDescs[2] = usbDevice.SerialNumber;

            return strDescs;
        }

        public void Reset8051(byte reset) {
            CheckHaveDevice();
            CyFX2Device fx2USBDevice = usbDevice as CyFX2Device;
            if (fx2USBDevice == null)
                throw new Exception("USB device can't be cast as an FX1/FX2 device for this operation.");
            fx2USBDevice.Reset(reset);
            // Reset 0 releases the 8051 from reset, so the device is reconnected to pick up its
            // new state.
            if (reset == 0)
                usbDevice.ReConnect();
        }

        public void ResetPipe(int pipeNo) {
            CheckHaveDevice();
            CyUSBEndPoint endPoint = LookupEndPoint(pipeNo);
            endPoint.Reset();
        }

        public byte[] VendorRequestIn(Byte request, ushort value, ushort index, uint dataSize) {
            CheckHaveDevice();
            CyControlEndPoint controlEndPoint = usbDevice.ControlEndPt;
            if (controlEndPoint == null)
                throw new Exception("Unable to obtain a reference to the control endpoint.");

            controlEndPoint.Target = (byte)Configuration.DEVICE;
            controlEndPoint.ReqType = (byte)RequestType.VENDOR;
            controlEndPoint.ReqCode = request;
            controlEndPoint.Value = value;
            controlEndPoint.Index = index;

            byte[] data = new byte[dataSize];
            int len = (int)dataSize; //number of bytes to transfer.

            bool ok = controlEndPoint.Read(ref data, ref len);
            // Only a zero-length result counts as failure; a short read returns the full-size
            // buffer.
            if (ok && len > 0)
                return data;
            throw new Exception("Vendor request failed: " + request);
        }

        public void VendorRequestOut(Byte request, ushort value, byte[] data, uint dataSize) {
            CheckHaveDevice();
            CyControlEndPoint controlEndPoint = usbDevice.ControlEndPt;
            if (controlEndPoint == null)
                throw new Exception("Unable to obtain a reference to the control endpoint.");

            controlEndPoint.Target = (byte)Configuration.DEVICE;
            controlEndPoint.ReqType = (byte)RequestType.VENDOR;
            controlEndPoint.ReqCode = request;
            controlEndPoint.Value = value;
            // Unlike VendorRequestIn, the index is always 0 here.
            controlEndPoint.Index = 0;

            int len = (int)dataSize; //number of bytes to transfer.

            bool ok = controlEndPoint.Write(ref data, ref len);
            if (ok && len == dataSize)
                return;
            throw new Exception("Vendor request failed: " + request);
        }

        #endregion
    }

}
