/*
 * Reads binary fields from a wrapped stream through a BinaryReader, converting 16-, 32- and 64-bit
 * integers from big-endian network order to host order when the constructor flag is set. Strings,
 * byte arrays and the indexed Read overload take a 32-bit length prefix through GetInt32, so the
 * prefix follows the same byte-order setting. The BinaryReader and the direct stream calls in
 * GetRemainingBytes, IsAtEnd, Seek and Position share one stream position, so each read moves the
 * start of the next.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

namespace Zalmevik.Garratia
{
    public class StreamReader
    {
        private Stream m_stream;
        private BinaryReader m_br;
        /// <summary>
        /// When true, the multi-byte integer readers swap byte order; GetByte and the byte-array
        /// readers return bytes unchanged.
        /// </summary>
        private bool m_networkOrder;

        public StreamReader(Stream stream, bool networkOrder)
        {
            m_stream = stream;
            m_br = new BinaryReader( m_stream );
            m_networkOrder = networkOrder;
        }

        public int GetInt32()
        {
            int iBuffer = m_br.ReadInt32();
            if (!m_networkOrder)
                return iBuffer;

            // BinaryReader reads little-endian, so on a little-endian host the bytes 00 00 01 00
            // first give 65536 and this swap turns them into 256.
            return IPAddress.NetworkToHostOrder( iBuffer );
        }

        public short GetInt16()
        {
            short iBuffer = m_br.ReadInt16();
            if (!m_networkOrder)
                return iBuffer;

            return IPAddress.NetworkToHostOrder( iBuffer );
        }

        public String GetString()
        {
            int iCb = GetInt32();
            byte[] buff = m_br.ReadBytes(iCb);
            return Encoding.UTF8.GetString(buff);
        }

        public byte[] GetBytes()
        {
            int iCb = GetInt32();
            return m_br.ReadBytes(iCb);
        }

        public byte GetByte()
        {
            return m_br.ReadByte();
        }

        public byte[] GetCompressedBytes()
        {
            int iCb = GetInt32();
            return m_br.ReadBytes(iCb);
        }

        public byte[] GetRawBytes(int len)
        {
            return m_br.ReadBytes(len);
        }

        public int Read( byte[] buffer, int index )
        {
            int iCb = GetInt32();
            int iRead = 0;
            do
            {
                // Loops because one Read may return fewer bytes than asked, and stops early once
                // the stream yields nothing.
                int iChunk = m_br.Read( buffer, index + iRead, iCb - iRead );
                if (iChunk <= 0)
                    break;
                iRead += iChunk;
            }
            while( iRead < iCb );

            return iCb;
        }

        public int Read(byte[] buffer, int index, int count)
        {
            return m_br.Read(buffer, index, count);
        }

        public byte[] GetRemainingBytes()
        {
            // Length minus Position counts the bytes not yet consumed, which needs a stream that
            // supports Length.
            int count = (int)(this.m_stream.Length - this.m_stream.Position);
            byte[] buff = new byte[count];
            this.m_stream.Read(buff, 0, count);
            return buff;
        }

        public Int64 GetInt64()
        {
            Int64 iBuffer = m_br.ReadInt64();
            if (!m_networkOrder)
                return iBuffer;

            return IPAddress.NetworkToHostOrder(iBuffer);
        }

        public bool IsAtEnd()
        {
            // Note that calling stream.readbyte has side effects IsAtEnd() shouldn't have.
            return (this.m_stream.Position >= this.m_stream.Length);
        }

        public void Seek(Int64 offset, SeekOrigin location)
        {
            this.m_stream.Seek(offset, location);
        }

        public Int64 Position
        {
            get { return this.m_stream.Position; }
        }

    }
}
