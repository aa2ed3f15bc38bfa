using System;
using System.Net;
using System.Net.Sockets;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// An IPv4 subnet, written "a.b.c.d/bits".
    /// </summary>
    [Serializable]
    public class Subnet
    {
        private readonly IPAddress m_networkIp;
        private readonly int m_bitsMasked;
        private readonly long m_mask;
        private readonly long m_network;

        public Subnet(IPAddress network, int bitsMasked)
        {
            if (bitsMasked < 0 || bitsMasked > 32)
            {
                throw new ArgumentException("Bits masked out of range", "bitsMasked");
            }
            m_networkIp = network;
            m_bitsMasked = bitsMasked;
            m_mask = bitsMasked == 0 ? 0 : (0xFFFFFFFFL << (32 - bitsMasked)) & 0xFFFFFFFFL;
            m_network = GetIp(network) & m_mask;
        }

        public Subnet(string name)
            : this(ParseNetwork(name), ParseBits(name))
        {
        }

        private static string[] Split(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Subnet string may not be null or empty", "name");
            }
            string[] parts = name.Split('/');
            if (parts.Length != 2)
            {
                throw new ArgumentException(SafeFormat.Format("'{0}' is not a subnet of the form a.b.c.d/bits", name), "name");
            }
            return parts;
        }

        private static IPAddress ParseNetwork(string name)
        {
            return IPAddress.Parse(Split(name)[0]);
        }

        private static int ParseBits(string name)
        {
            return int.Parse(Split(name)[1]);
        }

        private static long GetIp(IPAddress address)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException(SafeFormat.Format("IP address of type {0} is not supported", address.AddressFamily));
            }
            long ip = 0;
            foreach (byte addressByte in address.GetAddressBytes())
            {
                ip = (ip << 8) | addressByte;
            }
            return ip;
        }

        /// <summary>
        /// The number of bits matched (the subnet's length) when the address is in the subnet,
        /// 0 when it is not, so a longer match ranks first.
        /// </summary>
        public int Contains(IPAddress address)
        {
            return (GetIp(address) & m_mask) == m_network ? m_bitsMasked : 0;
        }

        public override bool Equals(object obj)
        {
            Subnet other = obj as Subnet;
            return other != null && other.m_network == m_network && other.m_bitsMasked == m_bitsMasked;
        }

        public override int GetHashCode()
        {
            return m_network.GetHashCode() ^ m_bitsMasked;
        }

        public override string ToString()
        {
            return SafeFormat.Format("{0}/{1}", m_networkIp, m_bitsMasked);
        }
    }
}
