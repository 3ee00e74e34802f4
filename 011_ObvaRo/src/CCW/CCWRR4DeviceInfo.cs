/*
 * Flattens a device record into a struct of BSTR-marshalled strings and two version integers for
 * callers outside managed code. The constructor chooses which fields to fill from the record's
 * runtime type. The serial-I/O subtype supplies the serial number and product version, and the
 * network subtype supplies the IP and MAC addresses. Any field without a source is set to an empty
 * string or zero. The getters only return the stored values.
 */
using System;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using ObvaRo;
using ObvaRo.Util;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.XPort;

namespace ObvaRo.CCW
{
    public struct CCWRR4DeviceInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        string company;
        [MarshalAs(UnmanagedType.BStr)]
        string productName;

        [MarshalAs(UnmanagedType.BStr)]
        string serialNo;
        Int32 verMajor;
        Int32 verMinor;

        [MarshalAs(UnmanagedType.BStr)]
        string ipAddress;
        [MarshalAs(UnmanagedType.BStr)]
        string macAddress;

        public CCWRR4DeviceInfo(DeviceInfo devInfo)
        {
            // A null record gives empty strings and zero versions rather than nulls.
            if (devInfo == null)
            {
                company = "";
                productName = "";
                serialNo = "";
                ipAddress = "";
                macAddress = "";
                verMajor =0;
                verMinor =0;
            }
            else
            {
                company = devInfo.Company;
                productName = devInfo.ProductName;

                // This type check and the network one below are independent, so a record that
                // matches both fills both groups of fields.
                if (devInfo is ObvaRo4SIODeviceInfo)
                {
                    byte[] serialNoBytes = ((ObvaRo4SIODeviceInfo)devInfo).SerialNo;
                    StringBuilder sb = new StringBuilder();
                    // Every byte except the last is written with a trailing dash, and the last is
                    // written without one, so three bytes give three hex parts joined by two
                    // dashes; the array must hold at least one byte.
                    for (int i = 0; i < serialNoBytes.Length - 1; i++)
                        sb.Append( FormatConversion.UintToHexString((uint)serialNoBytes[i]) + "-");
                    sb.Append(FormatConversion.UintToHexString((uint)serialNoBytes[serialNoBytes.Length - 1]));
                    serialNo = sb.ToString();

                    VersionInfo progVersion = ((ObvaRo4SIODeviceInfo)devInfo).ProductVersion;
                    verMajor = (int)progVersion.Major;
                    verMinor = (int)progVersion.Minor;
                }
                else
                {
                    serialNo = "";
                    verMajor = 0;
                    verMinor = 0;
                }
                if (devInfo is ObvaRo4XPortDeviceInfo)
                {
                    ipAddress = ((ObvaRo4XPortDeviceInfo)devInfo).IPAddress.ToString();
                    macAddress = ObvaRo4XPort.MacAddrBytesToStr(((ObvaRo4XPortDeviceInfo)devInfo).MACAddress);
                }
                else
                {
                    ipAddress = "";
                    macAddress = "";
                }
            }
        }

        public string GetCompany()
        {
            return company;
        }

        public string GetProductName()
        {
            return productName;
        }

        public int GetVersionMajor()
        {
            return verMajor;
        }

        public int GetVersionMinor()
        {
            return verMinor;
        }

        public string GetSerialNo()
        {
            return serialNo;
        }

        public string GetIPAddress()
        {
            return ipAddress;
        }

        public string GetMACAddress()
        {
            return macAddress;
        }
    }
}
