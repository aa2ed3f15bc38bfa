/*
 * Describes a connected collector: a sequence number, host name, collector version and connection
 * count. Serialize logs each field verbosely and writes them in that order, and Deserialize must
 * read them back in the same order.
 */
using System;
using Zalmevik.Garratia;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Response with informations of collectors currently connected.
    /// </summary>
    public class CollectorInfoResponsePacket : Packet
    {
        protected Int64 m_sequenceNumber;
        protected string m_hostName;
        protected string m_collectorVersion;
        protected int m_connections;

        public CollectorInfoResponsePacket()
        {
        }

        public CollectorInfoResponsePacket(Int64 sequenceNumber, string hostName, string collectorVersion, int connections)
        {
            m_sequenceNumber = sequenceNumber;
            m_hostName = hostName;
            m_collectorVersion = collectorVersion;
            m_connections = connections;
        }

        /// <summary>
        /// Layout is an 8-byte sequence, two length-prefixed UTF-8 strings and a 4-byte count. For
        /// host "ab" and version "1" that is 8 + 6 + 5 + 4 = 23 bytes. Both strings must be
        /// non-null.
        /// </summary>
        public override byte[] Serialize()
        {
            Log.Verbose("- Sequence: {0}", m_sequenceNumber);
            Log.Verbose("- Hostname: {0}", m_hostName);
            Log.Verbose("- Collector version: {0}", m_collectorVersion);
            Log.Verbose("- Number of connections: {0}", m_connections);

            WriteInteger64(m_sequenceNumber);
            WriteString(m_hostName);
            WriteString(m_collectorVersion);
            WriteInteger(m_connections);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_sequenceNumber = ReadInteger64();
            m_hostName = ReadString();
            m_collectorVersion = ReadString();
            m_connections = ReadInteger();
        }
    }
}
