// Stand-in for the FP.Radius RADIUS client library: builds RFC 2865 Access-Request packets (PAP
// password hiding), sends them over UDP and checks the Response Authenticator of the answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace FP.Radius
{
    public enum RadiusCode : byte
    {
        ACCESS_REQUEST = 1,
        ACCESS_ACCEPT = 2,
        ACCESS_REJECT = 3,
        ACCOUNTING_REQUEST = 4,
        ACCOUNTING_RESPONSE = 5,
        ACCESS_CHALLENGE = 11
    }

    public enum RadiusAttributeType : byte
    {
        USER_NAME = 1,
        USER_PASSWORD = 2,
        NAS_IP_ADDRESS = 4,
        NAS_PORT = 5,
        REPLY_MESSAGE = 18,
        STATE = 24,
        NAS_IDENTIFIER = 32,
        NAS_IPV6_ADDRESS = 95
    }

    public class RadiusAttribute
    {
        public RadiusAttribute(RadiusAttributeType type, byte[] data)
        {
            if (data == null || data.Length > 253)
                throw new ArgumentException("A RADIUS attribute holds 0 to 253 bytes", "data");
            Type = type;
            Data = data;
        }

        public RadiusAttributeType Type { get; private set; }
        public byte[] Data { get; private set; }
        public string Value { get { return Encoding.UTF8.GetString(Data); } }

        public static RadiusAttribute CreateString(RadiusAttributeType type, string value)
        {
            return new RadiusAttribute(type, Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public override string ToString()
        {
            return string.Format("{0}={1}", Type, Value);
        }
    }

    public class RadiusPacket
    {
        private readonly List<RadiusAttribute> m_attributes = new List<RadiusAttribute>();

        public RadiusPacket(RadiusCode type, byte identifier, byte[] authenticator)
        {
            PacketType = type;
            Identifier = identifier;
            Authenticator = authenticator;
        }

        public RadiusCode PacketType { get; private set; }
        public byte Identifier { get; private set; }
        public byte[] Authenticator { get; private set; }
        public List<RadiusAttribute> Attributes { get { return m_attributes; } }

        /// <summary>
        /// The packet as sent on the wire
        /// </summary>
        public byte[] RawData
        {
            get
            {
                var bytes = new List<byte> { (byte)PacketType, Identifier, 0, 0 };
                bytes.AddRange(Authenticator);
                foreach (var attribute in m_attributes)
                {
                    bytes.Add((byte)attribute.Type);
                    bytes.Add((byte)(attribute.Data.Length + 2));
                    bytes.AddRange(attribute.Data);
                }
                bytes[2] = (byte)(bytes.Count >> 8);
                bytes[3] = (byte)(bytes.Count & 0xff);
                return bytes.ToArray();
            }
        }

        public void SetAttribute(RadiusAttribute attribute)
        {
            m_attributes.Add(attribute);
        }

        /// <summary>
        /// Parses a received packet; null when it is malformed
        /// </summary>
        public static RadiusPacket Parse(byte[] data)
        {
            if (data == null || data.Length < 20)
                return null;
            int length = (data[2] << 8) | data[3];
            if (length < 20 || length > data.Length)
                return null;
            var packet = new RadiusPacket((RadiusCode)data[0], data[1], data.Skip(4).Take(16).ToArray());
            int pos = 20;
            while (pos + 2 <= length)
            {
                int attrLength = data[pos + 1];
                if (attrLength < 2 || pos + attrLength > length)
                    return null;
                packet.m_attributes.Add(new RadiusAttribute((RadiusAttributeType)data[pos], data.Skip(pos + 2).Take(attrLength - 2).ToArray()));
                pos += attrLength;
            }
            return packet;
        }

        public override string ToString()
        {
            return string.Format("{0} (id {1}, {2} attributes)", PacketType, Identifier, m_attributes.Count);
        }
    }

    public class RadiusClient
    {
        private static readonly RandomNumberGenerator s_random = RandomNumberGenerator.Create();
        private static int s_identifier;

        private readonly string m_hostName;
        private readonly byte[] m_sharedSecret;
        private readonly int m_waitTime;
        private readonly uint m_authPort;

        public RadiusClient(string hostName, string sharedSecret, int wait_time = 3000, uint authPort = 1812, uint acctPort = 1813, string localIpAddress = null)
        {
            m_hostName = hostName;
            m_sharedSecret = Encoding.UTF8.GetBytes(sharedSecret ?? string.Empty);
            m_waitTime = wait_time;
            m_authPort = authPort;
        }

        /// <summary>
        /// An Access-Request with the user name and the PAP-hidden password
        /// </summary>
        public RadiusPacket Authenticate(string username, string password)
        {
            var authenticator = new byte[16];
            s_random.GetBytes(authenticator);
            var packet = new RadiusPacket(RadiusCode.ACCESS_REQUEST, (byte)System.Threading.Interlocked.Increment(ref s_identifier), authenticator);
            packet.SetAttribute(RadiusAttribute.CreateString(RadiusAttributeType.USER_NAME, username));
            packet.SetAttribute(new RadiusAttribute(RadiusAttributeType.USER_PASSWORD, HidePassword(password, authenticator)));
            return packet;
        }

        /// <summary>
        /// Sends the packet and waits for the answer to it, sending again up to retries times;
        /// null when the server never answers
        /// </summary>
        public async Task<RadiusPacket> SendAndReceivePacket(RadiusPacket packet, int retries = 3)
        {
            IPAddress address;
            if (!IPAddress.TryParse(m_hostName, out address))
                address = (await Dns.GetHostAddressesAsync(m_hostName)).First();
            var endpoint = new IPEndPoint(address, (int)m_authPort);
            byte[] data = packet.RawData;
            using (var udp = new UdpClient(address.AddressFamily))
            {
                for (int attempt = 0; attempt < Math.Max(1, retries); attempt++)
                {
                    await udp.SendAsync(data, data.Length, endpoint);
                    var deadline = DateTime.UtcNow.AddMilliseconds(m_waitTime);
                    while (DateTime.UtcNow < deadline)
                    {
                        var receive = udp.ReceiveAsync();
                        var done = await Task.WhenAny(receive, Task.Delay(deadline - DateTime.UtcNow));
                        if (done != receive)
                            break;
                        var reply = RadiusPacket.Parse(receive.Result.Buffer);
                        if (reply != null && reply.Identifier == packet.Identifier)
                            return reply;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the Response Authenticator: MD5(code, id, length, request authenticator, attributes, secret)
        /// </summary>
        public bool VerifyAuthenticator(RadiusPacket request, RadiusPacket response)
        {
            if (request == null || response == null || request.Identifier != response.Identifier)
                return false;
            byte[] raw = response.RawData;
            var buffer = new List<byte>(raw.Take(4));
            buffer.AddRange(request.Authenticator);
            buffer.AddRange(raw.Skip(20));
            buffer.AddRange(m_sharedSecret);
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(buffer.ToArray()).SequenceEqual(response.Authenticator);
            }
        }

        private byte[] HidePassword(string password, byte[] authenticator)
        {
            byte[] plain = Encoding.UTF8.GetBytes(password ?? string.Empty);
            int length = Math.Max(16, (plain.Length + 15) / 16 * 16);
            Array.Resize(ref plain, length);
            var hidden = new byte[length];
            byte[] previous = authenticator;
            using (var md5 = MD5.Create())
            {
                for (int block = 0; block < length; block += 16)
                {
                    byte[] hash = md5.ComputeHash(m_sharedSecret.Concat(previous).ToArray());
                    for (int i = 0; i < 16; i++)
                        hidden[block + i] = (byte)(plain[block + i] ^ hash[i]);
                    previous = hidden.Skip(block).Take(16).ToArray();
                }
            }
            return hidden;
        }
    }
}
