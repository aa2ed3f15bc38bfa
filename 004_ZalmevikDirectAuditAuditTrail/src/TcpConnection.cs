using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A TCP connection to the DirectAudit agent's audit trail port (client side here, server side in
    /// the agent): writes are buffered until WriteFlush, values go little-endian, strings with a
    /// length prefix (UTF-8), times as DateTime.ToBinary.
    /// </summary>
    public class TcpConnection : IDisposable
    {
        private readonly TcpClient m_client;
        private readonly BinaryReader m_reader;
        private readonly BinaryWriter m_writer;

        public TcpConnection(TcpClient client)
        {
            m_client = client;
            NetworkStream stream = client.GetStream();
            m_reader = new BinaryReader(stream, Encoding.UTF8);
            m_writer = new BinaryWriter(new BufferedStream(stream), Encoding.UTF8);
        }

        public void Write(byte value) { m_writer.Write(value); }
        public void Write(bool value) { m_writer.Write(value); }
        public void Write(int value) { m_writer.Write(value); }
        public void Write(long value) { m_writer.Write(value); }
        public void Write(DateTime value) { m_writer.Write(value.ToBinary()); }
        public void Write(string value) { m_writer.Write(value ?? string.Empty); }

        public void WriteFlush()
        {
            m_writer.Flush();
        }

        public byte ReadByte() { return m_reader.ReadByte(); }
        public bool ReadBool() { return m_reader.ReadBoolean(); }
        public int ReadInt() { return m_reader.ReadInt32(); }
        public long ReadLong() { return m_reader.ReadInt64(); }
        public DateTime ReadDateTime() { return DateTime.FromBinary(m_reader.ReadInt64()); }
        public string ReadString() { return m_reader.ReadString(); }

        public void Dispose()
        {
            m_client.Close();
        }
    }
}
