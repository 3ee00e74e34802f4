/*
 * Keeps one ObvaRoX per unit in a static map keyed by RRType plus the location's unique key, and
 * builds it on first request. An IP location gets a TCP protocol handler wrapped in a retry
 * router. A USB location gets its device's protocol handler and no retry router. Connect,
 * Disconnect, ResetDevice and DeviceInformation go to the USB device when there is one and to the
 * base stream otherwise, while the LED, IP-assignment and network-info calls send messages through
 * the inherited messageRouter. Dispose removes the entry, so a later GetInstance builds a new
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ObvaRo.ObvaRo4.StreamIO.IP;

namespace ObvaRo.ObvaRo4.StreamIO.X
{
    /// <summary>
    /// The ObvaRo-X: one instance per unit, reached over IP (a TCP message stream on the XPort port) or over
    /// USB (the message stream of its ObvaRoXUsbDevice).
    /// </summary>
    public class ObvaRoX : ObvaRo4StreamIOImpl, IObvaRoX
    {
        /// <summary>
        /// Keyed by RRType concatenated with GetUniqueKey, so one unique key under two RRTypes
        /// gives two separate instances.
        /// </summary>
        private static readonly Dictionary<string, ObvaRoX> instances = new Dictionary<string, ObvaRoX>();
        /// <summary>
        /// Null for IP units; a non-null value is what sends Connect, Disconnect, ResetDevice and
        /// DeviceInformation to the USB device instead of the base class.
        /// </summary>
        private readonly ObvaRoXUsbDevice usbDevice;
        /// <summary>
        /// Built on the first DeviceInformation read of an IP unit and reused afterwards; never set
        /// for USB units.
        /// </summary>
        private DeviceInfo devInfo;

        private ObvaRoX(LocationInfo locInfo, IMessageRouter retryMessageRouter, IMessageRouter protocolHandler, ObvaRoXUsbDevice usbDevice)
            : base(retryMessageRouter, protocolHandler, locInfo.RRType)
        {
            locationInfo = locInfo;
            this.usbDevice = usbDevice;
            // NumIROutputs is a constant override, so it already gives 4 while the constructor
            // runs.
            outputListUtil = new OutputListUtil(locInfo.RRType, NumIROutputs);
        }

        /// <summary>
        /// The cast selects the LocationInfo overload; without it the call would bind back to this
        /// same overload and recurse.
        /// </summary>
        public static ObvaRoX GetInstance(ObvaRoXIpLocationInfo locInfo) => GetInstance((LocationInfo)locInfo);

        public static ObvaRoX GetInstance(ObvaRoXUsbLocationInfo locInfo) => GetInstance((LocationInfo)locInfo);

        /// <summary>
        /// Takes an ObvaRoXIpLocationInfo or an ObvaRoXUsbLocationInfo; null gives null.
        /// </summary>
        public static ObvaRoX GetInstance(LocationInfo locInfo)
        {
            lock (instances)
            {
                // Null returns before the key is built from locInfo's members.
                if (locInfo == null) return null;
                string key = locInfo.RRType + locInfo.GetUniqueKey();
                if (instances.TryGetValue(key, out ObvaRoX rrx)) return rrx;
                // Any location that is not an IP location is cast to ObvaRoXUsbLocationInfo, so
                // another subtype throws InvalidCastException there and nothing is added to the
                // map.
                if (locInfo is ObvaRoXIpLocationInfo ipLocInfo)
                {
                    var protocolHandler = CreateTcpProtocolHandler(ipLocInfo.IPAddress);
                    rrx = new ObvaRoX(locInfo, new RetryMessageRouter(protocolHandler), protocolHandler, null);
                }
                else
                {
                    var usbDevice = ObvaRoXUsbDevice.GetInstance((ObvaRoXUsbLocationInfo)locInfo);
                    // USB units pass null for the retry router and use the device's own protocol
                    // handler.
                    rrx = new ObvaRoX(locInfo, null, usbDevice.ProtocolHandler, usbDevice);
                }
                // The key was just found absent while the lock is held, so Add cannot meet a
                // duplicate.
                instances.Add(key, rrx);
                return rrx;
            }
        }

        public static void DisposeOfAll()
        {
            // The values are copied first because each Dispose removes its own entry, which would
            // break a live enumeration of the dictionary.
            foreach (ObvaRoX rrx in instances.Values.ToArray())
                rrx.Dispose();
        }

        public override void Dispose()
        {
            lock (instances)
            {
                // Uses the same key formula as GetInstance, so the matching entry is removed.
                instances.Remove(locationInfo.RRType + locationInfo.GetUniqueKey());
            }
            base.Dispose();
        }

        /// <summary>
        /// The three numbered ports and the blaster (4), as PortSelector numbers them.
        /// </summary>
        public override int NumIROutputs => 4;

        public override void Connect()
        {
            if (usbDevice != null) usbDevice.Connect();
            else base.Connect();
        }

        public override void Disconnect()
        {
            if (usbDevice != null) usbDevice.Disconnect();
            else base.Disconnect();
        }

        public override void ResetDevice(bool factory)
        {
            if (usbDevice != null) usbDevice.ResetDevice(factory);
            else base.ResetDevice(factory);
        }

        public override DeviceInfo DeviceInformation
        {
            get
            {
                if (usbDevice != null) return usbDevice.DeviceInformation;
                // The IP info is built once from the location data.
                if (devInfo == null)
                {
                    var ipLocInfo = (ObvaRoXIpLocationInfo)locationInfo;
                    devInfo = new ObvaRo4IpDeviceInfo(ipLocInfo.MACAddress, ipLocInfo.IPAddress, DeviceInfo.MicroTypeEnum.XS1U12_L6, ipLocInfo.RRType)
                    {
                        SerialNumber = ipLocInfo.SerialNumber
                    };
                }
                // Called on every get, not only when the info is first created.
                ReadDeviceVersion(devInfo);
                return devInfo;
            }
        }

        public byte[] GetLedColor()
        {
            return messageRouter.SendMessage(MsgType.GET_LED_COLOUR, null, true).data;
        }

        public void SetLedColor(byte red, byte greem, byte blue, bool pausePulse = false)
        {
            // Four payload bytes: red, green, blue, then 1 or 0 for pausePulse; for example, pure
            // red with a pause sends FF 00 00 01.
            messageRouter.SendMessage(MsgType.SET_LED_COLOUR, new[] { red, greem, blue, (byte)(pausePulse ? 1 : 0) }, true);
        }

        public void SetLedColor(System.Drawing.Color color, bool pausePulse = false)
        {
            SetLedColor(color.R, color.G, color.B, pausePulse);
        }

        public void SetLedRainbow()
        {
            // Pattern byte 0 selects the rainbow; SetLedSos sends 1.
            messageRouter.SendMessage(MsgType.LED_PATTERN, new byte[] { 0 }, true);
        }

        public void SetLedSos()
        {
            messageRouter.SendMessage(MsgType.LED_PATTERN, new byte[] { 1 }, true);
        }

        public void SetIpAssignment(byte ipAssignmentValue)
        {
            messageRouter.SendMessage(MsgType.SET_IP_ASSIGNMENT, new[] { ipAssignmentValue }, true);
        }

        /// <summary>
        /// The reply to GET_NETWORK_INFO: the MAC address (6 bytes), then the IP address (4 bytes).
        /// </summary>
        public string GetMACAddress()
        {
            // Each of these two getters sends its own GET_NETWORK_INFO request, so reading both
            // the MAC and the IP address costs two round trips.
            return IpUtils.MacAddrBytesToStr(messageRouter.SendMessage(MsgType.GET_NETWORK_INFO, null, true).data.Take(6).ToArray());
        }

        public IPAddress GetIpAddress()
        {
            // Skips the 6 MAC bytes and uses the next 4 as an IPv4 address; reply bytes 6 to 9 of
            // C0 A8 01 0A give 192.168.1.10. A reply shorter than 10 bytes makes the IPAddress
            // constructor throw.
            return new IPAddress(messageRouter.SendMessage(MsgType.GET_NETWORK_INFO, null, true).data.Skip(6).Take(4).ToArray());
        }
    }
}
