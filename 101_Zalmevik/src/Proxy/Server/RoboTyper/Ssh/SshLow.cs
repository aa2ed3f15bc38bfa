using System;
using System.Text;
using System.Text.RegularExpressions;
using Zalmevik.Proxy.NetIO;
using Zalmevik.Proxy.NetIO.Ssh;
using Zalmevik.Server.Interface;
using Granados.SSHC;
using Connection = Zalmevik.Proxy.NetIO.Ssh.Connection;

namespace Zalmevik.Proxy.Server.RoboTyper.Ssh
{
	/// <summary>
	/// Shell over one SSH channel. All received text goes through one Expector2, so every Expect
	/// call and every eaten echo consumes from the same buffer in order.
	/// </summary>
	public class SshLow : ILowShell
	{
		#region Public methods

		/// <summary>
		///     Constructor for the SshLow class
		/// </summary>
		/// <param name="host">the name or IP address of the host</param>
		/// <param name="user">the username to connect the host</param>
		/// <param name="pass">the password of the user to logon the host</param>
		/// <param name="port">the port number</param>
		/// <param name="logHook">the output function</param>
		public SshLow(string host, string user, string pass, int port, Action<string> logHook)
		{
			m_logHook = logHook;
			m_connection = new Connection(host, user, pass, port);
			// The handler is created before the shell is opened because OpenShell takes it, and
			// the expector reads from the handler's stream.
			m_handler = new ShellChannelHandler(10000, null);
			m_channel = m_connection.SshConnection.OpenShell(m_handler);
			m_expector = new Expector2(m_handler.Stream, logHook);
		}

		/// <summary>
		///     Close the channel and the connection
		/// </summary>
		public void Close()
		{
			m_closed = true;
			m_channel.Close();
			m_connection.Close();
		}

		/// <summary>
		///     Send a message (and eat it)
		/// </summary>
		/// <param name="message">the message</param>
		/// <param name="eatit">true or false</param>
		public void Send(string message, bool eatit)
		{
			// Non-ASCII characters are replaced during ASCII encoding, so the bytes sent can
			// differ from the text used to build the echo pattern below.
			var buffer = Encoding.ASCII.GetBytes(message);
			m_channel.Transmit(buffer);
			if (eatit)
			{
				// We're going to elect to ignore any special characters
				// that may be in the message.  First pass through and prepad them
				// with a \ to escape them.
				var from = 0;
				int i;
				// Each special character gets a backslash so the echoed command is matched
				// literally; from skips past the inserted backslash and the character, so "a$b"
				// becomes "a\$b".
				while ((i = message.IndexOfAny(specials, from)) > -1)
				{
					message = message.Insert(i, "\\");
					from = i + 2;
					if (from >= message.Length)
					{
						break;
					}
				}
				// Done after escaping, so the added backslashes here are not doubled. The echoed
				// carriage return may come back after spaces and backspaces, so "ls\r" matches "ls
				// \b\b\r".
				message = message.Replace("\r", @"\s*\u0008*\r");
				// Runs with truncate false, so text after the echo stays buffered for the next
				// Expect.
				m_expector.Expect(new[]
				{
					new Regex(message)
				}, false);
			}
		}

		/// <summary>
		///     Expect a list of regular expressions
		/// </summary>
		/// <param name="exprs">the expressions</param>
		/// <param name="truncate">truncate or not</param>
		/// <param name="readTimeout">the read timeout</param>
		/// <returns>the resulting index of the matched pattern</returns>
		public IExpectReply Expect(Regex[] exprs, bool truncate, int readTimeout)
		{
			// An overall timeout of 0 lets Expector2 choose the operation expiry or its default.
			return Expect(exprs, truncate, readTimeout, 0);
		}

		/// <summary>
		///     Expect a list of regular expressions
		/// </summary>
		/// <param name="exprs">the expressions</param>
		/// <param name="truncate">truncate or not</param>
		/// <param name="readTimeout">the read timeout</param>
		/// <param name="overallTimeout">Overall timeout across all read attempts.</param>
		/// <returns>the resulting index of the matched pattern</returns>
		public IExpectReply Expect(Regex[] exprs, bool truncate, int readTimeout, int overallTimeout)
		{
			var wind = m_expector.Expect(exprs, truncate, readTimeout, overallTimeout);
			// The reply reads Before, After and Match from the shared expector, so those values
			// change once another Expect runs.
			return new SshExpectReply(m_expector, wind);
		}

		/// <summary>
		///     ILowShell inherits from IDisposable, so it must implement the Dispose method.
		/// </summary>
		public void Dispose()
		{
			// Closes the channel and connection unless Close was already called, then disposes
			// the handler.
			if (!m_closed)
			{
				Close();
			}
			m_handler?.Dispose();
		}

		#endregion

		#region Private fields

		private static readonly char[] specials = new char[]
			{'$', '^', '{', '[', '(', '|', ')', '*', '+', '?', ']', '}', '\\'};

		#endregion

		#region Private fields

		/// <summary>
		///     The handler
		/// </summary>
		private readonly ShellChannelHandler m_handler;

		/// <summary>
		///     The channel
		/// </summary>
		private readonly SSHChannel m_channel;

		/// <summary>
		///     The connection
		/// </summary>
		private readonly Connection m_connection;

		/// <summary>
		///     The logger
		/// </summary>
		private readonly Action<string> m_logHook;

		/// <summary>
		///     The expector
		/// </summary>
		private readonly Expector2 m_expector;

		/// <summary>
		///     Whether Close has been called
		/// </summary>
		private bool m_closed;

		#endregion
	}
}
