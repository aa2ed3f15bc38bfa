using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using log4net;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;

using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Core.RadiusServer
{
    /// <summary>
    /// This is a RADIUS server that listens for requests, delegates the processing to the
    /// associated engine (via the DataEntity returned from the request), and sends back
    /// an appropriate response.
    /// </summary>
    /// 
    /// Creation of UDP sockets is asynchronous, which means an\ attempt to check if a socket
    /// is in use causes exception. For example, when RADIUS service fails to start (not catched
    /// in Start()), touching Port/RecvTimeout causes an exception due to binding failure.
    /// <remarks>
    /// This class is thread safe; however, the methods (such as SetConfig and Engine/Clients)
    /// are designed with the assumption that they are called from report.proxycfg which guarantees
    /// the theading safety.
    /// </remarks>
    public class Server : IDisposable
    {
        /// <summary>
        /// Server is designed & implemented in dispose pattern, i.e., 
        /// reqpectively implements the Dispose interface methods.
        /// </summary>
        #region Constructors
        public Server()
        {
            m_engine = new Engine(this);
        }
        #endregion

        internal IRadiusEngine Engine { get { return m_engine; } }

        // Following are all mutable and should be read & written with the 
        // lock held.

        internal IEnumerable<DataEntity> Clients
        {
            get
            {
                // The list is copied under the lock so callers can enumerate it after the lock is
                // released, even if SetConfig replaces m_config.
                lock (m_lock)
                {
                    // Have to do the ToList due to the lock
                    return m_config.GetIEnumerable<DataEntity>(RadiusConfig.Fields.Clients.ToString()).ToList();
                }
            }
        }

        private const int MAX_EXCEPTIONS = 3;

        // log4net ILog is thread safe
        internal ILog m_logger = LogManager.GetLogger("RadiusServer");

        // The configuration entity as stored.
        private DataEntity m_config;

        private object m_lock = new object();
        private IRadiusEngine m_engine;
        private Thread m_receiveThread;
        private CancellationTokenSource m_cancelToken;

        public UdpClient m_socket;

        // We do the packet processing asynchronously to intentionally serialize RADIUS execution
        // This is the processing queue.
        static private AsyncProducerConsumer<DataEntity> s_queue;

        // When this reaches some value (MAX_EXCEPTIONS), we close the socket & open a new one
        // for the next caller.  This takes care of a frequently seen problem, which is this:
        //
        // * RADIUS client initiates, and sends a request.
        // * RADIUS client disconnects the socket immediately & tries to reconnect.
        // * RADIUS server sends the response to the 'bad' initiating address from the client.
        // * OS replies w/ 10060 to the RADIUS server socket.
        // * RADIUS server gets 10060 until new messages come in, or a new socket is opened.
        //
        // It doesn't matter when the client opens a new socket; you still have the 10060
        // problem.
        //
        // This counter should be read & modified with lock held, as there are multiple 
        // consumer threads, but only one real producer thread.
        private int m_exceptionCount = 0;

        /// <summary>
        /// Keys of the entity passed from the receive thread to the workers, holding the packet
        /// bytes and the serialized sender address.
        /// </summary>
        private const string DATA_KEY = "Data";
        private const string SENDER_KEY = "Sender";


        public void SetConfig(DataEntity config)
        {
            lock (m_lock)
            {
                // A requested cancellation means a Stop is between Cancel and clearing the token,
                // so a restart now would race with it.
                if (m_cancelToken != null && m_cancelToken.IsCancellationRequested)
                {
                    m_logger.WarnFormat("SetConfig: Server is already stopping; SetConfig ignored.");
                    return;
                }
                m_logger.DebugFormat("SetConfig: Config change, from {0} to {1}",
                    RadiusConfig.DumpSanitizedConfig(m_config),
                    RadiusConfig.DumpSanitizedConfig(config));

                // Only port, receive timeout and worker count are fixed into the socket and the
                // queue at start, so any other change just swaps the entity. Clients reads
                // m_config on each call and sees it at once. A null old or new config always takes
                // the restart path.
                if (m_config != null && config != null &&
                    GetPort(config) == GetPort(m_config) &&
                    GetRecvTimeout(config) == GetRecvTimeout(m_config) &&
                    GetNumWorkers(config) == GetNumWorkers(m_config))
                {
                    m_logger.DebugFormat("SetConfig: New config doesn't change Port, RecvTimeout or NumWorkers; only updating config.");
                    m_config = config;
                    return;
                }
            }

            m_logger.DebugFormat("SetConfig: Restarting server with new config");
            // Stop and Start run outside the lock because Stop joins the receive thread, and that
            // thread takes m_lock in its finally block. Holding the lock here would stall the join
            // until it timed out.
            Stop(true);
            Start(config);
        }

        public void Start()
        {
            Start(null);
        }

        private void Start(DataEntity config)
        {
            lock (m_lock)
            {
                // A null config keeps the previous one, so Start() after Stop() restarts with the
                // last config given.
                if (config != null)
                {
                    m_config = config;
                }

                if (m_config == null)
                {
                    m_logger.DebugFormat("Start: Server has no config; not started.");
                    return;
                }

                if (m_cancelToken != null)
                {
                    m_logger.DebugFormat("Start: Server already started; ignored.");
                    return;
                }
                // The token must exist before the receive thread and workers run, since both read
                // m_cancelToken on every pass.
                m_cancelToken = new CancellationTokenSource();
                StartRadiusThread();
            }
        }

        public void Stop()
        {
            Stop(false);
        }

        private void Stop(bool configChange)
        {
            int recvTimeout = 0;

            lock (m_lock)
            {
                if (m_config == null || m_cancelToken == null)
                {
                    m_logger.DebugFormat("Stop: Server not started; ignored.");
                    return;
                }
                m_logger.DebugFormat("Stop: Stopping server; configChange: {0}", configChange);
                m_cancelToken.Cancel();
                // Closing the socket makes a blocked Receive return at once, so the join below
                // does not wait out a long receive timeout.
                CloseSocket(m_socket);

                // Get, but don't reset, the timeout as we don't want to hold the lock
                // during the thread join.
                recvTimeout = GetRecvTimeout(m_config);
            }

            // Join wait is 120000 ms on a config change, otherwise twice the receive timeout
            // capped at 5000 ms. For example, the default 1000 ms gives 2000 ms, and 3000 ms gives
            // 5000 ms.
            if (m_receiveThread != null)
            {
                // If we're just stopping overall, we spin for the receive thread to return for
                // the duration of receive timeout.  If we're changing config, we may
                // spin for up to (essentially) forever.
                int join = configChange ? 120000 : Math.Min(recvTimeout * 2, 5000);
                m_logger.DebugFormat("Stop: Stopping receiver thread, waiting for {0} ms", join);

                // A failed join is only logged. Shutdown continues and clears the thread
                // reference, and the thread is a background thread, so it cannot keep the process
                // alive.
                if (!m_receiveThread.Join(join))
                {
                    m_logger.ErrorFormat("Stop: ReceiveThread didn't shutdown within {0} ms; RADIUS port may be stuck!",
                        join);
                    // If we end up w/ a stuck thread, somehow, let's bail; the last
                    // thing we want to do is to leak non-background threads and prevent
                    // stuff from shutting down.
                }
            }
            else
            {
                m_logger.Debug("Odd. Stop() called, but the receive thread is already null.  Skipping shutdown.");
            }

            m_logger.DebugFormat("Stop: Stopping worker threads");
            // Workers are stopped only after the receiver has been joined or given up on, so the
            // receiver is normally no longer producing into the queue.
            s_queue.Stop();

            // m_receiveThread & m_cancelToken (and, m_config)  must not be null at this point,
            // as we've also return if they're NULL at the top of this method.
            lock (m_lock)
            {
                // Clearing the token is what lets a later Start run, since Start ignores the call
                // while a token exists.
                m_receiveThread = null;
                m_cancelToken = null;
            }

            // We don't dispose of m_config so it's reusable if server is started again
        }

        private int GetPort(DataEntity config)
        {
            int port = config.Get(RadiusConfig.Fields.Port, 0);

            return (port <= 0) ? 1812 : port;
        }

        private int GetRecvTimeout(DataEntity config)
        {
            int timeout = config.Get(RadiusConfig.Fields.ReceiveTimeout, 0);

            // The timeout is in milliseconds and becomes the socket ReceiveTimeout. It bounds how
            // long the receive loop can go without checking cancellation.
            return (timeout <= 0) ? 1000 : timeout;
        }

        private int GetNumWorkers(DataEntity config)
        {
            // A configured 0 falls back to Settings. A negative configured value skips that
            // fallback and becomes 2, as does a non-positive setting.
            int workers = config.Get(RadiusConfig.Fields.NumWorkers, 0);

            // If we had a config value, use that.  Otherwise, fallback to
            // the proxy settings.
            if (workers == 0)
            {
                workers = Settings.NumRadiusWorkerThreads;
            }

            // Similarly, if we don't have a good number for # of workers, try to
            // fallback.
            return (workers <= 0) ? 2 : workers;
        }

        private void CreateReceiveThread()
        {
            m_receiveThread = new Thread(() =>
            {
                try
                {
                    IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
                    while (!m_cancelToken.IsCancellationRequested)
                    {
                        try
                        {
                            byte[] buffer = m_socket.Receive(ref endpoint);
                            // Stop may cancel while Receive is blocked. A packet that arrives
                            // after that is dropped, not queued.
                            if (m_cancelToken.IsCancellationRequested)
                            {
                                break;
                            }

                            DataEntity entity = new DataEntity();
                            entity.Set(DATA_KEY, buffer);
                            // The sender is stored as a serialized SocketAddress because the
                            // endpoint variable is overwritten by the next Receive while the
                            // worker may still need it.
                            entity.Set(SENDER_KEY, endpoint.Serialize());
                            s_queue.Produce(entity);
                        }
                        catch (Exception e)
                        {
                            // Once cancelled, errors from the closing socket are neither logged
                            // nor counted. The loop test then ends the thread.
                            if (m_cancelToken.IsCancellationRequested) continue; 

                            lock (m_lock)
                            {
                                int port = GetPort(m_config);
                                int receivetimeout = GetRecvTimeout(m_config);
                                // Error 10060 resets the count instead of raising it, so it never
                                // triggers a socket rebuild. Only other errors accumulate.
                                if ((e as SocketException)?.ErrorCode == 10060)  // ICMP said the other end wasn't there...
                                {
                                    m_exceptionCount = 0;
                                }
                                else
                                {
                                    m_logger.WarnFormat("ReceiveThread: Unexpected exception: {0}", e);
                                    // With MAX_EXCEPTIONS at 3, the fourth counted error in a row
                                    // rebuilds the socket. Workers also add send failures to this
                                    // count and clear it on a successful send.
                                    if (++m_exceptionCount > MAX_EXCEPTIONS)
                                    {
                                        m_logger.WarnFormat("ReceiveThread: Exception max {0} hit; will make new socket",
                                            m_exceptionCount);
                                        CloseSocket(m_socket);
                                        // If rebinding throws, the exception leaves the loop, the
                                        // outer catch logs it and the receive thread ends.
                                        m_socket = CreateSocket(port, receivetimeout);
                                        m_exceptionCount = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    m_logger.ErrorFormat("ReceiveThread: Exception propogated to thread top; thread is aborting: {0}", e);
                }
                finally
                {
                    // The socket is closed and nulled under the lock, so workers, which check
                    // m_socket under the same lock, never send on it afterwards.
                    lock (m_lock)
                    {
                        CloseSocket(m_socket);
                        m_socket = null;
                    }
                }
            });

            m_logger.DebugFormat("ReceiveThread: Starting up");
            m_receiveThread.IsBackground = true;
            m_receiveThread.Start();
        }

        private void Consumer(DataEntity entity)
        {
            try
            {
                if (entity != null)
                {
                    // Stop() could have been called after the entity was queued but before we start processing
                    if (m_cancelToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // Parse the packet byte array and build a request object
                    // Decipher what kind of request it is, and delegate processing to the associated engine
                    byte[] buffer = entity.Get<byte[]>(DATA_KEY);
                    IPEndPoint senderEP = new IPEndPoint(IPAddress.Any, 0);
                    // The endpoint is rebuilt from the stored SocketAddress so the reply goes to
                    // the exact address and port the packet came from.
                    senderEP = (IPEndPoint)senderEP.Create(entity.Get<SocketAddress>(SENDER_KEY));

                    Request request = new Request(senderEP, buffer, this);

                    // This call may block for a while, since it may be making calls to the cloud...
                    byte[] response = request.Execute(m_cancelToken.Token);

                    // A null response sends nothing. Replies finished after cancellation are also
                    // dropped.
                    if (response != null && !m_cancelToken.IsCancellationRequested)
                    {
                        // Send the response, re-creating the client to get the original sender even though it's
                        // usually the same as the caller's
                        lock (m_lock)
                        {
                            // m_socket is null once the receive thread has exited, and the reply
                            // is then dropped.
                            if (m_socket != null)
                            {
                                try
                                {
                                    m_socket.Send(response, response.Length, senderEP);
                                    m_exceptionCount = 0;
                                }
                                catch (Exception e)
                                {
                                    if (!m_cancelToken.IsCancellationRequested)
                                    {
                                        m_logger.WarnFormat("WorkerThread: exception sending response: {0}", e);
                                        m_exceptionCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("WorkerThread: error processing request: {0}", e);
            }
        }

        private void StartRadiusThread()
        {
            int port = 0;
            try
            {
                lock (m_lock)
                {
                    port = GetPort(m_config);
                    m_logger.DebugFormat("StartRadiusThread: attaching to port {0}", port);
                    int recvTimeout = GetRecvTimeout(m_config);
                    int numWorkerThreads = GetNumWorkers(m_config);
                    int workerPullTimeout = Settings.RadiusWorkerPullTimeoutMS;

                    m_logger.DebugFormat("Creating {0} consumer threads", numWorkerThreads);

                    // Don't start processing requests until the queue is initialized.
                    s_queue = new AsyncProducerConsumer<DataEntity>("RadiusServer", Consumer,
                        numWorkerThreads, workerPullTimeout);
                    // The queue is initialized before the socket and receive thread exist, so the
                    // first Produce always finds running workers.
                    s_queue.Initialize();

                    m_socket = CreateSocket(port, recvTimeout);
                }
            }
            catch (Exception e)
            {
                // On failure no receive thread runs, but the token set by Start remains. A later
                // Start is ignored until Stop clears it.
                m_logger.ErrorFormat("Exception creating RADIUS socket on port {0}: {1}", port, e);
                return;
            }

            // This is asynchronous, so must be outside the lock
            CreateReceiveThread();
            return;
        }

        private static UdpClient CreateSocket(int port, int recvTimeout)
        {
            UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            client.Client.ReceiveTimeout = recvTimeout;
            return client;
        }

        private static void CloseSocket(UdpClient socket)
        {
            try
            {
                if (socket != null)
                {
                    // Closing also makes a Receive blocked on another thread return with an
                    // exception. The receive loop then sees the cancellation.
                    socket.Close();
                }
            }
            catch
            {
                // Ignore error; probably failed to close because we're communicating w/ ourselves &
                // the close didn't happen before we got the call to close.
            }
        }

        #region IDisposable Pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);  // Don't need to call destructor at all
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Stop();
                    m_socket?.Dispose();
                }
                catch
                {
                    // Ignore
                }
            }
        }
    }
    #endregion
}
