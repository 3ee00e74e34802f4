/*
 * Builds a struct of four BSTR-marshalled strings from a location record for callers outside
 * managed code. Name and description come from any record and stay editable through setters. The
 * MAC and IP addresses are filled only when the record is the network subtype and are empty
 * otherwise. A null record gives empty addresses and placeholder name and description texts.
 */
using System.Net;
using System.Runtime.InteropServices;
using ObvaRo;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.XPort;

namespace ObvaRo.CCW
{
    public struct CCWRR4LocationInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        string macAddress;
        [MarshalAs(UnmanagedType.BStr)]
        string ipAddress;
        [MarshalAs(UnmanagedType.BStr)]
        string name;
        [MarshalAs(UnmanagedType.BStr)]
        string description;

        public CCWRR4LocationInfo(ObvaRo4LocationInfo locInfo)
        {
            if (locInfo != null)
            {
                if (locInfo is ObvaRo4XPortLocationInfo)
                {
                    // Both address fields are stored as strings, so the raw MAC bytes and the
                    // address object are converted to text once, at construction.
                    macAddress = ObvaRo4.StreamIO.IP.IpUtils.MacAddrBytesToStr(((ObvaRo4XPortLocationInfo)locInfo).MACAddress);
                    ipAddress = ((ObvaRo4XPortLocationInfo)locInfo).IPAddress.ToString();
                }
                else
                {
                    macAddress = "";
                    ipAddress = "";
                }
                this.name = locInfo.Name;
                this.description = locInfo.Description;
            }
            else
            {
                ipAddress = "";
                macAddress = "";
                name = "no name";
                description = "no description";
            }
        }

        public string GetDescription()
        {
            return description;
        }

        public void SetDescription(string newDescritpion)
        {
            description = newDescritpion;
        }

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Setters change only this copy, not the record passed to the constructor.
        /// </summary>
        public void SetName(string newName)
        {
            name = newName;
        }

        public string GetMACAddress()
        {
            return macAddress;
        }

        public string GetIPAddress()
        {
            return ipAddress;
        }
    }
}
