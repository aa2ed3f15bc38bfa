/*
 * Probes TCP ports on a remote host to find which ports accept connections and whether the machine
 * or a service on it is reachable, turning socket outcomes into CheckExistsResult statuses. Each
 * probe starts one AsyncPortScanner per port; each scanner connects in the background and sets its
 * own ManualResetEvent once it has connected or failed. PortProbe waits for all scanners and lists
 * the connected ports, while CheckMachineExistsInternal reacts to each completion in turn and
 * stops at the first decisive outcome. Both share a deadline equal to the current
 * ProxyOperationContext expiry minus MarginTime, and scanners still pending at that point count as
 * not connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zalmevik.Dravonex.Core.Net;
using Zalmevik.Dravonex.Core.WindowsApi;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Common;

namespace Zalmevik.Server
{
    using System.Security.AccessControl;
    using Zalmevik.Server.Interface;
    using CENTAPI = Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus;

    internal static class CheckMachineHelper
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("CheckMachine helper");

        /// <summary>
        /// Resolves the host through DNS and returns every address as text. A name that cannot be
        /// resolved makes Dns.GetHostAddresses throw, and nothing here catches it.
        /// </summary>
        internal static List<string> AddressLookup(string host)
        {
            return Dns.GetHostAddresses(host).Select(x => x.ToString()).ToList();
        }

        /// <summary>
        /// Holds one asynchronous connect attempt. Signal is set when the attempt has finished
        /// either way, and ConnectException stays null only if the connect succeeded, so it is
        /// meaningful only after Signal is set.
        /// </summary>
        public class AsyncPortScanner
        {
            public ManualResetEvent Signal { get; private set; }

            public string Host { get; private set; }

            public int Port { get; private set; }

            private Socket m_socket;

            /// <summary>
            /// Guards m_connectException, which is written on the connect-completion thread and
            /// read by the waiting thread.
            /// </summary>
            private object m_exceptionLock = new object();

            private Exception m_connectException;

            public Exception ConnectException
            {
                get { lock (m_exceptionLock) { return m_connectException; } }
                set { lock (m_exceptionLock) { m_connectException = value; } }
            }

            public AsyncPortScanner(string host, int port)
            {
                Host = host;
                Port = port;

                Signal = new ManualResetEvent(false);

                // An IPv4 stream socket, so the connect goes only to the host's IPv4 addresses.
                m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    // for unknown reason, sometimes BeginConnect crashes with system exception
                    m_socket.BeginConnect(host, port, ConnectCallback, null);
                }
                catch (Exception e)
                {
                    // A synchronous failure means no callback will follow. The exception is
                    // therefore recorded and Signal set here, so waiters do not block until the
                    // deadline.
                    Logger.DebugFormat("AsyncPortScanner.BeginConnect exception: {0}", e.Message);
                    this.ConnectException = e;
                    this.Signal.Set();
                    m_socket.Dispose();
                }
            }

            /// <summary>
            /// Runs on another thread when the connect completes, and EndConnect rethrows any
            /// connect failure. The exception is stored before Signal is set, so a waiter that sees
            /// Signal also sees the error.
            /// </summary>
            public void ConnectCallback(IAsyncResult ar)
            {
                // completed the operation - if connect fails, it will throw an exception within socket.endconnect
                try
                {
                    m_socket.EndConnect(ar);
                    Logger.DebugFormat("Socket connected to {0}", m_socket.RemoteEndPoint);
                }
                catch (Exception e)
                {
                    Logger.DebugFormat("ConnectCallback exception: {0}", e.Message);
                    this.ConnectException = e;
                }

                this.Signal.Set();
                // The socket only tests reachability, so it is disposed once the outcome is
                // recorded.
                m_socket.Dispose();
            }
        }

        /// <summary>
        /// Re-read from the CPS.PortProbe.MarginTime setting on every access, with five seconds as
        /// the default passed to ParseTime. Probing stops this long before the operation context
        /// expires; with 30 seconds left and the default margin, the wait is at most 25 seconds.
        /// </summary>
        private static TimeSpan MarginTime
        {
            get
            {
                return CommonHelper.ParseTime(Settings.GetString("CPS.PortProbe.MarginTime", ""), TimeSpan.FromSeconds(5.0));
            }
        }

        /// <summary>
        /// Throws ArgumentException for a blank host or an empty or null port list. Otherwise it
        /// returns the ports that connected in time, in the order given.
        /// </summary>
        internal static List<int> PortProbe(string host, int[] ports)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                Logger.Warn("PortProbe throwing as no host was specified");
                throw new ArgumentException("No host specified", "host");
            }

            if (ports == null || ports.Length == 0)
            {
                Logger.Warn("PortProbe throwing as no ports were specified");
                throw new ArgumentException("ports not specified", "ports");
            }

            Logger.DebugFormat("PortProbe machine {0}, ports: {1}", host, string.Join(", ", ports));
            List<int> ret = new List<int>();
            DateTime madTime = ProxyOperationContext.Current.ExpiryTime - MarginTime;
            // When the deadline has already passed, no scanner is started and the list comes back
            // empty.
            if (madTime > DateTime.UtcNow)
            {
                var scanners = new List<AsyncPortScanner>();
                foreach (var port in ports)
                {
                    scanners.Add(new AsyncPortScanner(host, port));
                }

                var timeout = madTime - DateTime.UtcNow;
                if (timeout > TimeSpan.Zero)
                {
                    // Waits until every scanner finishes or the deadline hits. The return value is
                    // ignored because each scanner is checked individually below.
                    WaitHandle.WaitAll(scanners.Select(x => x.Signal).ToArray(), timeout);
                }

                foreach (var scanner in scanners)
                {
                    // WaitOne(0) tests without blocking whether the scanner finished. A scanner
                    // still pending or one that ended in an error is left out, so a port that was
                    // slow to answer counts as closed.
                    if (scanner.Signal.WaitOne(0) && scanner.ConnectException == null)
                    {
                        ret.Add(scanner.Port);
                    }
                }
            }

            Logger.DebugFormat("PortProbe machine {0}, ports opened: {1}", host, string.Join(", ", ret));
            return ret;
        }

        internal static CheckExistsResult CheckMachineExists(string host, TcpPort[] ports)
        {
            return CheckMachineExistsInternal(host, ports, false);
        }

        internal static CheckExistsResult CheckServiceExists(string host, TcpPort[] ports)
        {
            return CheckMachineExistsInternal(host, ports, true);
        }

        /// <summary>
        /// verifyPortForService decides how socket errors are treated. For a service, the first
        /// SocketException ends the check with a status for that error. For a machine, only
        /// HostNotFound and ConnectionRefused end it, and other errors let the remaining ports keep
        /// trying.
        /// </summary>
        private static CheckExistsResult CheckMachineExistsInternal(string host, TcpPort[] ports, bool verifyPortForService)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                Logger.Warn("CheckMachineExists throwing as no host was specified");
                throw new ArgumentException("No host specified", "host");
            }

            if (ports == null || ports.Length == 0)
            {
                Logger.Warn("CheckMachineExists throwing as no ports were specified");
                throw new ArgumentException("ports not specified", "ports");
            }

            Logger.DebugFormat("Checking if machine {0} exists by checking ports: {1}", host, string.Join(", ", ports));
            Exception ex = null;
            DateTime madTime = ProxyOperationContext.Current.ExpiryTime - MarginTime;
            if (madTime > DateTime.UtcNow)
            {
                List<AsyncPortScanner> scanners = new List<AsyncPortScanner>();
                foreach (var port in ports)
                {
                    scanners.Add(new AsyncPortScanner(host, (int)port));
                }

                // Handles scanners in completion order. Each pass rebuilds the handle array from
                // the current list, so the index WaitAny returns matches scanners[idx].
                while (scanners.Count > 0)
                {
                    var timeout = madTime - DateTime.UtcNow;
                    if (timeout <= TimeSpan.Zero)
                    {
                        break;
                    }

                    // The timeout is recomputed on each pass, so the total wait does not run past
                    // the deadline.
                    var idx = WaitHandle.WaitAny(scanners.Select(x => x.Signal).ToArray(), timeout);
                    if (idx == WaitHandle.WaitTimeout)
                    {
                        Logger.DebugFormat("Connection timeout, host: {0} does not exist", host);
                        break;
                    }

                    var scanner = scanners[idx];
                    // One successful connection on any port is enough to report the host as
                    // present.
                    Logger.DebugFormat("port = {0} scanner returns", scanner.Port);

                    // if managed to connect, return success.
                    if (scanner.ConnectException == null)
                    {
                        Logger.DebugFormat("Can connect to {0}:{1}", scanner.Host, scanner.Port);
                        return new CheckExistsResult(CENTAPI.STATUS_SUCCESS);
                    }

                    var socketException = scanner.ConnectException as SocketException;
                    if (socketException != null)
                    {
                        Logger.DebugFormat("Socket Exception Message = {0}, ErrorCode = {1}", socketException.Message,
                            socketException.SocketErrorCode);
                        if (verifyPortForService)
                        {
                            // For a service, the first failing port decides the result even while
                            // other ports are still pending.
                            return CheckMachineHelper.HandleSocketErrorForService(socketException.SocketErrorCode, host, scanner.Port);
                        }

                        switch (socketException.SocketErrorCode)
                        {
                            case SocketError.HostNotFound:
                                Logger.DebugFormat("Cannot resolve target. Machine {0} does not exist.", host);
                                return new CheckExistsResult(CENTAPI.STATUS_HOST_UNREACHABLE);
                            // A refusal comes from the host itself, so the machine is reported as
                            // existing although the port is closed. With ports 135 and 445, if 445
                            // refuses first, the machine check returns STATUS_SUCCESS while the
                            // service check returns STATUS_SOCKET_CONNECT_REFUSE.
                            case SocketError.ConnectionRefused:
                                Logger.DebugFormat("Machine {0} refused connection to port {1}. Machine exists.", host, scanner.Port);
                                return new CheckExistsResult(CENTAPI.STATUS_SUCCESS);
                        }
                    }
                    else
                    {
                        Logger.DebugFormat("Unknown Exception in connecting to machine {0}, exception = {1}", host, scanner.ConnectException);
                    }

                    // This outcome is not decisive, so the exception is kept as the latest error
                    // and the scanner is removed. Its ManualResetEvent stays set and would
                    // otherwise make WaitAny return it again at once. If the loop later ends by
                    // timeout, HandleException turns this last error, not a timeout, into the
                    // result.
                    ex = scanner.ConnectException;
                    scanners.RemoveAt(idx);
                }
            }

            // no port is open
            return HandleException(ex);
        }

        /// <summary>
        /// Maps the socket error of a failed service port to a matching NT status. Any error not
        /// listed falls back to SPSE_E_DEVICE_COMMUNICATION_ERROR.
        /// </summary>
        private static CheckExistsResult HandleSocketErrorForService(SocketError errorCode, string host, int port)
        {
            string errorMessage = string.Format("Failed to connect to host {0} port {1}", host, port);
            switch (errorCode)
            {
                case SocketError.HostNotFound:
                    Logger.DebugFormat("{0} due to host not found.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_HOST_UNREACHABLE);

                case SocketError.ConnectionRefused:
                    Logger.DebugFormat("{0} due to connection refused.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_SOCKET_CONNECT_REFUSE);

                case SocketError.AccessDenied:
                    Logger.DebugFormat("{0} due to access denied.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_ACCESS_DENIED);

                case SocketError.ConnectionAborted:
                    Logger.DebugFormat("{0} due to connection aborted.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_ERROR_CONNECT_ABORTED);

                case SocketError.HostDown:
                    Logger.DebugFormat("{0} due to host down.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_ERROR_HOST_DOWN);

                case SocketError.HostUnreachable:
                    Logger.DebugFormat("{0} due to host unreachable.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_ERROR_HOST_UNREACHABLE);

                case SocketError.NetworkDown:
                    Logger.DebugFormat("{0} due to network down.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_ERROR_NETWORK_DOWN);

                case SocketError.NetworkUnreachable:
                    Logger.DebugFormat("{0} due to network unreachable.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_ERROR_NETWORK_UNREACHABLE);

                case SocketError.NoData:
                    Logger.DebugFormat("{0} due to no data (requested name or IP not found on name server).", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_ERROR_HOST_NOT_FOUND);

                case SocketError.TimedOut:
                    Logger.DebugFormat("{0} due to connection timeout.", errorMessage);
                    return new CheckExistsResult(CENTAPI.STATUS_TIMEOUT);

                default:
                    Logger.DebugFormat("{0} due to unknown error.", errorMessage);
                    return new CheckExistsResult(CENTAPI.SPSE_E_DEVICE_COMMUNICATION_ERROR);
            }
        }

        /// <summary>
        /// Converts the last recorded connect error into a result. Null arises when the deadline
        /// passed before any scanner failed, or before scanning started. An ArgumentException
        /// becomes STATUS_INVALID_PARAMETER, and any other exception is carried in the result
        /// itself.
        /// </summary>
        private static CheckExistsResult HandleException(Exception e)
        {
            if (e == null)
            {
                Logger.DebugFormat("Return result with status ConnectionTimeout for no exception.");
                //we got no exception in time, timeout!
                return new CheckExistsResult(CENTAPI.STATUS_TIMEOUT);
            }

            if (e is ArgumentException)
            {
                Logger.DebugFormat("Return result with status InvalidParameter for ArgumentException: {0}", e.Message);
                return new CheckExistsResult(CENTAPI.STATUS_INVALID_PARAMETER);
            }

            // last resort unknown exception
            return new CheckExistsResult(e);
        }
    }
}
