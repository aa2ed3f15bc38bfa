using System;
using System.Text;
using System.IO;

namespace Zalmevik.Garratia.RPC
{
	/// <summary>
	/// XDRPacket defines a data block using Sun XDR standard.
	/// </summary>
	public class XDRPacket
	{
		/// <summary>
		/// Every XDR item occupies a whole number of 4-byte words.
		/// </summary>
		protected const int SIZE_OF_WORD = 4; // 32 bits
		private MemoryStream m_bufferStream;

		/// <summary>
		/// Create an XDRPacket
		/// </summary>
		public XDRPacket()
		{
		}

		/// <summary>
		/// Create an XDRPacket from the given Memory Stream. 
		/// The given stream's current position will not be changed.
		/// </summary>
		/// <param name="stream">the stream where the packet is from</param>
		public XDRPacket(Stream stream) : this(stream, 0)
		{
		}

		/// <summary>
		/// Create an XDRPacket from the given Memory Stream, at the given offset. 
		/// The given stream's current position will not be changed.
		/// </summary>
		/// <param name="stream">the stream where the packet is from</param>
		/// <param name="position">the position to start from the stream</param>
		protected XDRPacket(Stream stream, long position)
		{
			m_bufferStream = new MemoryStream();
			// The source stream is moved to the given position and read to its end, so its
			// position does change. The copy is then rewound for reading.
			stream.Seek(position, SeekOrigin.Begin);
			long byteCount = stream.Length - stream.Position;
			while (byteCount > 0)
			{
				// Reads in chunks of at most int.MaxValue bytes, because array lengths are int.
				int length = int.MaxValue;
				if (byteCount < int.MaxValue)
				{
					length = (int) byteCount;
				}
				byte[] data = new byte[length];
				length = stream.Read(data, 0, length);
				if (length == 0)
				{
					break;
				}
				m_bufferStream.Write(data, 0, length);
				byteCount -= length;
			}
			m_bufferStream.Seek(0, SeekOrigin.Begin);
		}

		internal long Position
		{
			get { return m_bufferStream.Position; }
			set { m_bufferStream.Position = value; }
		}

		internal long Length
		{
			get { return m_bufferStream.Length; }
		}

		/// <summary>
		/// After a reset, the next Append starts a new empty buffer.
		/// </summary>
		internal void ResetBuffer()
		{
			if (m_bufferStream != null)
			{
				m_bufferStream.Close();
			}
			m_bufferStream = null;
		}

		internal void ValidateBuffer()
		{
			if (m_bufferStream == null)
			{
				m_bufferStream = new MemoryStream();
			}
		}

		internal void Append(int val)
		{
			ValidateBuffer();
			byte[] data = GetByteArrayFromInteger(val);
			m_bufferStream.Write(data, 0, data.Length);
		}

		internal void Append(byte[] bytes)
		{
			ValidateBuffer();
			if (bytes != null)
			{
				// First append the length of data
				Append(bytes.Length);
				// Then append the data
				m_bufferStream.Write(bytes, 0, bytes.Length);
				// Followed by alignment padding
				PadAlignment(bytes.Length, m_bufferStream);
			}
		}

		internal void Append(string val)
		{
			ValidateBuffer();
			// A null string or null array writes nothing at all, not even a zero length word. An
			// empty one writes only the length word 0.
			if (val != null)
			{
				byte[] data = Encoding.ASCII.GetBytes(val);
				// string is basically same as an opaque array and encoded as such.
				Append(data);
			}
		}

		internal void Append(RPCAuthType val)
		{
			ValidateBuffer();
			if (val != null)
			{
				// The auth type is written as-is through its own conversion, with no length prefix
				// added here.
				byte[] data = (byte[]) val;
				m_bufferStream.Write(data, 0, data.Length);
			}
		}

		internal void Append(MemoryStream stream)
		{
			ValidateBuffer();
			if (stream != null)
			{
				// Copies the whole stream regardless of its position and leaves the stream's
				// position unchanged.
				stream.WriteTo(m_bufferStream);
			}
		}

		internal int GetInteger()
		{
			byte[] data = new byte[SIZE_OF_WORD];
			int byteCount = m_bufferStream.Read(data, 0, SIZE_OF_WORD);
			if (byteCount != SIZE_OF_WORD)
			{
				throw new ApplicationException(
					string.Format("No data in XDRPacket.  {0} bytes read while {1} bytes were requested. ", byteCount, SIZE_OF_WORD));
			}
			return GetIntegerFromByteArray(data);
		}

		internal bool GetBoolean()
		{
			int val = GetInteger();
			// Any nonzero word is true, not just 1.
			return (val != 0);
		}

		internal string GetString()
		{
			byte[] data = GetOpaqueData();
			return Encoding.ASCII.GetString(data);
		}

		internal byte[] GetOpaqueData()
		{
			int dataLength = GetInteger();
			return GetOpaqueFixedLengthData(dataLength);
		}

		internal XDRPacket GetXDRPacket()
		{
			// The nested packet is its own copy starting at position 0. Reads from it do not
			// advance this packet.
			return new XDRPacket(new MemoryStream(GetOpaqueData()));
		}

		internal byte[] GetOpaqueFixedLengthData(int dataLength)
		{
			// The length is checked before the padding is counted, so a value that fits but whose
			// padding runs past the end fails at the read below instead.
			long remaining = m_bufferStream.Length - m_bufferStream.Position;
			if ((dataLength < 0) || (dataLength > remaining))
			{
				throw new ApplicationException(
					string.Format("No data in XDRPacket.  {0} bytes available while {1} bytes were requested. ", remaining, dataLength));
			}
			int fixedSize = GetDataAlignedSize(dataLength);
			byte[] completeVarData = new byte[fixedSize];
			// Reads the padding too, so the position stays on a word boundary; only the first
			// dataLength bytes are returned.
			int byteCount = m_bufferStream.Read(completeVarData, 0, fixedSize);
			if (byteCount != fixedSize)
			{
				throw new ApplicationException(
					string.Format("No data in XDRPacket.  {0} bytes read while {1} bytes were requested. ", byteCount, fixedSize));
			}
			byte[] data = new byte[dataLength];
			Array.Copy(completeVarData, 0, data, 0, dataLength);
			return data;
		}

		internal RPCAuthType GetAuthType()
		{
			int flavor = GetInteger();
			byte[] body = GetOpaqueData();
			return new RPCAuthType((RPCAuthType.AuthFlavor) flavor, body);
		}

		private int GetDataAlignedSize(int dataSize)
		{
			int alignedSize = 0;
			if (dataSize > 0)
			{
				// Power of 4 alignment means to pad the dataSize to the
				// next smallest integer value that is a multiple of 4.
				// Example: 
				//          alignment of 1   => 4
				//          alignment of 2   => 4
				//          alignment of 4   => 4
				//          alignment of 8   => 8
				//          alignment of 12  => 12
				//          alignment of 13  => 16
				alignedSize = ((dataSize - 1) / SIZE_OF_WORD + 1) * SIZE_OF_WORD;
			}
			return alignedSize;
		}

		/// <summary>
		/// Pad with X-Power-of-4 Alignment to 'byteLength' bytes on the specified stream
		/// </summary>
		/// <param name="byteLength">the number of bytes to align with</param>
		/// <param name="stream">the stream to write to</param>
		protected void PadAlignment(int byteLength, MemoryStream stream)
		{
			// For example, a length of 5 gives 5 % 4 = 1, so 3 zero bytes are written. A multiple
			// of 4 writes none.
			for (int i = (byteLength % SIZE_OF_WORD); (i > 0) && (i < SIZE_OF_WORD); i ++)
			{
				// X-Power-of-4 Alignment means that this object must start on a
				// 32-bit boundary.  If needed, fill with zeroes until the next
				// 32-bit boundary is reached.
				stream.WriteByte(0);
			}
		}

		/// <summary>
		/// For classes extending XDRPacket override this method to add more data to the packet.
		/// </summary>
		protected virtual void UpdateBuffer()
		{
			ValidateBuffer();
		}

		/// <summary>
		/// Converting a null packet gives null instead of an empty array.
		/// </summary>
		public static implicit operator byte[](XDRPacket packet)
		{
			byte[] data = null;
			if (packet != null)
			{
				packet.UpdateBuffer();
				data = packet.m_bufferStream.ToArray();
			}
			return data;
		}

		/// <summary>
		/// Convert the given integer value into XDR defined formatted byte array.
		/// </summary>
		/// <param name="val">the integer to convert</param>
		/// <returns>the byte array</returns>
		public static byte[] GetByteArrayFromInteger(int val)
		{
			byte[] intBytes = new byte[SIZE_OF_WORD];
			for (int ii = SIZE_OF_WORD; ii > 0; ii--)
			{
				// Bit shift that brings the current byte to the lowest position
				int bufIdx = ((ii - 1) << 3);
				// Mask to get the most significant bytes
				byte intByte = (byte)(val >> bufIdx);
				// The byte array is populated such that the most significant bytes are in
				// the 0 position thru the least significant bytes in len -1.
				intBytes[SIZE_OF_WORD - ii] = intByte;
			}
			return intBytes;
		}

		/// <summary>
		/// Convert the given XDR formatted byte array into the equivalant integer value.
		/// </summary>
		/// <param name="buffer">the byte array</param>
		/// <returns>the integer value</returns>
		public static int GetIntegerFromByteArray(byte[] buffer)
		{
			int val = 0;
			for (int idx = 0; idx < SIZE_OF_WORD; idx ++)
			{
				// Check to ensure that the byte array contains the expected byte
				if (buffer.Length > idx)
				{
					int bufIdx = ((SIZE_OF_WORD - idx - 1) << 3);
					val += buffer[idx] << bufIdx;
				}
			}
			return val;
		}
	}
}
