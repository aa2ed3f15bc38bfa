using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using static Zalmevik.DirectAuthorize.Wrapper.Common.DzWrappersAuditTrail;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers
{
    public class Helplers
    {
        #region CONSTANT
        private const string PATTERN_IP = @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$";
        private const char SEPERATOR_DOT = '.';
        #endregion
        #region IP METHODS

        /// <summary>Update ip addresses.
        /// </summary>
        /// <param name="sources">The sources.</param>
        /// <param name="targetIps">The target ips.</param>
        /// <returns>System.Net.IPAddress[].</returns>
        public static IPAddress[] UpdateIPAddresses(string[] sources, IPAddress[] targetIps)
        {
            // A null array counts as empty, so a null sources keeps every target and a null
            // targetIps keeps only the parsed sources.
            int valueLength = sources == null ? 0 : sources.Length;
            int addressLength = targetIps == null ? 0 : targetIps.Length;
            List<IPAddress> ret = new List<IPAddress>();
            // Target entries past the end of sources are kept as a tail. Example: 2 sources and 4
            // targets keeps targets [2] and [3].
            for (int i = valueLength; i < addressLength; i++)
            {
                ret.Add(targetIps[i]);
            }

            for (int i = valueLength - 1; i >= 0; i--)
            {
                // Add value we don't have in ips
                if (!string.IsNullOrWhiteSpace(sources[i]))
                {
                    // ConvertToIPAddress throws on text it cannot parse, so one bad entry fails
                    // the whole call.
                    ret.Insert(0, ConvertToIPAddress(sources[i]));
                }
            }
            return ret.ToArray();
        }

        /// <summary>Update ipv6 prefixes.
        /// </summary>
        /// <param name="sources">The sources.</param>
        /// <param name="targetPrefixes">The target prefixes.</param>
        /// <returns>System.Int32[].</returns>
        public static int[] UpdateIPv6Prefixes(string[] sources, int[] targetPrefixes)
        {
            // Same merge rule as UpdateIPAddresses: parsed sources first, then any targets past
            // the length of sources.
            int valueLength = sources == null ? 0 : sources.Length;
            int prefixLength = targetPrefixes == null ? 0 : targetPrefixes.Length;
            List<int> ret = new List<int>();

            for (int i = valueLength; i < prefixLength; i++)
            {
                ret.Add(targetPrefixes[i]);
            }
            for (int i = valueLength - 1; i >= 0; i--)
            {
                if (!string.IsNullOrWhiteSpace(sources[i]))
                {
                    // int.Parse throws FormatException on non-numeric text. No 0 to 128 range
                    // check is made here; IsValidV6PrefixLength does that.
                    ret.Insert(0, int.Parse(sources[i]));
                }
            }
            return ret.ToArray();
        }

        /// <summary>Determines whether [is valid v6 prefix length] [the specified prefix].
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <returns>bool.</returns>
        public static bool IsValidV6PrefixLength(string prefix)
        {
            bool valid = false;
            int number;
            if (int.TryParse(prefix, out number))
            {
                // Both ends are inclusive: "0" and "128" pass, "129", "-1" and non-numbers fail.
                if (number >= 0 && number <= 128)
                {
                    valid = true;
                }
            }
            return valid;
        }
        /// <summary>Determines whether the specified ip string is valid v4 ip.
        /// </summary>
        /// <param name="ipString">The ip string.</param>
        /// <param name="isLoopbackInvalid">The is loopback invalid.</param>
        /// <returns><c>true</c> if the specified ip string is valid v4 ip; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidV4IP(string ipString, bool isLoopbackInvalid = true)
        {
            bool ret = false;
            // Regex.IsMatch throws ArgumentNullException on null, so callers must pass a string.
            if (Regex.IsMatch(ipString, PATTERN_IP))
            {
                IPAddress ipV4;
                if (IPAddress.TryParse(ipString, out ipV4))
                {
                    if (ipV4.AddressFamily == AddressFamily.InterNetwork)
                    {
                        byte[] ipByte = ipV4.GetAddressBytes();
                        if (ipByte.Length == 4)
                        {
                            if (ipByte[0] > 0 && ipByte[0] < 224)
                            {
                                ret = true;
                            }
                            // By default 127.x.x.x is also rejected; pass false to allow loopback.
                            if (isLoopbackInvalid)
                            {
                                ret &= ipByte[0] != 127;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>Determines whether the specified ip string is valid ip.
        /// </summary>
        /// <param name="ipString">The ip string.</param>
        /// <returns><c>true</c> if the specified ip string is valid ip; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidIP(string ipString)
        {
            bool validation = Regex.IsMatch(ipString, PATTERN_IP);
            if (validation)
            {
                IPAddress ip;
                validation = IPAddress.TryParse(ipString, out ip);
            }
            return validation;
        }

        /// <summary>Determines whether the specified ip string is valid v4 netmask.
        /// </summary>
        /// <param name="ipString">The ip string.</param>
        /// <returns><c>true</c> if the specified ip string is valid v4 netmask; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidV4Netmask(string ipString)
        {
            if (!IsValidIP(ipString))
            {
                return false;
            }
            bool b = false;
            byte[] masks = IPAddress.Parse(ipString).GetAddressBytes();
            for (int i = 3; i >= 0; i--)
            {
                for (int j = 0; j < 8; j++)
                {
                    bool bit = (masks[i] >> j & 1) == 1;
                    if (b && !bit)
                    {
                        return false;
                    }
                    b = bit;
                }
            }

            return true;
        }

        /// <summary>Determines whether the specified ip is valid v6 ip.
        /// </summary>
        /// <param name="ip">The ip.</param>
        /// <returns><c>true</c> if the specified ip is valid v6 ip; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidV6IP(string ip)
        {
            bool ret = false;
            if (!string.IsNullOrWhiteSpace(ip))
            {
                IPAddress ipAddress;
                if (IPAddress.TryParse(ip, out ipAddress))
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        byte[] ipV6Bytes = ipAddress.GetAddressBytes();
                        if (ipV6Bytes.Length == 16)
                        {
                            // Addresses starting with 0xFF (ff00::/8, multicast) are rejected.
                            if (ipV6Bytes[0] == 0xFF)
                            {
                                return false;
                            }
                            bool zero = true;
                            // When the first 12 bytes are zero (the ::a.b.c.d form), byte 12 must
                            // be 1 to 223, the same first-octet rule as IsValidV4IP. This also
                            // rejects ::.
                            for (int i = 0; i < 12; i++)
                            {
                                zero &= ipV6Bytes[i] == 0x00;
                            }
                            if (zero) // ::...
                            {
                                if (ipV6Bytes[12] > 0 && ipV6Bytes[12] < 224)
                                {
                                    ret = true;
                                }
                            }
                            else
                            {
                                ret = true;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>Determines whether [is valid V6 DNS server] [the specified ip].
        /// </summary>
        /// <param name="ip">The ip.</param>
        /// <returns><c>true</c> if [is valid V6 DNS server] [the specified ip]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidV6DnsServer(string ip)
        {
            bool ret = false;
            if (!string.IsNullOrWhiteSpace(ip))
            {
                IPAddress ipAddress;
                if (IPAddress.TryParse(ip, out ipAddress))
                {
                    // Unlike IsValidV6IP, any IPv6 address passes here, including multicast and
                    // ::.
                    ret = ipAddress.AddressFamily == AddressFamily.InterNetworkV6;
                }
            }
            return ret;
        }

        /// <summary>Validates the ip subnet mask.
        /// After validation, the method will raise ip address and subnet mask info at runtime
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>bool.</returns>
        public static bool ValidateIpSubnetMask(IPAddress address, IPAddress subnetMask, out string errorMessage)
        {
            bool ret = true;
            bool allOnesHostAddress = true;
            errorMessage = null;
            byte[] ipByteArray = address.GetAddressBytes();
            byte[] subnetMaskAddress = subnetMask.GetAddressBytes();
            // An IPv4 address paired with an IPv6 mask, or the reverse, throws instead of
            // returning false.
            if (ipByteArray.Length != subnetMaskAddress.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] hostAddress = new byte[ipByteArray.Length];
            byte[] networkAddress = new byte[ipByteArray.Length];

            for (int i = 0; i < hostAddress.Length; i++)
            {
                // True only when every mask byte is 0xFF. In that case no host or network check is
                // done and the result is true.
                allOnesHostAddress &= subnetMaskAddress[i] == 0xFF;
                hostAddress[i] = (byte)(ipByteArray[i] & (subnetMaskAddress[i] ^ 0xFF));
            }

            for (int i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte)(ipByteArray[i] & subnetMaskAddress[i]);
            }
            if (!allOnesHostAddress)
            {
                // 批量转成位后 =-1 为非法子网掩码
                int networkPortion = GetNetwokPortionFromMask(subnetMask);
                // -1 means the mask could not be read; it is thrown as ArgumentException, not
                // returned as false.
                if (networkPortion < 0)
                {
                    throw new ArgumentException(string.Format("Invalid subnet mask {0}.", subnetMask.ToString()));
                }
                // Assumes a 32-bit mask. Example: /24 leaves 8 host bits.
                int hostPortion = 32 - networkPortion;
                // has host portion
                if (hostPortion > 0)
                {
                    ret = IsHostAddressValid(hostAddress, hostPortion, out errorMessage);
                }
                // The network check runs only if the host check passed, so errorMessage holds the
                // first failure.
                if (ret)
                {
                    ret = IsNetworkAddressValid(networkAddress, networkPortion, out errorMessage);
                }
            }
            return ret;
        }

        /// <summary>Determines whether [is network address valid] [the specified network address].
        /// </summary>
        /// <param name="networkAddress">The network address.</param>
        /// <param name="networkPortion">The network portion.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns><c>true</c> if [is network address valid] [the specified network address]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNetworkAddressValid(byte[] networkAddress, int networkPortion, out string errorMessage)
        {
            bool ret = true;
            errorMessage = null;
            bool zero = true;
            int count = 0;
            int length = networkPortion;
            // Starts at byte 0 and reads networkPortion bits, so a networkPortion of 0 reads
            // nothing and is reported as all zero.
            for (int i = 0; i <= 3; i++)
            {
                // Stops at the first set bit, since a single 1 is enough to pass.
                if (!zero)
                {
                    break;
                }
                for (int j = 0; j < 8; j++)
                {
                    if (count < length)
                    {
                        zero &= (networkAddress[i] >> j & 1) == 0;
                        count++;
                    }
                    else { break; }
                }
            }
            if (zero)
            {
                errorMessage = Resources.WarningAllNetworkAddressAreZero;
                ret = false;
            }
            return ret;
        }

        /// <summary>Determines whether [is host address valid] [the specified host address].
        /// </summary>
        /// <param name="hostAddress">The host address.</param>
        /// <param name="hostPortion">The host portion.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns><c>true</c> if [is host address valid] [the specified host address]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsHostAddressValid(byte[] hostAddress, int hostPortion, out string errorMessage)
        {
            errorMessage = null;
            int count = 0;
            bool ones = true;
            bool zero = true;
            // Reads hostPortion bits starting at the lowest bit of byte 3. Example: hostPortion 8
            // reads only byte 3.
            for (int i = 3; i >= 0; i--)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (count < hostPortion)
                    {
                        ones &= (hostAddress[i] >> j & 1) == 1;
                        zero &= (hostAddress[i] >> j & 1) == 0;
                        count++;
                    }
                    else { break; }
                }
            }
            
            bool ret = true;
            // All ones (the broadcast address) is checked first, so its message wins when both
            // could apply.
            if (ones)
            {
                errorMessage = Resources.WarningAllHostAddressAreOnes;
                ret = false;
            }
            if (ret && zero)
            {
                errorMessage = Resources.WarningAllHostAddressAreZero;
                ret = false;
            }
            return ret;
        }
        /// <summary>Gets the netwok portion from mask.
        /// </summary>
        /// <param name="subnetmask">The subnetmask.</param>
        /// <returns>System.Int32.</returns>
        public static int GetNetwokPortionFromMask(IPAddress subnetmask)
        {
            try
            {
                byte[] maskBytes = subnetmask.GetAddressBytes();
                UInt32 mask = 16777216 * Convert.ToUInt32(maskBytes[0]) + 65536 * Convert.ToUInt32(maskBytes[1]) + 256 * Convert.ToUInt32(maskBytes[2]) + Convert.ToUInt32(maskBytes[3]);
                UInt32 bitValue = 0x80000000;
                UInt32 bitCount = 0;
                for (int i = 0; i < 32; i++)
                {
                    bool validation = (bitValue & mask).Equals(bitValue) ? true : false;
                    if (!validation)
                    {
                        break;
                    }
                    else
                    {
                        bitCount += 1;
                        bitValue >>= 1;
                    }
                }
                return (int)bitCount;
            }
            catch
            {
                // Any exception while reading the mask gives -1, which callers treat as an invalid
                // mask.
                return -1;
            }
        }

        /// <summary>Gets the network address.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns>System.Net.IPAddress.</returns>
        public static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ipByteArray = address.GetAddressBytes();
            byte[] subnetMaskAddress = subnetMask.GetAddressBytes();
            if (ipByteArray.Length != subnetMaskAddress.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            byte[] networkAddress = new byte[ipByteArray.Length];
            for (int i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte)(ipByteArray[i] & subnetMaskAddress[i]);
            }
            return new IPAddress(networkAddress);
        }

        /// <summary>Determines whether [is in same subnet] [the specified ip address].
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="gateway">The gateway.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns><c>true</c> if [is in same subnet] [the specified ip address]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsInSameSubnet(IPAddress ipAddress, IPAddress gateway, IPAddress subnetMask)
        {
            IPAddress networkAddress1 = GetNetworkAddress(ipAddress, subnetMask);
            IPAddress networkAddress2 = GetNetworkAddress(gateway, subnetMask);

            return networkAddress1.Equals(networkAddress2);

        }

        /// <summary>Gets the same ip and gateway.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        /// <param name="gateways">The gateways.</param>
        /// <returns>System.Net.IPAddress.</returns>
        public static IPAddress GetSameIPAndGateway(IPAddress[] addresses, IPAddress[] gateways)
        {
            IPAddress ret = null;
            // Intersect compares by value. The result is the first address, in order, that is also
            // a gateway, or null if there is none. A null array throws.
            IPAddress[] ipIntersect = addresses.Intersect(gateways).ToArray();
            foreach (IPAddress ip in ipIntersect)
            {
                return ip;
            }
            return ret;
        }

        /// <summary>Convert the string ip to <see cref="T:System.Net.IPAddress"/>
        /// The string ip may contains multiple continue 0 which will cause error: the value is not a valid IP
        /// We have to handle them by ourselves so we have the method.
        /// </summary>
        /// <param name="ip">The ip.</param>
        public static IPAddress ConvertToIPAddress(string ip)
        {
            IPAddress ret = null;
            if (string.IsNullOrEmpty(ip))
                throw new ArgumentException("IP address cannot be null or empty.");
            // Parse throws FormatException on text it cannot read as an address.
            ret = IPAddress.Parse(ip);
            if (ret.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                return ret;
            }
            byte[] bytes = ret.GetAddressBytes();
            if (!ret.ToString().Equals(ip))
            {
                string[] strs = ip.Split(SEPERATOR_DOT);
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (!bytes[i].ToString().Equals(strs[i]))
                    {
                        // Convert.ToByte throws on values above 255.
                        bytes[i] = Convert.ToByte(strs[i]);
                    }
                }
            }
            ret = new IPAddress(bytes);
            return ret;
        }
        #endregion

       

        /// <summary>Logs the success event.
        /// </summary>
        /// <param name="opType">Type of the op.</param>
        /// <param name="adapterName">Name of the adapter.</param>
        public static void LogSuccessEvent(OpTypeAdapter opType, string adapterName)
        {
            // A new AdapterOperation is created for every log entry; no instance is kept between
            // calls.
            AdapterOperation ao = new AdapterOperation();
            ao.Success(opType,adapterName);
        }

        /// <summary>Logs the failure event.
        /// </summary>
        /// <param name="opType">Type of the op.</param>
        /// <param name="adapterName">Name of the adapter.</param>
        /// <param name="errorMsg">The error MSG.</param>
        public static void LogFailureEvent(OpTypeAdapter opType, string adapterName,string errorMsg)
        {
            AdapterOperation ao = new AdapterOperation();
            ao.Failure(opType, adapterName,errorMsg);
        }
    }
}
