using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server;
using Zalmevik.Server.Interface;

namespace Zalmevik.Proxy.NetIO
{
	/// <summary>
	/// Accumulates text from a stream and matches it against patterns. Text left after a match
	/// stays buffered only when truncate is false.
	/// </summary>
	public class Expector2
	{
		#region Public methods

		/// <summary>
		///     Gets or sets the buffer limit.
		/// </summary>
		public int BufferLimit { get; set; }

		/// <summary>
		///     Gets the After buffer.
		/// </summary>
		/// <value>The After buffer.</value>
		public string After
		{
			get { return m_after; }
		}

		/// <summary>
		///     Gets the Before buffer.
		/// </summary>
		/// <value>The Before buffer.</value>
		public string Before
		{
			get { return m_before; }
		}

		/// <summary>
		///     Gets the matched text.
		/// </summary>
		/// <value>The matched text.</value>
		public string Match
		{
			get { return m_match; }
		}

		/// <summary>
		///     Sets the logger
		/// </summary>
		public Action<string> Logger
		{
			set { m_log = value; }
		}

		/// <summary>
		///     Gets local overall timeout setting.
		/// </summary>
		private static TimeSpan DefaultTimeout
		{
			get
			{
				// The setting is parsed as a TimeSpan string; an empty or unparsable value falls
				// back to 55 seconds.
				var configStr = Settings.GetString("CPS.Expect.DefaultTimeout", "");
				if (!string.IsNullOrWhiteSpace(configStr))
				{
					TimeSpan timeoutConfig;
					if (TimeSpan.TryParse(configStr, out timeoutConfig))
					{
						return timeoutConfig;
					}
				}
				// 55 seconds, default to be slightly less than SSH/TSC and hope negotiation/file xfx finishes in time.
				return TimeSpan.FromSeconds(55);
			}
		}

		/// <summary>
		/// Cap on buffered characters while waiting; 1048576 is about one million characters before
		/// ExpectOutOfMemoryException.
		/// </summary>
		private static int MemoryLength => Settings.GetInt("CPS.Expect.Output.MemoryLength", 1048576);

		/// <summary>
		///     Create a Expector2
		/// </summary>
		/// <param name="s">the Stream</param>
		/// <param name="log">the log action</param>
		public Expector2(Stream s, Action<string> log)
		{
			m_log = log;
			m_stream = s;
			m_bufferLength = minBufferLen;
			m_buffer = new StringBuilder(m_bufferLength);
			Zalmevik.Garratia.Log.Trace("Stream buffer length is set to {0}", m_bufferLength);
		}

		public int Expect(Regex[] exprs)
		{
			return Expect(exprs, true);
		}

		/// <summary>
		/// Buffer contents go into exceptions only under both debug flags, otherwise "(N/A)".
		/// </summary>
		private string Output => ServerProxy.DebugBuild && ServerProxy.NotYet ? m_buffer.ToString() : "(N/A)";

		/// <summary>
		///     Read until pipe has something to match
		/// </summary>
		/// <param name="exprs">the regular expression patterns to look for in the stream</param>
		/// <param name="truncate">whether or not to remove the found pattern out of the stream after find</param>
		/// <returns>the index number into exprs which identifies which pattern was found</returns>
		public int Expect(Regex[] exprs, bool truncate, int readTimeout, DateTime expiryTime)
		{
			Match m = null;
			int i = 0;
			string matchBuffer = null;
			// Deferred query; it is re-evaluated each time it is joined or turned into an array.
			var exprStrings = exprs.Select(x => x.ToString());
			do
			{
				//First pass through here is our chance to find the prompts just in case
				//the data has already been received at this time.

				if (m_buffer.Length > 0)
				{
					matchBuffer = m_buffer.ToString();
					// Patterns are tried in array order and the first match wins, so callers rank
					// them by placing them earlier.
					for (i = 0; i < exprs.Length; ++i)
					{
						LogDev("Matching: " + exprs[i] + " to " + matchBuffer.Replace('\0', '0') + "|");
						m = exprs[i].Match(matchBuffer);
						if (m.Success)
						{
							LogDev(string.Format("Matched: {0} to {1}", exprs[i], m.Value));
							goto exitLoop; // I feel like a heel, but I'm using goto.
						}
						// Check to see if we match if we get rid of any special characters.
						// The approach we are working on is to allow prior to the match pattern
						// any special characters proceeded immediately from a backspace.
						// So we will search and remove these mentions in the buffer, then continue.
						if (matchBuffer.Contains(" \b"))
						{
							matchBuffer = matchBuffer.Replace(" \b", null);
							m = exprs[i].Match(matchBuffer);
							if (m.Success)
							{
								Zalmevik.Garratia.Log.Trace("Matched after ignored special chars");
								goto exitLoop; // It's even worse that I used two goto statements then.
							}
						}
					}
				}

				// None of our expressions matched the text in the buffer, let's read some more text. 
				int readSize = m_bufferLength;
				var buf = new byte[readSize];
				try
				{
					var timeLeft = expiryTime - DateTime.UtcNow;
					// The deadline is checked before each read, so buffered text is always matched
					// once even if the time has already passed.
					if (timeLeft <= TimeSpan.Zero)
					{
						Log("Overall timeout while waiting for text pattern");
						LogDev("Text pattern to be matched but timed out: " + string.Join("  ", exprStrings));
						LogDev("Last message was: " + m_buffer.ToString());
						throw new ExpectTimeOutException(exprStrings.ToArray(), Output);
					}
					// Each read waits for the shorter of the per-read timeout and the time left.
					// Example: readTimeout 10000 with 3000 ms left gives 3000.
					m_stream.ReadTimeout = Math.Min(readTimeout, (int) timeLeft.TotalMilliseconds);
					var n = m_stream.Read(buf, 0, readSize);
					if (n == 0)
					{
						// A zero-byte read means the stream is closed, and that is reported
						// separately from a timeout.
						throw new EndOfStreamException();
					}
					m_buffer.Append(Encoding.ASCII.GetString(buf, 0, n));
					if (m_buffer.Length > MemoryLength)
					{
						Log("Generating too much output while waiting for text pattern");
						LogDev("Fail to match for pattern: " + string.Join("  ", exprStrings));
						LogDev("Last message was: " + m_buffer.ToString());
						// The buffer is cleared before throwing, so the next Expect starts empty
						// instead of failing again at once.
						m_buffer.Length = 0;
						throw new ExpectOutOfMemoryException(exprStrings.ToArray(), Output);
					}
				}
				catch (TimeoutException tie)
				{
					Log("Timeout while waiting for text pattern");
					LogDev("Text pattern to be matched but timed out: " + string.Join("  ", exprStrings));
					LogDev("Last message was: " + m_buffer.ToString());
					throw new ExpectTimeOutException(exprStrings.ToArray(), Output, tie);
				}
			} while (true); // Shouldn't get here anyway
			exitLoop:
			// Break the Match up, go through the text in the pipe, take out the
			// part we are going to return matchBuffer[m_match.Index...m_match.Index + m_match.Length-1]
			// and move the rest of the characters up.  Some are outside the match
			// (before match) so make a copy.
			m_before = matchBuffer.Substring(0, m.Index);
			m_after = matchBuffer.Substring(m.Index + m.Length);
			m_match = m.Value;
			
			// Finally, empty the buffer.

			LogDev("Read: " + matchBuffer);
			// The buffer is always cleared; with truncate true the text after the match is lost.
			m_buffer.Length = 0;

			if (!truncate)
			{
				m_buffer.Append(m_after);
			}

			return i;
		}

		public int Expect(Regex[] exprs, bool truncate, int readTimeout, int overallTimeout)
		{
			DateTime expiryTime;
			// Zero or a negative value means no caller limit: the operation expiry is used when
			// the operation can be cancelled, otherwise now plus DefaultTimeout.
			if (overallTimeout <= 0)
			{
				// The overall expiring time will be decreased after each attempt to read stream.
				if (ProxyOperationContext.Current.CancellationToken.CanBeCanceled)
				{
					// Use operation level overall timeout if provided.
					expiryTime = ProxyOperationContext.Current.ExpiryTime;
				}
				else
				{
					// Use local overall timeout if none provided by operation or caller.
					expiryTime = DateTime.UtcNow + DefaultTimeout;
				}
			}
			else
			{
				// Local overall timeout while the caller forces stricter requirement.
				expiryTime = DateTime.UtcNow + TimeSpan.FromMilliseconds(overallTimeout);
			}
			return Expect(exprs, truncate, readTimeout, expiryTime);
		}

		public int Expect(Regex[] exprs, bool truncate, int readTimeout)
		{
			return Expect(exprs, truncate, readTimeout, 0);
		}

		public int Expect(Regex[] exprs, bool truncate)
		{
			// Default per-read timeout is 10000 ms.
			return Expect(exprs, truncate, 10000);
		}

		public int ExpectOrNothing(Regex[] exprs, int patternWaitTime)
		{
			// Sleeps the full wait before checking; Length is read from the stream and depends on
			// what that stream reports.
			Thread.Sleep(patternWaitTime);
			// -1 tells the caller nothing arrived, which the pattern indexes 0 and up can never
			// be.
			if (m_stream.Length == 0) {
				return -1;
			}
			return Expect(exprs, true);
		}

		#endregion

		#region Private methods

		private void Log(string m)
		{
			m_log?.Invoke(m);
		}

		/// <summary>
		///     Log with more detail, mostly output, only when allowed.
		/// </summary>
		/// <param name="m"></param>
		private void LogDev(string m)
		{
			// Detailed output, which can include raw shell text, is logged only when both debug
			// flags are on.
			if (m_log == null || !ServerProxy.DebugBuild || !ServerProxy.NotYet)
			{
				return;
			}
			m_log(m);
		}

		#endregion

		#region Private fields

		/// <summary>
		///     The buffer
		/// </summary>
		private StringBuilder m_buffer;

		/// <summary>
		///     The stream
		/// </summary>
		private Stream m_stream;

		/// <summary>
		///     What the After part of the buffer
		/// </summary>
		private string m_after;

		/// <summary>
		///     What the Before part of the buffer
		/// </summary>
		private string m_before;

		/// <summary>
		///     What the matched buffer
		/// </summary>
		private string m_match;

		private Action<string> m_log;

		private const int maxBufferLen = 100000;
		private const int minBufferLen = 1000;

		/// <summary>
		///     The buffer length.
		/// </summary>
		private int m_bufferLength;

		#endregion

		#region Registry strings

		/// <summary>
		///     Registry key where we put our configs.
		/// </summary>
		private const string REG_KEY = "Common";

		/// <summary>
		///     Registry value key for stream buffer length for performance tweaking
		/// </summary>
		private const string REG_VAL_STREAMBUFFERSIZE = "StreamBufferSize";

		#endregion
	}
}
