#region Namespace
using System;
using System.Net;
using System.Net.Sockets;
#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Miscellaneous helper functions used in this Query implementation. 
    /// </summary>
    public class Conversion
    {
        /// <summary>
        /// Parse IP string, such as "1.2.3.4", and return 32 bit integer value of it.
        /// </summary>
        /// <param name="ipString">IP string</param>
        /// <returns>IP in long</returns>
        public static long ConvertIPAddressToLong(string ipString)
        {
            // Text is parsed with IPAddress.TryParse, so IPv6 text parses but is then rejected
            // below.
            IPAddress ip;
            if (!IPAddress.TryParse(ipString, out ip))
            {
                throw new IPAddressException(String.Format("Invalid IP address '{0}", ipString));
            }

            byte[] bytes = ip.GetAddressBytes();
            if (ip.AddressFamily != AddressFamily.InterNetwork || bytes.Length != 4)
            {
                throw new IPAddressException("Only IPv4 addresses are supported");
            }

            // address bytes are in network order, most significant byte first
            UInt32 ipLong = bytes[3];
            ipLong += ((UInt32)bytes[2]) << 8;
            ipLong += ((UInt32)bytes[1]) << 16;
            ipLong += ((UInt32)bytes[0]) << 24;
            return ipLong;
        }

        /// <summary>
        /// Convert 32bit integer value to IP string, such as "1.2.3.4".
        /// </summary>
        /// <param name="ip">IP in long</param>
        /// <returns>IP string</returns>
        public static string ConvertIPAddressToString(long ip)
        {
            IPAddress ipAddress = new IPAddress(new byte[] { 
                    (byte)(0xFF & (ip >> 24)), 
                    (byte)(0xFF & (ip >> 16)), 
                    (byte)(0xFF & (ip >> 8)), 
                    (byte)(0xFF & (ip >> 0))});
            return ipAddress.ToString();
        }
    }
}
