using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Properties;

using Zalmevik.Util;

using System.Threading;

namespace Zalmevik.NetIO
{
	/// <summary>
	/// The Expector class waits for expected patterns to appear in the stream and provides 
	/// a number of ways to determine what option matched.
	/// </summary>
	/// <overview>
	/// To use the expector, first find a stream.  This can be any stream (FileStream object,
	/// NetworkStream object, MemoryStream object, etc).  Then create an Expector from that stream
	/// and use the .Expect() method to wait for a pattern.
	/// </overview>
	/// <example>
	/// <code>
	/// byte[] buff = new byte[1024];
	/// Boolean done = false;
	/// FileStream stream = File.Open("Example.txt", FileMode.Open);
	/// Expector expector = new Expector(stream, Console.Out);
	/// Regex expect = new Regex("StreamedContent", RegexOptions.IgnoreCase);
	/// 
	/// while (!done)
	/// {
	///		// <c>expector.Expect()</c> will throw an exception if no match is found, ``done'' only becomes true when 
	///		// a match is found
	///		try
	///		{
	///			expector.Expect(new Regex[] {expect});
	///			Console.WriteLine("Match: File contains text {0}.", expect);
	///			done = true;
	///		}
	///		catch  (Exception)
	///		{
	///			System.Threading.Thread.Sleep(1000);
	///			Console.WriteLine("No match: Waiting for text to be added.");
	///		}
	/// }       
	/// </code>
	/// </example>
	public class Expector
	{
		private StringBuilder m_buffer;
		private Stream m_stream;

		private String m_before;
		private String m_after;
		private String m_match;

		private TextWriter m_log = null;

        //IBM AIX 6.1 Telnet Client do not buffer the characters until gets '\n'.
        private const int maxBufferLen = 100000;
        private const int minBufferLen = 1000;

        /// <summary>
        /// Buffer limit which interrupt connection once the buffer size is bigger than it.
        /// </summary>
        public int BufferLimit { set; get; }

        /// <summary>
        /// Registry key for store the buffer size of the expect read length.
        /// </summary>
        private const string REG_KEY = "Common";
        
        /// <summary>
        /// Registery key for store the buffer size
        /// </summary>
        private const string REG_VAL_STREAMBUFFERSIZE = "StreamBufferSize";

        private int m_bufferLength;

		/// <summary>
		/// This method probably should be outlawed... it's not clear what should 
		/// be the first character you'll see after a match, so you won't know whether to 
		/// use . or Bel in the formatting string.  Also, it could contain the first character
		/// of a subsequent match
		/// </summary>
		public String After
		{ get { return m_after; } }

		public String Before { get {return m_before; } }

		public String Match
		{ get { return m_match; } }

		/// <summary>
		/// Create an Expector object for a given stream.  (By default, the stream is set to trunkate the buffer, 
		/// so any data not explicitly matched by the patterns given in the Expect method will be discarded.)
		/// </summary>
		/// <param name="s">The Stream object to expect on.</param>
		public Expector(Stream s, TextWriter log)
		{
			m_log=log;
			m_stream = s;

			// The registry value is clamped to 1000..100000 characters below. It sets both the
			// StringBuilder capacity and the size of each read. For example, a stored 50 becomes
			// 1000 and a stored 500000 becomes 100000.
			int bufferSize = RegistryReader.GetUserInt(REG_KEY, REG_VAL_STREAMBUFFERSIZE, false, minBufferLen);

			if (minBufferLen > bufferSize)
			{
                m_bufferLength = minBufferLen;
			}
			else if (bufferSize > maxBufferLen)
			{
				m_bufferLength = maxBufferLen;
			}
			else
			{
				m_bufferLength = bufferSize;
			}

			// The buffer holds text that has been read but not yet consumed by a match. It
			// persists across Expect calls, so leftovers from an earlier call are matched before
			// the stream is read again.
			m_buffer = new StringBuilder(m_bufferLength);

            Log.Trace("Stream buffer length is set to {0}", m_bufferLength);
		}

		/// <summary>
		/// Look for a pattern, discarding any reply read from the stream.
		/// </summary>
		/// <param name="exprs">Array of possible matches</param>
		/// <returns>integer specifying the index of the match in expr.</returns>
		public int Expect(params Regex[] exprs)
		{
			return Expect(exprs, true);
		}

		/// <summary>
		/// This is the primary mechanism for pattern matching in the Expector class.  Give it a list of possible patterns, 
		/// and it returns an integer specifying which of the patterns matched.  (Remember to handle stream errors by wrapping the
		/// call in a try...catch block).
		/// </summary>
		/// <param name="exprs">Array of possible matches</param>
		/// <param name="truncate">If True, removes anything read from the stream before the content
		/// specified in the Match pattern</param>
		/// <returns></returns>
		public int Expect(Regex[] exprs, Boolean truncate)
		{
			// Only this method's setup is shown here.
			Match returnMatch = null;
			int returnIndex = 0;

            string content = null;

			while (true)
			{
                // A fresh byte array is allocated on every pass, sized to the clamped buffer
                // length.
                int length = m_bufferLength;
                byte[] buff = new byte[length];

				//check to see whether any of the previously trimmed data matches a 
				// pattern
				if (m_buffer.Length > 0)
				{					
                    content = m_buffer.ToString();
					returnIndex = 0;
					// Patterns are tried in array order, and the first success wins. A caller that
					// lists a broad pattern before a narrow one will always get the broad one's
					// index.
					for (returnIndex = 0; returnIndex < exprs.Length; returnIndex++)
					{
                        Log.Verbose("Matching: " + exprs[returnIndex] + " to " + content.Replace('\0', '0'));

                        returnMatch = exprs[returnIndex].Match(content);
						if (returnMatch.Success)
						{
                            Log.Verbose("Matched: {0} to {1}", exprs[returnIndex], returnMatch.Value);
							break;
						}
                        else if (content.Contains(" \u0008"))
                        {
                            // Some special characters may be ignored in output when passing backspace character.
                            content = content.Replace(" \u0008", null);
                            returnMatch = exprs[returnIndex].Match(content);
                            if (returnMatch.Success)
                            {
                                Log.Trace("Matched after ignored special chars");
                                break;
                            }
                        }
					}

					//send m_match to user...  eat the rest.
					if (returnMatch != null && returnMatch.Success == true)
					{
						break;
					}
				}
				
				try
				{
					// A zero-byte read means the stream has ended. It is turned into
					// EndOfStreamException so the loop cannot spin forever on an empty stream.
					int nRead = m_stream.Read(buff,0,length);
					if (nRead == 0)
					{
						throw new EndOfStreamException();
					}

					// Bytes are decoded as ASCII, so any byte above 0x7F becomes '?'. Patterns
					// must not rely on non-ASCII output.
					m_buffer.Append(Encoding.ASCII.GetString(buff, 0, nRead));

					// A BufferLimit of 0 or less disables the check. When it is positive, the
					// limit counts the accumulated unmatched text, not the size of a single read.
					if (BufferLimit > 0 && m_buffer.Length > BufferLimit)
					{
						throw new ZalmevikException(string.Format(Resources.ERROR_SHELL_BUFFER_LIMIT_EXCEEDED, BufferLimit));
					}

				}
				catch (TimeoutException)
				{
					// Only TimeoutException is logged with the pending patterns and buffer before
					// being rethrown. End of stream and the buffer-limit error propagate without
					// this log.
					m_log.WriteLine("Timeout while waiting for text that matches:");
					foreach (Regex expr in exprs)
					{
						m_log.WriteLine("  " + expr.ToString());
					}

					m_log.WriteLine("Last message was:");
					m_log.WriteLine("  " + m_buffer.ToString());

					throw;
				}
			}

			//
			// Fill in the after and before
			//
            m_before = content.Substring(0, returnMatch.Index);
            m_after = content.Substring(returnMatch.Index + returnMatch.Length);
			m_match = returnMatch.Value;

			m_log.WriteLine("Read: " + content);

            // Clear the register data.
			m_buffer.Length = 0;
            
            // With truncate false, the text after the match is put back so the next Expect sees
            // it. With truncate true, everything after the match is discarded.
            if (!truncate)
			{
				m_buffer.Append(m_after);
			}

			return returnIndex;
			}

		/// <summary>
		/// Returns -1 when nothing has arrived after the wait; otherwise it returns the index from
		/// Expect. This relies on the stream supporting Length.
		/// </summary>
		public int ExpectOrNothing(Regex[] exprs, int patternWaitTime)
		{
			// Some system may do not prompt for password at all .
			Thread.Sleep(patternWaitTime);
			if (m_stream.Length != 0)
			{
				return Expect(exprs);
			}
			return -1;
		}
	}
}
