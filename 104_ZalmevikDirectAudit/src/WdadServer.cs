using System;
using System.IO;
using System.IO.Pipes;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Dz;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit
{
    /// <summary>
    /// The agent's named pipe (AgentSettings.PipeName) that the DirectAuthorize agent and
    /// WdadClient talk to: after the client's one authentication byte, each WdadMessage request
    /// read is answered with the reply of Wdad.ProcessMessage, until the client closes.
    /// </summary>
    internal class WdadServer
    {
        private readonly Wdad m_wdad;
        private PipeServer m_pipeServer;

        public WdadServer(Wdad wdad)
        {
            m_wdad = wdad;
        }

        public void Start()
        {
            Log.Verbose("Starting the wdad pipe server '{0}'", AgentSettings.PipeName);
            m_pipeServer = new PipeServer(AgentSettings.PipeName, AgentSettings.NamedPipeListenerCount, Serve, null);
        }

        public void Stop()
        {
            if (m_pipeServer != null)
            {
                Log.Verbose("Stopping the wdad pipe server");
                m_pipeServer.Dispose();
                m_pipeServer = null;
            }
        }

        private void Serve(NamedPipeServerStream stream)
        {
            if (stream.ReadByte() < 0)
            {
                return;
            }
            while (stream.IsConnected)
            {
                WdadMessage request;
                try
                {
                    request = WdadMessage.DeserializeMessage(stream);
                }
                catch (EndOfStreamException)
                {
                    return;
                }
                byte[] reply = Serializable.Serialize(m_wdad.ProcessMessage(request));
                stream.Write(reply, 0, reply.Length);
                stream.Flush();
            }
        }
    }
}
