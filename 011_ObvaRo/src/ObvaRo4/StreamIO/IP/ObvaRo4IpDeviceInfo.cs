/*
 * Describes one network-attached ObvaRo4 or ObvaRo-X unit for the device-info layer. The
 * constructor stores the MAC and IP address and creates an empty product descriptor. It then fills
 * in the product name and product id from the device type. Types outside the five IP cases get
 * only the UNKNOWN name and leave the descriptor's id at its default. The XPort stream builds
 * these objects from its location info and later sets their serial number and version.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace ObvaRo.ObvaRo4.StreamIO.IP
{
    [Serializable]
    public class ObvaRo4IpDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The assert fires for any rrType that is not an IP irNetBox or ObvaRo-X. Release builds
        /// carry on and the switch falls to UNKNOWN.
        /// </summary>
        public ObvaRo4IpDeviceInfo(byte[] macAddress, IPAddress ipAddress,
            DeviceInfo.MicroTypeEnum microType, LocationInfo.ObvaRoType rrType) : base(microType)
        {
            MACAddress = macAddress;
            IPAddress = ipAddress;
            ProductDescriptor = new ProductDescriptor();

            // MK4 devices require a valid ObvaRoType to be set.
            Trace.Assert((LocationInfo.IsObvaRo4(rrType) || LocationInfo.IsObvaRoX(rrType)) && LocationInfo.IsIP(rrType),
                "Incorrect ObvaRoType set in constructor.");

            // Each IP device type sets both a display name and the matching product id; for
            // example ObvaRo4_II_IP gives ProductId.ObvaRo4_II.
            switch (rrType)
            {
                case LocationInfo.ObvaRoType.ObvaRo4_IV_IP:
                    ProductName = "irNetBox-IV";
                    ProductDescriptor.Pid = ProductDescriptor.ProductId.ObvaRo4_IV;
                    break;
                case LocationInfo.ObvaRoType.ObvaRo4_III_IP:
                    ProductName = "irNetBox-III";
                    ProductDescriptor.Pid = ProductDescriptor.ProductId.ObvaRo4_III;
                    break;
                case LocationInfo.ObvaRoType.ObvaRo4_II_IP:
                    ProductName = "irNetBox-II-IP";
                    ProductDescriptor.Pid = ProductDescriptor.ProductId.ObvaRo4_II;
                    break;
                case LocationInfo.ObvaRoType.ObvaRo4_IP:
                    ProductName = "irNetBox-IP";
                    ProductDescriptor.Pid = ProductDescriptor.ProductId.ObvaRo4;
                    break;
                case LocationInfo.ObvaRoType.ObvaRoX_IP:
                    ProductName = "ObvaRo-X";
                    ProductDescriptor.Pid = ProductDescriptor.ProductId.ObvaRo_X;
                    break;
                default:
                    ProductName = UNKNOWN;
                    break;
            }
        }

        public byte[] MACAddress { get; private set; }
        public IPAddress IPAddress { get; private set; }

        /// <summary>
        /// This always returns false. Factory mode is found through
        /// ObvaRo4XPort.CheckIsInFactoryMode instead.
        /// </summary>
        public bool IsInFactoryMode => false;

        public override string ToString()
        {
            // Version comes from the descriptor, which the XPort stream fills from the device's
            // version reply; Company is not set in this class.
            return $"{ProductName} ({ProductDescriptor.Version}) from {Company}";
        }
    }
}
