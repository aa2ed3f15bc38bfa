// Stand-in for TrotiNet (a small HTTP proxy library) that no registry serves: the listener, the
// per-connection socket and the proxy logic the connector's forward web proxy derives from.
// It relays CONNECT tunnels and plain HTTP requests (one request per connection).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TrotiNet
{
    /// <summary>
    /// A proxy connection's socket, read line by line for the HTTP head and raw after it.
    /// </summary>
    public class HttpSocket : IDisposable
    {
        private readonly NetworkStream m_stream;

        public HttpSocket(Socket socket)
        {
            LowLevelSocket = socket;
            m_stream = new NetworkStream(socket, true);
        }

        public Socket LowLevelSocket { get; private set; }

        public string ReadAsciiLine()
        {
            var sb = new StringBuilder();
            int b;
            while ((b = m_stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                    return sb.ToString().TrimEnd('\r');
                sb.Append((char)b);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        public void WriteAsciiLines(IEnumerable<string> lines)
        {
            var sb = new StringBuilder();
            foreach (var line in lines)
                sb.Append(line).Append("\r\n");
            WriteBinary(Encoding.ASCII.GetBytes(sb.ToString()));
        }

        public void WriteBinary(byte[] data)
        {
            m_stream.Write(data, 0, data.Length);
        }

        public void CopyTo(HttpSocket destination, long count)
        {
            var buffer = new byte[8192];
            while (count != 0)
            {
                int read = m_stream.Read(buffer, 0, count < 0 ? buffer.Length : (int)Math.Min(buffer.Length, count));
                if (read <= 0)
                    break;
                destination.m_stream.Write(buffer, 0, read);
                if (count > 0)
                    count -= read;
            }
        }

        private void SendStatus(string status)
        {
            WriteAsciiLines(new[] { "HTTP/1.1 " + status, "Connection: close", "Content-Length: 0", "" });
        }

        public void Send403() { SendStatus("403 Forbidden"); }

        public void Send501() { SendStatus("501 Not Implemented"); }

        public void CloseSocket()
        {
            try { LowLevelSocket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            m_stream.Dispose();
        }

        public void Dispose()
        {
            CloseSocket();
        }
    }

    /// <summary>
    /// The request line: method, URI and protocol version.
    /// </summary>
    public class HttpRequestLine
    {
        public HttpRequestLine(string line)
        {
            RequestLine = line;
            var parts = line.Split(' ');
            if (parts.Length != 3)
                throw new IOException("Invalid request line: " + line);
            Method = parts[0].ToUpperInvariant();
            URI = parts[1];
            ProtocolVersion = parts[2];
        }

        public string RequestLine { get; private set; }
        public string Method { get; private set; }
        public string URI { get; private set; }
        public string ProtocolVersion { get; private set; }
    }

    /// <summary>
    /// A response's status line.
    /// </summary>
    public class HttpStatusLine
    {
        public HttpStatusLine(string line)
        {
            StatusLine = line;
        }

        public string StatusLine { get; private set; }
    }

    /// <summary>
    /// Header lines in the order they came.
    /// </summary>
    public class HttpHeaders
    {
        public HttpHeaders(HttpSocket socket)
        {
            HeadersInOrder = string.Empty;
            Lines = new List<string>();
            string line;
            while (!string.IsNullOrEmpty(line = socket.ReadAsciiLine()))
            {
                Lines.Add(line);
                HeadersInOrder += line + "\r\n";
            }
        }

        public List<string> Lines { get; private set; }

        public string HeadersInOrder { get; private set; }

        public string this[string name]
        {
            get
            {
                foreach (var line in Lines)
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(colon + 1).Trim();
                }
                return null;
            }
        }
    }

    public abstract class AbstractProxyLogic
    {
        protected AbstractProxyLogic(HttpSocket socketBP)
        {
            SocketBP = socketBP;
        }

        /// <summary>
        /// The browser-proxy socket.
        /// </summary>
        protected HttpSocket SocketBP;

        /// <summary>
        /// Handles one request; false ends the connection.
        /// </summary>
        public abstract bool LogicLoop();
    }

    /// <summary>
    /// A step machine over one request: read it, let OnReceiveRequest decide (a derived class
    /// may set State.NextStep, e.g. to AbortRequest), then tunnel a CONNECT or relay the request.
    /// </summary>
    public class ProxyLogic : AbstractProxyLogic
    {
        public class ProxyState
        {
            public Action NextStep;
        }

        protected ProxyState State = new ProxyState();
        protected HttpRequestLine RequestLine;
        protected HttpHeaders RequestHeaders;
        protected HttpHeaders ResponseHeaders;
        protected HttpStatusLine ResponseStatusLine;

        /// <summary>
        /// The proxy-server socket.
        /// </summary>
        protected HttpSocket SocketPS;

        public ProxyLogic(HttpSocket socketBP) : base(socketBP)
        {
        }

        public override bool LogicLoop()
        {
            State.NextStep = ReadRequest;
            while (State.NextStep != null)
            {
                var step = State.NextStep;
                State.NextStep = null;
                step();
            }
            return false;
        }

        protected void AbortRequest()
        {
            SocketBP.CloseSocket();
            if (SocketPS != null)
                SocketPS.CloseSocket();
        }

        private void ReadRequest()
        {
            var line = SocketBP.ReadAsciiLine();
            if (string.IsNullOrEmpty(line))
                return;
            RequestLine = new HttpRequestLine(line);
            RequestHeaders = new HttpHeaders(SocketBP);
            OnReceiveRequest();
            if (State.NextStep != null)
                return;
            if (RequestLine.Method == "CONNECT")
                HandleConnect();
            else
                RelayRequest();
        }

        protected virtual void OnReceiveRequest()
        {
        }

        protected virtual void OnReceiveResponse()
        {
            var head = new List<string> { ResponseStatusLine.StatusLine };
            head.AddRange(ResponseHeaders.Lines);
            head.Add(string.Empty);
            SocketBP.WriteAsciiLines(head);
            SocketPS.CopyTo(SocketBP, -1);
        }

        protected virtual void HandleConnect()
        {
            string[] hostAndPort = RequestLine.URI.Split(':');
            int port = hostAndPort.Length > 1 ? int.Parse(hostAndPort[1]) : 443;
            HandleConnectEstablishConnection(hostAndPort[0], port);
            var toServer = new Thread(() => { try { SocketBP.CopyTo(SocketPS, -1); } catch (Exception) { } finally { SocketPS.CloseSocket(); } });
            toServer.IsBackground = true;
            toServer.Start();
            try { SocketPS.CopyTo(SocketBP, -1); } catch (Exception) { }
            toServer.Join();
            SocketBP.CloseSocket();
        }

        protected virtual void HandleConnectEstablishConnection(string targetHost, int targetPort)
        {
            var client = new TcpClient(targetHost, targetPort);
            SocketPS = new HttpSocket(client.Client);
            SendAcceptResponse();
        }

        protected void SendAcceptResponse()
        {
            SocketBP.WriteAsciiLines(new[] { "HTTP/1.1 200 Connection established", "" });
        }

        private void RelayRequest()
        {
            var uri = new Uri(RequestLine.URI);
            var client = new TcpClient(uri.Host, uri.Port);
            SocketPS = new HttpSocket(client.Client);
            var head = new List<string> { RequestLine.Method + " " + uri.PathAndQuery + " " + RequestLine.ProtocolVersion };
            foreach (var header in RequestHeaders.Lines)
            {
                if (!header.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase) && !header.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase))
                    head.Add(header);
            }
            head.Add("Connection: close");
            head.Add(string.Empty);
            SocketPS.WriteAsciiLines(head);
            long length;
            if (long.TryParse(RequestHeaders["Content-Length"], out length) && length > 0)
                SocketBP.CopyTo(SocketPS, length);
            ResponseStatusLine = new HttpStatusLine(SocketPS.ReadAsciiLine());
            ResponseHeaders = new HttpHeaders(SocketPS);
            OnReceiveResponse();
            SocketPS.CloseSocket();
            SocketBP.CloseSocket();
        }
    }

    /// <summary>
    /// Listens on a port and runs one proxy logic per accepted connection, each on its own
    /// thread.
    /// </summary>
    public class TcpServer
    {
        private readonly int m_port;
        private readonly bool m_ipv6;
        private Socket m_listener;
        private Thread m_acceptThread;

        public TcpServer(int port, bool ipv6)
        {
            m_port = port;
            m_ipv6 = ipv6;
            BindAddress = ipv6 ? IPAddress.IPv6Any : IPAddress.Any;
            InitListenFinished = new ManualResetEvent(false);
        }

        public IPAddress BindAddress { get; set; }

        public ManualResetEvent InitListenFinished { get; private set; }

        public Exception InitListenException { get; private set; }

        public void Start(Func<HttpSocket, AbstractProxyLogic> createProxy, Action<Socket> beforeBindListeningSocket)
        {
            m_acceptThread = new Thread(() =>
            {
                try
                {
                    m_listener = new Socket(m_ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    if (beforeBindListeningSocket != null)
                        beforeBindListeningSocket(m_listener);
                    m_listener.Bind(new IPEndPoint(BindAddress, m_port));
                    m_listener.Listen(100);
                }
                catch (Exception e)
                {
                    InitListenException = e;
                    InitListenFinished.Set();
                    return;
                }
                InitListenFinished.Set();
                while (true)
                {
                    Socket accepted;
                    try
                    {
                        accepted = m_listener.Accept();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var worker = new Thread(() =>
                    {
                        var socket = new HttpSocket(accepted);
                        try
                        {
                            createProxy(socket).LogicLoop();
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            socket.CloseSocket();
                        }
                    });
                    worker.IsBackground = true;
                    worker.Start();
                }
            });
            m_acceptThread.IsBackground = true;
            m_acceptThread.Start();
        }

        public void Stop()
        {
            if (m_listener != null)
                m_listener.Close();
        }
    }
}
