/*
 * Reports a session's new window size: a GUID, a timestamp, and four 4-byte integers for width,
 * height, pixel width and pixel height. The layout is fixed at 16 + 8 + 4 × 4 = 40 bytes, and
 * Deserialize reads it back in the same order Serialize writes it.
 */
using System;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Request for window size change.
    /// </summary>
    public class WindowSizePacket : Packet
    {
        protected Guid m_guid;
        protected DateTime m_timestamp;
        protected int m_width;
        protected int m_height;
        protected int m_pixelWidth;
        protected int m_pixelHeight;

        public Guid Guid
        {
            get
            {
                return m_guid;
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
        }

        public int Width
        {
            get
            {
                return m_width;
            }
        }

        public int Height
        {
            get
            {
                return m_height;
            }
        }

        public int PixelWidth
        {
            get
            {
                return m_pixelWidth;
            }
        }

        public int PixelHeight
        {
            get
            {
                return m_pixelHeight;
            }
        }

        public WindowSizePacket()
        {
        }

        /// <summary>
        /// None of the four sizes is range-checked, so zero or negative values pass through as
        /// given.
        /// </summary>
        public WindowSizePacket(Guid guid, DateTime timestamp, int width, int height, int pixelWidth, int pixelHeight)
        {
            m_guid = guid;
            m_timestamp = timestamp;
            m_width = width;
            m_height = height;
            m_pixelWidth = pixelWidth;
            m_pixelHeight = pixelHeight;
        }

        public override byte[] Serialize()
        {
            WriteGuid(m_guid);
            WriteTimestamp(m_timestamp);
            // Each size is written big-endian, so a width of 80 appears as 00 00 00 50.
            WriteInteger(m_width);
            WriteInteger(m_height);
            WriteInteger(m_pixelWidth);
            WriteInteger(m_pixelHeight);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            m_guid = ReadGuid();
            // If fewer than 40 bytes follow ptr, the first field that does not fit throws
            // CorruptedPacketException.
            m_timestamp = ReadTimestamp();
            m_width = ReadInteger();
            m_height = ReadInteger();
            m_pixelWidth = ReadInteger();
            m_pixelHeight = ReadInteger();
        }
    }
}
