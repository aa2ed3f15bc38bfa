/*
 * Talks to the local named pipe named by AgentSettings.PipeName and offers static checks of agent
 * configuration and state. A caller creates a client and calls one Connect overload, which opens a
 * fresh pipe stream and writes one authentication byte. After that, SendRequest serializes a
 * message and waits for the pipe to drain, and ReceiveReply decodes the answer and turns a
 * WdadErrorReply into an exception. The static helpers run that sequence over one short-lived
 * connection per call. Connect, ExchangeMessage, SendRequest and ReceiveReply throw
 * ObjectDisposedException after Dispose or Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAudit.Common.Dz
{
    public class WdadClient : IDisposable
    {
        #region public static functions
        /// <summary>
        /// True only when an installed version is recorded and either the installation ID is
        /// non-empty or a secured installation value is present. For example, a version with an
        /// empty GUID and an empty secured value gives false.
        /// </summary>
        public static bool IsWdadConfigured()
        {
            return !String.IsNullOrEmpty(AgentSettings.InstalledVersion) && (AgentSettings.InstallationId != Guid.Empty || 
                                                       !String.IsNullOrEmpty(AgentSettings.SecuredInstallation));
        }

        /// <summary>
        /// False whenever no process named wdad exists, whatever state is stored. Otherwise it is
        /// true only for Initializing (0x02).
        /// </summary>
        public static bool IsWdadInitializing()
        {
            if (Process.GetProcessesByName("wdad").Length == 0)
            {
                return false;
            }
            return ((AgentState)AgentSettings.CurrentStateInt) == AgentState.Initializing;
        }

        /// <summary>
        /// This also needs a wdad process. States above Initializing count as running except
        /// SpoolPartitionFull, so Running (0x09) and AwaitingCertificate (0x0b) give true, while
        /// Stopped (0x01), Initializing (0x02) and SpoolPartitionFull (0x08) give false.
        /// </summary>
        public static bool IsWdadRunning()
        {
            if( Process.GetProcessesByName("wdad").Length == 0 )
            {
                return false;
            }
            AgentState currentState = (AgentState)AgentSettings.CurrentStateInt;
            return (byte)currentState > (byte)AgentState.Initializing && currentState != AgentState.SpoolPartitionFull;
        }
        #endregion

        #region public functions
        public WdadClient()
        {
        }

        /// <summary>
        /// With no timeout, NamedPipeClientStream.Connect waits until the server is available. The
        /// authentication byte is written before any request can be sent.
        /// </summary>
        public void Connect()
        {
            ThrowIfDisposed();

            CreateClient();
                
            m_namedPipeClientStream.Connect();
            Authenticate();
            Log.Verbose("Connected to wdad");
        }

        public void Connect(TimeSpan timeout)
        {
            ThrowIfDisposed();

            CreateClient();
            // Throws an exception naming the pipe when NamedPipeDoesNotExist reports true for this
            // pipe and timeout, before any connect attempt is made.
            if ( Zalmevik.Garratia.WindowsApi.NamedPipeDoesNotExist(AgentSettings.PipeName, timeout) == true )
            {
                throw new Exception(String.Format("Named pipe server {0} has not yet been created.", AgentSettings.PipeName));
            }
            // The timeout is passed in whole milliseconds, so for example 1.5 s becomes 1500.
            m_namedPipeClientStream.Connect((int)timeout.TotalMilliseconds);
            Authenticate();
            Log.Verbose("Connected to wdad");
        }

        public WdadMessage ExchangeMessage(WdadMessage request)
        {
            ThrowIfDisposed();

            SendRequest(request);
            return ReceiveReply();
        }

        public void SendRequest(WdadMessage request)
        {
            ThrowIfDisposed();

            byte[] requestMessage = Serializable.Serialize(request);
            WriteData(requestMessage);
        }

        public WdadMessage ReceiveReply()
        {
            ThrowIfDisposed();

            // Reads the 16-bit ID and the body straight from the pipe with no length prefix, so
            // the reply must use the framing that Serialize produces.
            WdadMessage reply = WdadMessage.DeserializeMessage(m_namedPipeClientStream);

            // An error reply is logged with its short message and detail, then thrown as a plain
            // Exception carrying only the short message.
            if (reply is WdadErrorReply)
            {
                WdadErrorReply errorReply = (WdadErrorReply)reply;
                Log.Error(SafeFormat.Format("wdad returned error '{0}'.  Details: {1}", errorReply.ShortMessage, errorReply.Detail));
                throw new Exception(errorReply.ShortMessage);
            }
            return reply;
        }

        public void Disconnect()
        {
            // Disconnecting disposes the client, and this instance cannot connect again afterward.
            this.Dispose();
        }

        public bool IsConnected()
        {
            // False before any Connect, after disposal, or once the stream reports the pipe
            // closed.
            return (!m_disposed && m_namedPipeClientStream != null && m_namedPipeClientStream.IsConnected);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each helper opens its own connection and does one exchange, and the cast checks the
        /// reply type, so a different reply throws InvalidCastException. The using block disposes
        /// the client on every path.
        /// </summary>
        public static void UpdateAuditState(List<SessionAuditInfo> auditState, TimeSpan connectTimeout)
        {
            using (WdadClient client = new WdadClient())
            {
                client.Connect(connectTimeout);
                var request = new UpdateAuditStateRequest() { AuditState = auditState };

                _ = (UpdateAuditStateReply)client.ExchangeMessage(request);
            }
        }

        public static void SwitchDesktop(Int32 sessionId, string desktopName, Guid desktopGuid, TimeSpan connectTimeout)
        {
            using (WdadClient client = new WdadClient())
            {
                client.Connect(connectTimeout);
                var request = new SwitchDesktopRequest() { SessionId = sessionId, DesktopName = desktopName, DesktopGuid = desktopGuid};

                _ = (SwitchDesktopReply)client.ExchangeMessage(request);
            }
        }

        public static void SendAuditNotification(Int32 sessionId, string userSid, string desktopName, Guid desktopGuid, TimeSpan connectTimeout)	
        {
            using (WdadClient client = new WdadClient())
            {
                client.Connect(connectTimeout);
                var request = new SendAuditNotificationRequest() { SessionId = sessionId, UserSid = userSid, DesktopName = desktopName, DesktopGuid = desktopGuid };

                _ = (SendAuditNotificationReply)client.ExchangeMessage(request);
            }
        }

        /// <summary>
        /// The outputs are set only after a GetGpAuditInfoReply arrives. A connection failure or an
        /// error reply propagates as an exception instead.
        /// </summary>
        public static void GetGpAuditInfo(int sessionId, TimeSpan connectTimeout, out bool isGpOverrideAudit, out bool IsGpAudited)
        {
            using (WdadClient client = new WdadClient())
            {
                client.Connect(connectTimeout);

                var request = new GetGpAuditInfoRequest() { SessionId = sessionId };

                var reply = (GetGpAuditInfoReply)client.ExchangeMessage(request);
                isGpOverrideAudit = reply.IsGpOverrideAudit;
                IsGpAudited = reply.IsGpAudited;
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// On the finalizer path, Dispose(false) only marks the client disposed and leaves the
        /// stream untouched.
        /// </summary>
        ~WdadClient()
        {
            Dispose(false);
        }
        #endregion


        #region private functions

        private void CreateClient()
        {
            string serverName = ".";  // local machine
            // Each Connect creates a new stream, with Impersonation level so that the server may
            // impersonate this client's identity.
            m_namedPipeClientStream = new NamedPipeClientStream(serverName, AgentSettings.PipeName, 
                                                                PipeDirection.InOut, PipeOptions.None, 
                                                                TokenImpersonationLevel.Impersonation);
        }

        /// <summary>
        /// Writes a single zero byte, which each Connect overload sends right after the pipe
        /// connects and before any message.
        /// </summary>
        private void Authenticate()
        {
            byte[] authenticationBytes = new byte[1];
            WriteData(authenticationBytes);
        }


        private void WriteData(byte[] data)
        {
            m_namedPipeClientStream.Write(data, 0, data.Length);
            m_namedPipeClientStream.Flush();
            // Blocks until the server has read everything written, so a write returns only after
            // the peer has consumed the data.
            m_namedPipeClientStream.WaitForPipeDrain();
        }

        private void ThrowIfDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("WdadClient");
            }
        }

        /// <summary>
        /// Calls after the first do nothing. The stream is disposed and cleared only on the
        /// explicit Dispose path, never from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_namedPipeClientStream != null)
                    {
                        m_namedPipeClientStream.Dispose();
                        m_namedPipeClientStream = null;
                    }
                }
                m_disposed = true;
            }
        }
        #endregion

        #region private member variables
        /// <summary>
        /// Null until Connect and null again after Dispose, which is what IsConnected checks.
        /// </summary>
        private NamedPipeClientStream m_namedPipeClientStream;
        private bool m_disposed;
        #endregion
    }
}
