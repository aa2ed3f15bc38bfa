using System;
using System.Threading;

using Granados;
using Granados.SSHC;
using Zalmevik.Util;
using Zalmevik.Garratia;
using Zalmevik.Proxy;

namespace Zalmevik.Proxy.NetIO.Ssh
{
	//------------------------------------------------------------
	//	Handlers for channel and connection
	//------------------------------------------------------------

	internal class ShellChannelHandler : ISSHChannelEventReceiver, IDisposable
	{
		private TerminalCallback m_terminalCallback;
		private SSHChannel m_channel;
		private AsyncStream m_stream;
		private AsyncStream m_extendedStream;
		/// <summary>
		/// Both events are manual reset, so once set every later wait returns at once.
		/// </summary>
		private EventWaitHandle m_ready = new EventWaitHandle(false, EventResetMode.ManualReset);
		private EventWaitHandle m_closed = new EventWaitHandle(false, EventResetMode.ManualReset);
		private int m_status;

		internal ShellChannelHandler(TerminalCallback callback)
		{
			m_stream = new AsyncStream();
			m_terminalCallback = callback;

			m_extendedStream = new AsyncStream();
		}

		internal ShellChannelHandler(int timeout, TerminalCallback callback)
		{
			m_stream = new AsyncStream(timeout);
			m_terminalCallback = callback;

			m_extendedStream = new AsyncStream(timeout);
		}

		public void WaitReady(int to)
		{
			// The result of the wait is ignored, so a timeout gives no error and the caller
			// carries on.
			m_ready.WaitOne(to, false);
		}

		public void WaitClosed(int to)
		{
			m_closed.WaitOne(to, false);
		}

		public AsyncStream Stream
		{
			get { return m_stream; }
		}

		public AsyncStream ExtendedStream
		{
			get { return m_extendedStream; }
		}

		//--------------------------------------------------------
		//	ISSHChannelEventReceiver
		//
		public void Connect(SSHChannel ch)
		{
			m_channel = ch;
		}

		public void OnChannelCreated(SSHChannel channel)
		{
			m_channel = channel;
		}

		public void OnData(byte[] data, int offset, int length)
		{
			Log.Trace("Incoming data...\n" + System.Text.Encoding.ASCII.GetString(data, offset, length));

			// Data goes to the stream read by the expector before the terminal callback sees it,
			// so a slow callback does not hold up parsing.
			m_stream.Write(data, offset, length);
			if (m_terminalCallback != null)
			{
				m_terminalCallback(m_channel, System.Text.Encoding.ASCII.GetString(data, offset, length));
			}
		}

		//--------------------------------------------------------
		//	ISSHChannelEventReceiver
		//
		public void OnChannelClosed()
		{
			Log.Information("Channel closed");

			m_closed.Set();
			// Setting EOF on both streams wakes any reader blocked on the channel that has closed.
			m_stream.SetEof();
			m_extendedStream.SetEof();
		}

		public void OnChannelEOF()
		{
			Log.Information("Channel EOF");

			m_stream.SetEof();
			m_extendedStream.SetEof();
		}

		public void OnExtendedData(int type, byte[] data)
		{
			Log.Information("EXTENDED DATA: " + System.Text.Encoding.ASCII.GetString(data));

			// Standard error data is kept apart from the main stream, so it never reaches prompt
			// matching.
			m_extendedStream.Write(data, 0, data.Length);
		}

		public void OnChannelReady()
		{
			m_ready.Set();
		}

		public void OnChannelError(Exception error, string msg)
		{
			Log.Information("Channel ERROR: " + msg);
		}

		public void OnMiscPacket(byte type, byte[] data, int offset, int length)
		{
			Log.Information("Misc: " + type);
		}

		/// <summary>
		/// Stores the remote exit status reported by the channel.
		/// </summary>
		public void OnExitStatus(int status)
		{
			m_status = status;
		}

		public void Dispose()
		{
			if (m_stream != null)
			{
				m_stream.Dispose();
			}

			if (m_extendedStream != null)
			{
				m_extendedStream.Dispose();
			}
		}
	};

	internal class ConnectionHandler : ISSHConnectionEventReceiver
	{
		System.Net.Sockets.Socket m_socket;

		internal ConnectionHandler(System.Net.Sockets.Socket s)
		{
			m_socket = s;
		}

		public void OnDebugMessage(bool always_display, byte[] msg)
		{
			Log.Trace("DEBUG: " + System.Text.Encoding.ASCII.GetString(msg));
		}

		public void OnIgnoreMessage(byte[] msg)
		{
			Log.Information("Ignore: " + System.Text.Encoding.ASCII.GetString(msg));
		}

		public void OnUnknownMessage(byte type, byte[] data)
		{
		}

		public void OnError(Exception error, string msg)
		{
			Log.Error("ERROR: " + msg);
		}

		public void OnConnectionClosed()
		{
			Log.Information("Connection closed");
		}

		public void OnAuthenticationPrompt(string[] prompts)
		{
			Log.Information("Auth Prompt " + (prompts.Length > 0 ? prompts[0] : "NULL"));
		}

		public PortForwardingCheckResult CheckPortForwardingRequest(string remote_host, int remote_port, string originator_ip, int originator_port)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void EstablishPortforwarding(ISSHChannelEventReceiver receiver, SSHChannel channel)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}


	//------------------------------------------------------------
	//	Shell
	//
	public class Shell : NetIOBase, IDisposable
	{
		private ShellChannelHandler m_handler;
		private SSHChannel m_channel;
		private Connection m_ownedConnection;


		#region "static methods"

		/// <summary>
		///  Easier way to create remote shell connections...
		/// </summary>
		public static NetIOBase MakeShell(string host, string user, string pass, int port)
		{
			var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
			socket.Connect(host, port);

			// The connection uses the given port and makes its own connection; the socket opened
			// above on the given port is not passed to it.
			var conn = new Connection(host, user, pass, port);
			// Timeout is 10 seconds, with no terminal callback.
			var shell = conn.OpenShell(10000 /* 10 secs */, null);
			shell.m_ownedConnection = conn;

			return shell;
		}

		#endregion

		internal Shell(Granados.SSHCV2.SSH2Connection connection, System.Action<string> log, int timeout, TerminalCallback callback) : this(connection, log, timeout, callback, null, null, null)
		{
		}

		internal Shell(Granados.SSHCV2.SSH2Connection connection, System.Action<string> log, int timeout, TerminalCallback callback, System.Collections.Generic.IEnumerable<string> commands, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> expectPatterns, string targetPrompt) : base(log, commands, expectPatterns, targetPrompt)
		{
			m_handler = new ShellChannelHandler(timeout, callback);
			m_channel = connection.OpenShell(m_handler);
			m_log("Shell started");

			// The expector reads from the handler's main stream, so prompt matching sees only
			// standard output.
			m_expect = new Expector2(m_handler.Stream, m_log);

			// One second pause before initialization so the remote shell can print its banner and
			// first prompt.
			System.Threading.Thread.Sleep(1000);

			try
			{
				Initialize();
			}
			catch (System.TimeoutException)
			{
				throw;
			}
		}

		internal override void DispatchMessage(string message)
		{
			DispatchMessage(message, true);
		}

		internal override void DispatchMessage(string message, bool showInLog)
		{
			if (showInLog)
			{
				Cfw.Log.Trace("Sending data...\n" + message);
			}

			// Text is sent as ASCII, so any character outside ASCII is replaced before it is sent.
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(message);
			m_channel.Transmit(bytes);
		}

		public void Close()
		{
			m_log("Closing shell");
			m_channel.Close();
			// Waits up to 10 seconds for the channel close callback, then returns whether or not
			// it came.
			m_handler.WaitClosed(10000);
		}

		public override void Dispose()
		{
			base.Dispose();

			if (m_handler != null)
			{
				m_handler.Dispose();
			}

			if (m_ownedConnection != null)
			{
				m_ownedConnection.Close();
				m_ownedConnection = null;
			}
		}
	}


	//------------------------------------------------------------
	//	Connection
	//

	public partial class Connection
	{
		private Granados.SSHCV2.SSH2Connection m_connection;
		private System.Action<string> m_log;
		System.Net.Sockets.Socket m_socket;
		ConnectionHandler m_handler;

		internal Granados.SSHCV2.SSH2Connection SshConnection
		{
			get { return m_connection; }
		}

		public System.Action<string> Log
		{
			get { return m_log; }
			set { m_log = value; }
		}

		int m_sshPort = 22;



		public Connection(string name, string user, string password, System.Action<string> log)
		{
			m_log = log;
			Connect(name, user, password, false);
		}

		public Connection(string name, string user, string password, int port = 22)
		{
			// A no-op logger so that calls to m_log never throw on null when no logger is given.
			m_log = s => { }; // default to a lambda that does nothing
			m_sshPort = port;
			Connect(name, user, password, false);
		}

		internal Connection(string name, string user, string password, System.Action<string> log, System.Net.Sockets.Socket socket, bool useGSS)
		{
			m_log = log;
			m_socket = socket;
			Connect(name, user, password, useGSS);
		}

		internal Connection(string name, string user, string password, System.Action<string> log, System.Net.Sockets.Socket socket, bool useGSS, int sshPort)
		{
			m_log = log;
			m_socket = socket;
			m_sshPort = sshPort;
			Connect(name, user, password, useGSS);
		}

		internal Connection(string name, string identityFile, string user, string passphrase, System.Action<string> log, System.Net.Sockets.Socket socket)
		{
			m_log = log;
			m_socket = socket;
			Connect(name, user, passphrase, identityFile, Granados.SSHC.AuthenticationType.PublicKey);
		}

		internal Connection(string name, string identityFile, string user, string passphrase, System.Action<string> log, System.Net.Sockets.Socket socket, int sshPort)
		{
			m_log = log;
			m_socket = socket;
			m_sshPort = sshPort;
			Connect(name, user, passphrase, identityFile, Granados.SSHC.AuthenticationType.PublicKey);
		}

		public void Connect(string name, string user, string password, bool useGSS)
		{
			// With GSS the authentication type is Negotiate, otherwise ExAuth.
			Connect(name, user, password, null, useGSS ? Granados.SSHC.AuthenticationType.Negotiate : Granados.SSHC.AuthenticationType.ExAuth);
		}

		public Shell OpenShell(int timeout, TerminalCallback callback)
		{
			m_log("Starting shell");
			return new Shell(m_connection, m_log, timeout, callback);
		}

		public Shell OpenShell(int timeout, TerminalCallback callback, System.Collections.Generic.IEnumerable<string> commands, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> expectPatterns, string targetPrompt)
		{
			m_log("Starting shell");
			return new Shell(m_connection, m_log, timeout, callback, commands, expectPatterns, targetPrompt);
		}

		public void Close()
		{
			m_connection.Close();
		}
	}
}
