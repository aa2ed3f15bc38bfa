using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;

namespace Zalmevik.Garratia.RPC
{
	/// <summary>
	/// Provides access to the RPC server.
	/// </summary>
	public class RPCServer
	{
		/// <summary>
		/// This value is passed unchanged as the socket ReceiveTimeout option and is also
		/// multiplied by 1000 for the default Execute time limit.
		/// </summary>
		private const int RECEIVE_TIMEOUT = 4; // 4 seconds
		/// <summary>
		/// The polling waits grow as 10, 20, 40, 70, 110 ms and so on, because the increment itself
		/// grows by 10 ms on each step.
		/// </summary>
		private const int RECEIVE_WAIT_TIME_INITIAL = 10; // 10ms in milli-seconds
		private const int RECEIVE_WAIT_TIME_INCREMENT = 10; // 10ms in milli-seconds
		/// <summary>
		/// A UDP datagram of exactly this size is taken to be followed by more data.
		/// </summary>
		private const int RECEIVE_BUFFER_SIZE = 512;

		private IPAddress m_host;
		private int m_port;
		private ProtocolType m_protocol = ProtocolType.Tcp;
		private NetworkStream m_tcpStream = null;
		private Socket m_tcpSocket = null;
		private Socket m_udpSocket = null;
		private IPEndPoint m_lastInteractedHost;

		/// <summary>
		/// Used to progress of the receive operation.
		/// </summary>
		public event EventHandler ProgressChanged;
		/// <summary>
		/// Used to notify when the receive operation is completed.
		/// </summary>
		public event EventHandler Completed;

		public RPCServer(IPAddress host, int port) : this(host, port, ProtocolType.Tcp) {}

		/// <summary>
		/// Creates a connection to the RPC server.
		/// </summary>
		/// <param name="host">The host name</param>
		/// <param name="port">The port number</param>
		/// <param name="protocol">The transport protocol type</param>
		public RPCServer(IPAddress host, int port, ProtocolType protocol)
		{
			Initialize(host, port, protocol);
		}

		private void Initialize(IPAddress host, int port, ProtocolType protocol)
		{
			m_host = host;
			m_port = port;
			m_protocol = protocol;
		}

		/// <summary>
		/// The finalizer closes only the TCP connection; the UDP socket is not closed here.
		/// </summary>
		~RPCServer()
		{
			Disconnect();
		}

		/// <summary>
		/// Calling this again after a successful connect does nothing for either protocol, because
		/// it checks the existing stream or socket first.
		/// </summary>
		public void Connect()
		{
			if ((m_protocol == ProtocolType.Tcp) && (m_tcpStream == null))
			{
				Log.Trace("Connecting to {0} at {1}", m_host, m_port);
				IPEndPoint remoteHost = new IPEndPoint(m_host, m_port);
				m_tcpSocket = null;
				Random rand = new Random();
				int outerLoopCount = 0;
				do
				{
					m_tcpSocket = new Socket(AddressFamily.InterNetwork,
						SocketType.Stream, ProtocolType.Tcp);
					m_tcpSocket.SetSocketOption(SocketOptionLevel.Socket,
						SocketOptionName.ReceiveTimeout, RECEIVE_TIMEOUT * 1000);
					// Picks a random local port from 1 to 1022 before connecting.
					int localPort = rand.Next(1022) + 1;
					Log.Trace("Binding to local port {0}...", localPort);
					try
					{
						IPEndPoint localEP = new IPEndPoint(IPAddress.Any, localPort);
						m_tcpSocket.Bind(localEP);
						m_tcpSocket.Connect(remoteHost);
					}
					catch (SocketException sockerr)
					{
						// Only error 10048 leads to another try with a new random port; any other
						// socket error is logged and rethrown to the caller.
						if (sockerr.ErrorCode != 10048)
						{
							Log.Error("Failed to connect the RPC server: {0}", sockerr.Message);
							throw;
						}
						else
						{
							Log.Information("Bind to local port {0} failed: {1}", localPort, sockerr.Message);
						}
					}
					++outerLoopCount;
				}
				while (!m_tcpSocket.Connected && (outerLoopCount <= 1024));

				if (!m_tcpSocket.Connected)
				{
					// The last socket from the loop is reused here. If that socket was already
					// bound, this Bind can throw.
					IPEndPoint localEPAny = new IPEndPoint(IPAddress.Any, 0);
					m_tcpSocket.Bind(localEPAny);
					m_tcpSocket.Connect(remoteHost);
				}

				Log.Trace("Connected to {0} from {1}", m_tcpSocket.RemoteEndPoint, m_tcpSocket.LocalEndPoint);
				m_tcpStream = new NetworkStream(m_tcpSocket);
				// For TCP the server endpoint is recorded at connect time; for UDP it is updated
				// on every send and receive.
				m_lastInteractedHost = remoteHost;
			}
			else if ((m_protocol == ProtocolType.Udp) && (m_udpSocket == null))
			{
				m_udpSocket = new Socket(AddressFamily.InterNetwork,
					SocketType.Dgram, ProtocolType.Udp);
				// Broadcast is enabled so the configured host may be a broadcast address, with any
				// responder accepted.
				m_udpSocket.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.Broadcast, 1);
                m_udpSocket.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.ReceiveTimeout, RECEIVE_TIMEOUT * 1000);
			}
		}

		public void Disconnect()
		{
			if (m_tcpStream != null)
			{
				// Both fields are cleared so that a later Connect builds a new socket and stream.
				m_tcpSocket.Close();
				m_tcpSocket = null;
				
				m_tcpStream.Close();
				m_tcpStream = null;

				Log.Trace("RPC server disconnected");
			}
		}

		/// <summary>
		/// Send a request to and receive a response from the RPC server.
		/// </summary>
		/// <param name="request">The request to be sent</param>
		/// <returns>The response retrieved</returns>
		public RPCResponse Execute(RPCRequest request)
		{
			// Use a longer time-out to allow enough time for receiving a multi-chunk response.
			return Execute(request, RECEIVE_TIMEOUT * 1000);
		}

		/// <summary>
		/// Send a request to and receive a response from the RPC server with a timeout value.
		/// </summary>
		/// <param name="request">The request to be sent</param>
		/// <param name="timeout">The time-out value of this method</param>
		/// <returns>The response retrieved</returns>
		public RPCResponse Execute(RPCRequest request, int timeout)
		{
			Connect();
			// The request goes through the implicit byte[] conversion, which calls UpdateBuffer so
			// subclasses can serialize their fields.
			Send(request);
			return Receive(timeout);
		}

		public IPEndPoint Server
		{
			get {return m_lastInteractedHost;}
		}

		private void Send(byte[] data)
		{
			
			if (m_protocol == ProtocolType.Tcp)
			{
				SendTCP(data);
			}
			else if (m_protocol == ProtocolType.Udp)
			{
				SendUDP(data);
			}
			else
			{
				throw new ApplicationException("Protocol not supported.");
			}
		}

		private void SendTCP(byte[] data)
		{
			// Prefix a byte indicator to the data to be sent. The byte indicator is a
			// 32 bit unsigned integer with most significant bit to indicate whether this
			// is the last fragment of the data and the rest 31 bits to hold the byte
			// count of the data (which is 24 bits maximally).
			byte[] dataToSend = null;
			using (MemoryStream tempDataStream = new MemoryStream())
			{
				// Record mark example: 100 bytes gives 00 00 00 64, and setting the top bit gives
				// 80 00 00 64. Each request is always sent as a single, last fragment.
				byte[] byteIndicator = XDRPacket.GetByteArrayFromInteger(data.Length);
				// Set the most significant bit of the byte indicator
				// The code assumes that the byte array representation is in big endian
				byteIndicator[0] |= 0x80;
				tempDataStream.Write(byteIndicator, 0, byteIndicator.Length);
				tempDataStream.Write(data, 0, data.Length);
				dataToSend = tempDataStream.ToArray();
			}
			StringBuilder hexData = new StringBuilder();
			for (int i = 0; i < dataToSend.Length; i++)
			{
				hexData.AppendFormat("{0,2:x2}", dataToSend[i]);
			}
			Log.Trace("Sending TCP packet [{0}]: {1}", dataToSend.Length, hexData.ToString());
			// The hex dump above is built on every send, even when trace logging is off.
			m_tcpStream.Write(dataToSend, 0, dataToSend.Length);
		}

		private void SendUDP(byte[] data)
		{
			IPEndPoint server = new IPEndPoint(m_host, m_port);
			// Sends to the configured host, not the last responder, so replies from a broadcast do
			// not redirect later requests.
			int bytesSent = m_udpSocket.SendTo(data, server);
			m_lastInteractedHost = server;
			if (bytesSent != data.Length)
			{
				throw new ApplicationException(
					string.Format("Incorrect number of bytes sent.  {0} bytes out of {1} bytes sent.", bytesSent, data.Length));
			}
		}

		// Use a time-out to ensure that an infinite loop will not happen when
		// the byte-indicator is lost (which is not likely to happen because TCP
		// ensures reliable data transfer).
		private RPCResponse Receive(int timeout)
		{
			RPCResponse response = null;
			MemoryStream responseStream = new MemoryStream();
			// The empty stream created above is replaced in both branches, and the result is null
			// when nothing arrived.
			if (m_protocol == ProtocolType.Tcp)
			{
				responseStream = ReceiveTCP(timeout);
			}
			else if (m_protocol == ProtocolType.Udp)
			{
				responseStream = RecieveUDP(timeout);
			}
			else
			{
				throw new ApplicationException("Protocol not supported.");
			}

			// A time-out gives a null response instead of an exception, so callers must check for
			// null.
			if (responseStream != null)
			{
				response = new RPCResponse(responseStream);
			}
			return response;
		}

		/// <summary>
		/// Reads record-marked fragments until one has the last-fragment bit set. The time limit
		/// applies only while waiting for the first byte.
		/// </summary>
		private MemoryStream ReceiveTCP(int timeout)
		{
			MemoryStream responseStream = null;
			byte[] recvByteIndicator = new byte[4];
			bool receiveComplete = false;
			if (IsDataReceived(timeout))
			{
				while (!receiveComplete)
				{
					m_tcpStream.Read(recvByteIndicator, 0, 4);
					// The top bit marks the last fragment and is cleared before the remaining 31
					// bits are read as the length. For example, 80 00 01 00 means a last fragment
					// of 256 bytes.
					receiveComplete = ((recvByteIndicator[0] & 0x80) != 0);
					// Clear the highest (first) significant bit of the byte indicator for the count
					recvByteIndicator[0] &= 0x7F;
					int dataByteCount = XDRPacket.GetIntegerFromByteArray(recvByteIndicator);
					byte[] buffer = new byte[RECEIVE_BUFFER_SIZE];
					// A fragment with a length of zero adds nothing. If every fragment is empty,
					// the method returns null.
					while (dataByteCount > 0)
					{
						int byteCount = m_tcpStream.Read(buffer, 0, Math.Min(dataByteCount, buffer.Length));
						// A zero-byte read means the peer closed the connection, so the loop
						// throws instead of spinning.
						if (byteCount <= 0)
						{
							throw new ApplicationException(
								string.Format("Connection closed with {0} bytes of the fragment remaining.", dataByteCount));
						}
						dataByteCount -= byteCount;
						if (dataByteCount < 0)
						{
							throw new ApplicationException(
								string.Format("Incorrect number of bytes read.  Read ahead of {0} bytes.", (-1 * dataByteCount)));
						}
						if (responseStream == null)
						{
							responseStream = new MemoryStream();
						}
						responseStream.Write(buffer, 0, byteCount);
					}
					OnProgressChange();
				}
			}
			// Completed is raised on every path, including a time-out.
			OnCompleted();
			return responseStream;
		}

		private MemoryStream RecieveUDP(int timeout)
		{
			MemoryStream responseStream = null;
			IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
			if (IsDataReceived(timeout))
			{
				byte[] buffer = new byte[ushort.MaxValue];
				EndPoint remoteHost = remoteEndPoint;
				int byteCount = RECEIVE_BUFFER_SIZE;
				// A datagram of other than 512 bytes ends the reply. A reply that is an exact
				// multiple of 512 bytes waits on one more read, bounded by the socket receive
				// timeout.
				while (byteCount == RECEIVE_BUFFER_SIZE)
				{
					byteCount = m_udpSocket.ReceiveFrom(buffer, ref remoteHost);
					// Records the responder, which can differ from m_host when broadcasting.
					m_lastInteractedHost = (IPEndPoint) remoteHost;
					if (responseStream == null)
					{
						responseStream = new MemoryStream();
					}
					responseStream.Write(buffer, 0, byteCount);
					OnProgressChange();
				}
			}
			OnCompleted();
			return responseStream;
		}

		private bool IsDataReceived(int timeout)
		{
			bool isDataAvailable = false;
			bool isTimedOut = false;

			// The subtraction below stays correct when TickCount wraps, because both values are
			// ints.
			int timeNow = Environment.TickCount;
			
			int sleepTime = RECEIVE_WAIT_TIME_INITIAL;
			int waitTimeGrowth = RECEIVE_WAIT_TIME_INCREMENT;
			while (!isDataAvailable && !isTimedOut)
			{
				if (m_protocol == ProtocolType.Tcp)
				{
					isDataAvailable = m_tcpStream.DataAvailable;
				}
				else if (m_protocol == ProtocolType.Udp)
				{
					isDataAvailable = (m_udpSocket.Available > 0);
				}
				else
				{
					// By default, we return data available if transport protocol unknown
					isDataAvailable = true;
				}

				if (!isDataAvailable)
				{
					System.Threading.Thread.Sleep(sleepTime);
					// Increment the sleeping time to decrease Socket peek overhead
					sleepTime += waitTimeGrowth;
					waitTimeGrowth += RECEIVE_WAIT_TIME_INCREMENT;
				}

				// The time limit is checked after the sleep, so one last poll may happen just past
				// the limit. A time-out of 0 or less still polls once.
				isTimedOut = ((Environment.TickCount - timeNow) >= timeout);
			}
			return isDataAvailable;
		}

		/// <summary>
		/// Notifies that a progress has been made.
		/// </summary>
		protected void OnProgressChange()
		{
			if (ProgressChanged != null)
			{
				ProgressChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Notifies that the operation has completed.
		/// </summary>
		protected void OnCompleted()
		{
			if (Completed != null)
			{
				Completed(this, EventArgs.Empty);
			}
		}
	}
}
