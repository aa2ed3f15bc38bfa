using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Zalmevik.DirectAuthorize
{
    /// <summary>
    /// The unicast addresses of this computer's network adapters that are up, with their subnet
    /// masks, for picking a connector on the same subnet.
    /// </summary>
    public static class NetworkUtil
    {
        /// <summary>
        /// One address of an adapter and the length of its network prefix.
        /// </summary>
        public class NICInformation
        {
            public NICInformation(IPAddress address, int prefixLength)
            {
                Address = address;
                PrefixLength = prefixLength;
            }

            public IPAddress Address { get; private set; }
            public int PrefixLength { get; private set; }

            /// <summary>
            /// True when the other address is of the same family and falls in this address's subnet.
            /// </summary>
            public bool IsSameSubnet(IPAddress other)
            {
                if (other == null || other.AddressFamily != Address.AddressFamily)
                    return false;
                byte[] a = Address.GetAddressBytes();
                byte[] b = other.GetAddressBytes();
                int bits = PrefixLength;
                for (int i = 0; i < a.Length && bits > 0; i++, bits -= 8)
                {
                    int mask = bits >= 8 ? 0xFF : (0xFF << (8 - bits)) & 0xFF;
                    if ((a[i] & mask) != (b[i] & mask))
                        return false;
                }
                return true;
            }

            public override string ToString()
            {
                return string.Format("{0}/{1}", Address, PrefixLength);
            }
        }

        private static volatile IReadOnlyCollection<NICInformation> g_nicInformation;

        /// <summary>
        /// The addresses last read by UpdateNicInformation; null before the first read.
        /// </summary>
        public static IReadOnlyCollection<NICInformation> NICInformationList
        {
            get { return g_nicInformation; }
        }

        /// <summary>
        /// Reads the addresses of the adapters that are up (loopback left out).
        /// </summary>
        public static void UpdateNicInformation()
        {
            var list = new List<NICInformation>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (var unicast in nic.GetIPProperties().UnicastAddresses)
                {
                    int prefix;
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        prefix = unicast.IPv4Mask == null ? 32 : unicast.IPv4Mask.GetAddressBytes().Sum(x => CountBits(x));
                    else if (unicast.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        prefix = 64;
                    else
                        continue;
                    list.Add(new NICInformation(unicast.Address, prefix));
                }
            }
            g_nicInformation = list.AsReadOnly();
        }

        private static int CountBits(byte b)
        {
            int n = 0;
            for (; b != 0; b >>= 1)
                n += b & 1;
            return n;
        }
    }
}
