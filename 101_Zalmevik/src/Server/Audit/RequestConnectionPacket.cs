/*
 * Opens a collector connection with a 1-byte version, a zone GUID, the host name, a version string
 * and an optional host IP. Serialize always writes all five fields. Deserialize also accepts
 * packets that stop after the version string and then reports the host IP as empty.
 */
using System;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Request for a new connection.
    /// </summary>
    /// <remarks>
    /// This packet is sent after the connection is successfully connected to server.
    /// </remarks>
    public class RequestConnectionPacket : Packet
    {
        protected byte m_version;
        protected Guid m_zone;
        protected string m_hostname;
        protected string m_dadVersion;
        protected string m_hostIp;

        public byte Version
        {
            get
            {
                return m_version;
            }
        }

        public Guid Zone
        {
            get
            {
                return m_zone;
            }
        }

        public string Hostname
        {
            get
            {
                return m_hostname;
            }
        }

        public string DadVersion
        {
            get
            {
                return m_dadVersion;
            }
        }

        public string HostIp
        {
            get
            {
                return m_hostIp;
            }
        }

        public RequestConnectionPacket()
        {
        }

        /// <summary>
        /// Without a host IP the field is still sent, as an empty string made of four zero length
        /// bytes.
        /// </summary>
        public RequestConnectionPacket(byte version, Guid zone, string hostname, string dadVersion)
            : this(version, zone, hostname, dadVersion, string.Empty)
        {
        }

        public RequestConnectionPacket(byte version, Guid zone, string hostname, string dadVersion, string hostIp)
        {
            m_version = version;
            m_zone = zone;
            m_hostname = hostname;
            m_dadVersion = dadVersion;
            m_hostIp = hostIp;
        }

        public override byte[] Serialize()
        {
            // Layout is 1 + 16 bytes, then three length-prefixed UTF-8 strings. The string fields
            // must be non-null.
            WriteByte(m_version);
            WriteGuid(m_zone);
            WriteString(m_hostname);
            WriteString(m_dadVersion);
            WriteString(m_hostIp);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_version = ReadByte();
            m_zone = ReadGuid();
            m_hostname = ReadString();
            // After this string IsAtEnd decides whether a host IP follows. It compares with the
            // end of the whole shared buffer, so the host IP counts as absent only when this
            // packet ends the buffer.
            m_dadVersion = ReadString();

            // The host IP is optional at the end of the packet.
            if (IsAtEnd())
                m_hostIp = string.Empty;
            else
                m_hostIp = ReadString();
        }
    }
}
