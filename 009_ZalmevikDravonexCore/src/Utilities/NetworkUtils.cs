using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public static class NetworkUtils
    {
        /// <summary>
        /// returns true if specified hostname or address resolves to a local address
        /// </summary>
        /// <param name="hostNameOrAddr"></param>
        /// <returns></returns>
        public static bool IsLocalAddress(string hostNameOrAddr)
        {
            try
            {
                // Any failure here or in DNS, such as an unresolvable name, is swallowed and the
                // method returns false.
                var addrs = Dns.GetHostAddresses(hostNameOrAddr);
                var localAddrs = Dns.GetHostAddresses(Dns.GetHostName());

                foreach (var addr in addrs)
                {
                    if (IPAddress.IsLoopback(addr))
                        return true;
                    // This compares against the addresses the local host name resolves to, not
                    // against a list of interfaces.
                    if (localAddrs.Contains(addr))
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Converts a string representation of an IP to its long value.
        /// </summary>
        /// <param name="ipString"></param>
        /// <returns></returns>
        public static long StringToIPv4(string ipString)
        {
            var ipAddr = IPAddress.Parse(ipString);
            return IpAddressToLong(ipAddr);
        }

        /// <summary>
        /// Converts a long representation of an IP to an IP address.
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static IPAddress LongToIpAddress(long ip)
        {
            // Truncates to 32 bits and swaps to network order, because this constructor reads the
            // address in network byte order. The mask keeps a negative int from sign-extending,
            // e.g. 0xC0A80001 becomes 192.168.0.1.
            return new IPAddress(IPAddress.HostToNetworkOrder((int)ip) & 0xffffffff);
        }


        /// <summary>
        /// Convert an IPAddress to its long representation. Only works for IPv4
        /// </summary>
        /// <param name="ipAddress">IPAddress to convert</param>
        /// <returns>Network long</returns>
        /// <exception cref="Exception">NetworkUtils exception not a IPv4 address</exception>
        public static long IpAddressToLong(IPAddress ipAddress)
        {
            if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
                throw new Exception("Network address is not IPv4");

            long ipLong = 0;
            var bytes = ipAddress.GetAddressBytes();
            foreach (var b in bytes)
            {
                ipLong <<= 8;
                ipLong |= b;
            }

            return ipLong;
        }

        public static bool IsLessThan(this IPAddress ip1, IPAddress ip2)
        {
            // These comparisons are numeric on the 32-bit value, and each side throws for IPv6.
            return IpAddressToLong(ip1) < IpAddressToLong(ip2);
        }

        public static bool IsGreaterThan(this IPAddress ip1, IPAddress ip2)
        {
            return IpAddressToLong(ip1) > IpAddressToLong(ip2);
        }

        public static bool IsLessThanOrEqual(this IPAddress ip1, IPAddress ip2)
        {
            return IpAddressToLong(ip1) <= IpAddressToLong(ip2);
        }

        public static bool IsGreaterThanOrEqual(this IPAddress ip1, IPAddress ip2)
        {
            return IpAddressToLong(ip1) >= IpAddressToLong(ip2);
        }

        public static IPAddress Add(this IPAddress ip, long interval)
        {
            return LongToIpAddress(IpAddressToLong(ip) + interval);
        }

        public static IPAddress Subtract(this IPAddress ip, long interval)
        {
            return Add(ip, -interval);
        }

    }
}
