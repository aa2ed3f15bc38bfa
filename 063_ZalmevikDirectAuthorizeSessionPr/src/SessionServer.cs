using System;
using System.IO.Pipes;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Session.Common;

namespace Zalmevik.DirectAuthorize.Session.Process
{
    /// <summary>
    /// The dzsession end of the private pipe dzagent creates for it (DzSessionClient): connects,
    /// sends the one "ready" byte, then reads requests, hands them to SessionCore and writes the
    /// replies back.
    /// </summary>
    class SessionServer : IDisposable
    {
        private readonly string m_pipeName;
        private NamedPipeClientStream m_namedPipeClientStream;
        private SessionCore m_sessionCore;

        public SessionServer(string pipeName)
        {
            m_pipeName = pipeName;
        }

        public void Connect()
        {
            m_namedPipeClientStream = new NamedPipeClientStream(".", m_pipeName, PipeDirection.InOut);
            m_namedPipeClientStream.Connect((int)AgentSettings.DzSessionAcceptTimeout.TotalMilliseconds);
            m_sessionCore = new SessionCore();

            // dzagent waits for this byte before it sends its first request
            m_namedPipeClientStream.WriteByte(1);
            m_namedPipeClientStream.Flush();
        }

        public SessionMessage ReceiveRequest()
        {
            return SessionMessage.DeserializeMessage(m_namedPipeClientStream);
        }

        public SessionMessage ProcessMessage(SessionMessage request)
        {
            return m_sessionCore.ProcessMessage(request);
        }

        public void SendReply(SessionMessage reply)
        {
            byte[] data = reply.ToByteArray();
            m_namedPipeClientStream.Write(data, 0, data.Length);
            m_namedPipeClientStream.Flush();
        }

        public void Dispose()
        {
            if (m_sessionCore != null)
            {
                m_sessionCore.Dispose();
                m_sessionCore = null;
            }
            if (m_namedPipeClientStream != null)
            {
                m_namedPipeClientStream.Dispose();
                m_namedPipeClientStream = null;
            }
        }
    }
}
