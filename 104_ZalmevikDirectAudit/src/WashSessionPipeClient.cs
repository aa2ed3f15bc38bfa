using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.DirectAudit.Common.Logic;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit
{
    /// <summary>
    /// Class for WashSession pipe client.
    /// </summary>
    public class WashSessionPipeClient : IDisposable
    {
        //=============================================================
        // Constructors/Destructors
        //=============================================================

        #region Construction and Cleanup

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pipeName">Pipe name.</param>
        public WashSessionPipeClient(string pipeName)
        {
            // Only the name is kept here; the stream is created in Connect, so an instance that
            // never connects holds no pipe handle.
            m_pipeName = pipeName;
        }

        #endregion Construction and Cleanup

        //=============================================================
        // Methods
        //=============================================================
        #region Methods

        /// <summary>
        /// Connect the pipe client.
        /// </summary>
        public void Connect(TimeSpan timeout)
        {
            ThrowIfDisposed();

            Log.Verbose("Create wash pipe client");
            // A new stream is built on every Connect call, before the server pipe is known to
            // exist.
            CreateClient();

            Log.Verbose("Connecting to wash pipe server {0} - timeout = {1} seconds", m_pipeName, timeout.TotalSeconds);
            // Waits up to the timeout for the server pipe to appear, so a missing server fails
            // with a message naming the pipe.
            if (WindowsApi.NamedPipeDoesNotExist(m_pipeName, timeout))
            {
                throw new Exception($"Wash named pipe server {m_pipeName} has not yet been created.");
            }
            Log.Verbose("Wash named pipe server {0} exists", m_pipeName);

            // NamedPipeClientStream.Connect uses 32bit integer for the timeout.  We can convert TotalMilliseconds
            // to a long but cast it down to an int
            m_namedPipeClientStream.Connect((int)timeout.TotalMilliseconds);
        }

        /// <summary>
        /// WashSession pipe name, must match the wash pipe server pipe name.
        /// </summary>
        /// <param name="sessionid">User session id to identify who setting desktop info</param>
        private static string GetPipeName(int sessionid) => ("WashPipe-" + sessionid);

        /// <summary>
        /// Send WashSessionMessage to wash and wait for reply
        /// </summary>
        /// <param name="request">a WashSessionMessage request</param>
        /// <returns>a WashSessionMessage response</returns>
        private WashSessionMessage ExchangeMessage(WashSessionMessage request)
        {
            Log.Verbose("Sending message to wash: {0}", request);
            // Serialised before taking the lock, so only the pipe traffic is serialised between
            // callers.
            byte[] sendBuffer = request.ToByteArray();
            // Holding the lock from write to read keeps each reply paired with its own request
            // when several threads share this client.
            lock (m_mutex)
            {
                m_namedPipeClientStream.Write(sendBuffer, 0, sendBuffer.Length);
                m_namedPipeClientStream.Flush();
                // Blocks until the server has read every byte written, before the reply is read.
                m_namedPipeClientStream.WaitForPipeDrain();
                // Reads one whole reply message from the stream.
                var reply = WashSessionMessage.DeserializeMessage(m_namedPipeClientStream);
                Log.Verbose("Received reply from wash: {0}", reply);
                // An error reply becomes an exception carrying only the short message; the detail
                // goes to the log alone.
                if (reply is WashSessionErrorReply)
                {
                    WashSessionErrorReply error = (WashSessionErrorReply)reply;
                    Log.Error($"Wash returned error \'{error.ShortMessage}\'.  Details: {error.Detail}");
                    throw new Exception(error.ShortMessage);
                }
                return reply;
            }
        }

        /// <summary>
        /// Send the list of desktops information to wash service
        /// </summary>
        /// <param name="sessionId">The session id of current session</param>
        /// <param name="desktopInfoList">A dictionary contains desktop windows which the agent monitors</param>
        public static bool SendDesktopInfo(int sessionId, Dictionary<Guid,DesktopInfo> desktopInfoList, TimeSpan timeout)
        {
            // Every failure (no pipe, connect timeout, error reply, wrong reply type) is logged
            // and returned as false; nothing is thrown to the caller.
            try
            {
                Log.Verbose("sessionId = {0} connection timeout = {1} seconds", sessionId, timeout.TotalSeconds);
                // Each call opens its own connection, and the using block releases it on success
                // and on failure alike.
                using (var pipeClient = new WashSessionPipeClient(GetPipeName(sessionId)))
                {
                    pipeClient.Connect(timeout);

                    Log.Verbose("Connected to wash pipe server - sessionId = {0}", sessionId);

                    var request = new DesktopInfoUpdateWashRequest() { Desktops = new List<DesktopData>() };
                    // An empty dictionary still sends a request, with an empty desktop list.
                    foreach (DesktopInfo desktopWindow in desktopInfoList.Values)
                    {
                        request.Desktops.Add(desktopWindow.GetDesktopData());
                    }

                    Log.Verbose("Sending DesktopList to wash pipe server - sessionId = {0}", sessionId);
                    // send desktop list to wash, get reply
                    var reply = pipeClient.ExchangeMessage(request);
                    // Any reply of another type counts as a failure.
                    var confirmation = reply as DesktopInfoUpdateWashReply;
                    if (confirmation == null)
                    {
                        throw new Exception($"Unexpected reply: {reply} - sessionId = {sessionId}");
                    }
                    // The reply's error code is only logged; the method returns true whatever its
                    // value.
                    Log.Verbose("DesktopList sent to wash pipe server - sessionId = {0} Error Code = {1}", sessionId, confirmation.ErrorCode.ToString());
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception - sessionId = {0} error: {1}", sessionId, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Send the desktop switched event
        /// </summary>
        /// <param name="sessionId">The session id of current session</param>
        /// <param name="desktop">The activated desktop</param>
        public static bool SendDesktopSwitchInfo(int sessionId, DesktopInfo desktop, TimeSpan timeout)
        {
            try
            {
                Log.Verbose("sessionId = {0}, connection timeout = {1} seconds", sessionId, timeout.TotalSeconds);
                using (var pipeClient = new WashSessionPipeClient(GetPipeName(sessionId)))
                {
                    pipeClient.Connect(timeout);

                    Log.Verbose("Connected to wash pipe server - sessionId = {0}", sessionId);

                    // A null desktop throws here and is reported as false like any other failure.
                    var request = new DesktopSwitchWashRequest() { Desktop = desktop.GetDesktopData() };

                    Log.Verbose("Sending DesktopInfo to wash pipe server - sessionId = {0}", sessionId);

                    var reply = pipeClient.ExchangeMessage(request);
                    var confirmation = reply as DesktopSwitchWashReply;
                    if (confirmation == null)
                    {
                        throw new Exception($"Unexpected reply: {reply} - sessionId = {sessionId}");
                    }
                    Log.Verbose("DesktopInfo sent to wash pipe server - sessionId = {0}", sessionId);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception - sessionId = {0} error: {1}", sessionId, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Unlike the other senders this returns nothing, and failures are logged only at Verbose
        /// level, so the caller cannot tell whether the state was delivered.
        /// </summary>
        internal static void SendVideoAuditInfo(int sessionId, bool videoAudit, TimeSpan timeout)
        {
            try
            {
                Log.Verbose("sessionId={0} videoAudit={1} connection timeout={2} seconds", sessionId, videoAudit, timeout.TotalSeconds);
                using (var pipeClient = new WashSessionPipeClient(GetPipeName(sessionId)))
                {
                    pipeClient.Connect(timeout);

                    Log.Verbose("Connected to wash pipe server - sessionId={0}", sessionId);

                    var request = new VideoAuditUpdateWashRequest();
                    request.videoAudit = videoAudit;

                    Log.Verbose("Sending videoAudit:{0} to wash pipe server - sessionId={1}", videoAudit, sessionId);
                    var reply = pipeClient.ExchangeMessage(request);
                    var confirmation = reply as VideoAuditUpdateWashReply;
                    if (confirmation == null)
                    {
                        throw new Exception($"Unexpected reply: {reply} - sessionId = {sessionId}");
                    }
                    Log.Verbose("VideoAudit:{0} sent to sessionId={1}", videoAudit, sessionId);
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Exception - sessionId={0} error:{1}", sessionId, e.Message);
            }
        }

        /// <summary>
        /// Send a WashSession Reply to the pipe client.
        /// </summary>
        /// <param name="reply"></param>
        public void SendReply(WashSessionMessage reply)
        {
            // Writes one message and waits for it to be read; no reply is read back.
            ThrowIfDisposed();

            var writeData = reply.ToByteArray();
            WriteData(writeData);
        }

        /// <summary>
        /// Disconnect WashSession Pipe client.
        /// </summary>
        public void Disconnect()
        {
            // Disconnecting disposes the instance, so Connect cannot be called on it again.
            Dispose();
        }

        /// <summary>
        /// Is WashSession pipe in connected state?
        /// </summary>
        /// <returns>true if is client connected to server</returns>
        public bool IsConnected()
        {
            // Returns false rather than throwing when disposed or before Connect has created the
            // stream.
            return !m_disposed && m_namedPipeClientStream != null && m_namedPipeClientStream.IsConnected;
        }

        #endregion Methods

        //=============================================================
        // IDisposable Methods and Variables
        //=============================================================
        /// <summary>
        /// Dispose this WashPipe Clinet and all its members.
        /// </summary>
        public void Dispose()
        {
            Log.Verbose("Disposing the WashSessionPipeClient ");
            Dispose(true);
            // The stream is already released, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructors.
        /// </summary>
        ~WashSessionPipeClient()
        {
            // On the finalizer path the stream is left alone; it is a managed object with its own
            // cleanup, so this only marks the instance disposed.
            Dispose(false);
        }

        /// <summary>
        /// CreateClient.
        /// </summary>
        private void CreateClient()
        {
            // "." is the local machine. InOut carries both request and reply. Impersonation level
            // lets the server act as this client's identity.
            m_namedPipeClientStream = new NamedPipeClientStream(".", m_pipeName,
                PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
        }

        /// <summary>
        /// Writes bytes to pipe stream.
        /// </summary>
        /// <param name="data"></param>
        private void WriteData(byte[] data)
        {
            m_namedPipeClientStream.Write(data, 0, data.Length);
            m_namedPipeClientStream.Flush();
            // Returns only after the server has read all the bytes.
            m_namedPipeClientStream.WaitForPipeDrain();
        }

        /// <summary>
        /// Throws an <see cref="ObjectDisposedException"/> if this instance was disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (m_disposed)
                throw new ObjectDisposedException("SessionServer");
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_namedPipeClientStream != null)
                    {
                        m_namedPipeClientStream.Dispose();
                        // Cleared so IsConnected reports false afterwards.
                        m_namedPipeClientStream = null;
                    }
                }
                // Mark this instance as disposed so the clean-up code only executes once.
                m_disposed = true;
            }
        }

        /// <summary>
        /// Is this WashPipeClient disposed?
        /// </summary>
        private bool m_disposed;

        // Wash Pipe Client's NamedPipeClientStream.
        private NamedPipeClientStream m_namedPipeClientStream;

        private readonly string m_pipeName;
        /// <summary>
        /// Guards a single write-and-read exchange on the stream.
        /// </summary>
        private readonly object m_mutex = new object();

    }
}
