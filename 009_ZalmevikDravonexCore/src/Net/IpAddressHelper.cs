using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// Provides a way to collect local ip addresses. This code was borrowed from Connector code.
    /// </summary>
    public static class IPAddressHelper
    {
        /// <summary>
        /// Determines if an IP address is in a private range (10.0.0.0/8, 172.16.0.0/12, 192.168.0.0/16 and 127.0.0.1)
        /// </summary>
        /// <param name="ipAddress">IP address in string form</param>
        /// <returns>True if in private range</returns>
        public static bool IsPrivateIP(string ipAddress)
        {
            // Null, empty or whitespace input is rejected by the contract before parsing.
            InternalContract.IsNotNullOrWhitespace(ipAddress, "ipAddress");
            IPAddress addr = null;
            if (IPAddress.TryParse(ipAddress, out addr))
            {
                return IsPrivateIP(addr);
            }
            else if (ipAddress.Equals("localhost", StringComparison.InvariantCultureIgnoreCase))
            {
                // Only the literal "localhost" is matched, in any case.
                return true; // well..kind of obviously
            }
            // Other host names are not resolved and count as not private.
            return false;
        }

        /// <summary>
        /// Determines if an IP address is in a private range (10.0.0.0/8, 172.16.0.0/12, 192.168.0.0/16 and 127.0.0.1)
        /// </summary>
        /// <param name="ipAddress">IP address to check</param>
        /// <returns>True if in private range</returns>
        public static bool IsPrivateIP(IPAddress ipAddress)
        {
            InternalContract.IsNotNull(ipAddress, "ipAddress");
            if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // Only fec0::/10 and fe80::/10 count; ::1 and fc00::/7 return false.
                return ipAddress.IsIPv6SiteLocal || ipAddress.IsIPv6LinkLocal;
            }

            byte[] addrBytes = ipAddress.GetAddressBytes();
            // IPv4 always yields 4 bytes; the guard keeps the indexing below in range.
            if (addrBytes.Length >= 4)
            {
                switch (addrBytes[0])
                {
                    case 10:
                        // no need to check any more
                        return true;

                    case 192:
                        return (addrBytes[1] == 168) ? true : false;

                    case 172:
                        return (addrBytes[1] >= 16 && addrBytes[1] < 32) ? true : false;

                    case 127:
                        return (addrBytes[1] == 0
                                && addrBytes[2] == 0
                                && addrBytes[3] == 1) ? true : false;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets all my ip addresses
        /// </summary>
        /// <returns>A list of my IP addresses in string form</returns>
        public static List<string> GetMyIpAddresses()
        {
            List<string> addresses = new List<string>();
            // Interface state is not checked, so adapters that are down still contribute
            // addresses.
            NetworkInterface[] ifaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in ifaces)
            {
                // Only Ethernet and Wi-Fi adapters; loopback, tunnel and other types are skipped.
                if ((ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    || (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                {
                    IPInterfaceProperties props = ni.GetIPProperties();
                    foreach (UnicastIPAddressInformation addr in props.UnicastAddresses)
                    {
                        if ((addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            || (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6))
                        {
                            // IPv6 link-local addresses keep their scope suffix in string form,
                            // e.g. "fe80::1%12".
                            addresses.Add(addr.Address.ToString());
                        }
                    }
                }
            }

            return addresses;
        }

        /// <summary>
        /// Determine if a string is a valid IPv4 address.
        /// </summary>
        /// <param name="addr">The string to test.</param>
        /// <returns>true if it is a valid IPv4 address, false if it is not.</returns>
        public static bool IsIpv4Address(string addr)
        {
            IPAddress ip = null;
            try
            {
                ip = IPAddress.Parse(addr);
            }
            catch (Exception)
            {
            }
            return (ip != null && ip.AddressFamily == AddressFamily.InterNetwork);
        }

        /// <summary>
        /// Determine if a string is a valid IPv6 address.
        /// </summary>
        /// <param name="addr">The string to test.</param>
        /// <returns>true if it is a valid IPv6 address, false if it is not.</returns>
        public static bool IsIpv6Address(string addr)
        {
            IPAddress ip = null;
            try
            {
                // Parse throws on null or bad input, leaving ip null; a scope suffix such as "%3"
                // is accepted.
                ip = IPAddress.Parse(addr);
            }
            catch (Exception)
            {
            }
            return (ip != null && ip.AddressFamily == AddressFamily.InterNetworkV6);
        }

    }
}
