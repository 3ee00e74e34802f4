using System;
using System.Linq;
using System.Net;
using System.Text;
using ObvaRo.Util;

namespace ObvaRo.ObvaRo4.StreamIO.IP
{
    public class IpUtils
    {
        /// <summary>
        ///     Convert the mac address bytes to a string.
        /// </summary>
        /// <param name="ma">The mac address bytes.</param>
        /// <returns>The mac address as a string (e.g. 00-23-2D-00-12-ED).</returns>
        public static string MacAddrBytesToStr(byte[] ma)
        {
            if (ma == null || ma.Length < 2)
                return "";

            StringBuilder macSb = new StringBuilder();
            for (int i = 0; i < ma.Length - 1; i++)
                macSb.Append(FormatConversion.UintToHexString(ma[i]) + "-");

            macSb.Append(FormatConversion.UintToHexString(ma[ma.Length - 1]));

            return macSb.ToString();
        }

        /// <summary>
        ///     Convert a MAC address string into a MAC address byte array.
        /// </summary>
        /// <param name="s">The mac address as a string (e.g. 00-23-2D-00-12-ED).</param>
        /// <returns>The mac address bytes.</returns>
        public static byte[] StrToMacAddrBytes(string s)
        {
            if (s.Length < 17)
                throw new Exception("Invalid mac address: " + s);

            byte[] ma = new byte[6];

            //We've got a x-x-x-x-x-x or x:x:x:x:x:x format string.
            for (int bytePos = 0, strPos = 0;
                bytePos < ma.Length;
                bytePos++, strPos += 3 //increment 3  to skip over the 3rd char!
            )
                ma[bytePos] = (byte)FormatConversion.ASCIIHexToNum((byte)s[strPos], (byte)s[strPos + 1]);

            return ma;
        }

        /// <summary>
        /// Compare 2 mac address' and return true if they are the same.
        /// </summary>
        /// <param name="mac1"></param>
        /// <param name="mac2"></param>
        /// <returns></returns>
        public static bool CompareMacAddress(byte[] mac1, byte[] mac2)
        {
            if (mac1.Length != mac2.Length)
                return false;

            return !mac1.Where((t, i) => t != mac2[i]).Any();
        }
    }

    public class NetworkInfo
    {
        /// <summary>
        /// Only Static carries address details. ToString prints just the enum name for the other
        /// values.
        /// </summary>
        public enum AddressAssignEnum
        {
            Static = 0,
            Dynamic = 1,
            Unknown = 2
        }

        public string MacAddress { set; get; }

        public AddressAssignEnum IpAssignment { get; set; }

        public IPAddress IpAddress { set; get; }

        public IPAddress SubnetMask { set; get; }

        public IPAddress GatewayAddress { set; get; }

        public override string ToString()
        {
            if (IpAssignment != AddressAssignEnum.Static)
                return IpAssignment.ToString();

            return $"Static: Ip={IpAddress}, Subnet={SubnetMask}, Gateway={GatewayAddress}";
        }
    }
}
