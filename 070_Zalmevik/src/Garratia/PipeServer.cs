using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Serves a named pipe with a number of listening instances; each connected client is
    /// handed to the connect handler on its own thread, and the instance listens again after.
    /// </summary>
    public class PipeServer : IDisposable
    {
        private readonly string m_name;
        private readonly Action<NamedPipeServerStream> m_handler;
        private readonly PipeSecurity m_security;
        private readonly List<Thread> m_listeners = new List<Thread>();
        private readonly List<NamedPipeServerStream> m_streams = new List<NamedPipeServerStream>();
        private volatile bool m_stopping;

        public PipeServer(string name, int listenerCount, Action<NamedPipeServerStream> handler, PipeSecurity security)
        {
            m_name = name;
            m_handler = handler;
            m_security = security;
            for (int i = 0; i < Math.Max(1, listenerCount); i++)
            {
                Thread listener = new Thread(Listen);
                listener.IsBackground = true;
                listener.Name = SafeFormat.Format("{0} listener {1}", name, i);
                m_listeners.Add(listener);
                listener.Start();
            }
        }

        private void Listen()
        {
            while (!m_stopping)
            {
                NamedPipeServerStream stream = null;
                try
                {
                    stream = m_security == null
                        ? new NamedPipeServerStream(m_name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message, PipeOptions.Asynchronous)
                        : new NamedPipeServerStream(m_name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 0, 0, m_security);
                    lock (m_streams)
                    {
                        m_streams.Add(stream);
                    }
                    stream.WaitForConnection();
                    m_handler(stream);
                }
                catch (Exception e)
                {
                    ZalmevikException.RethrowTerminationException(e);
                    if (!m_stopping)
                    {
                        Log.Error("Pipe server '{0}': {1}", m_name, e);
                        Thread.Sleep(1000);
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        lock (m_streams)
                        {
                            m_streams.Remove(stream);
                        }
                        stream.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The client's identity, taken by impersonating it for a moment.
        /// </summary>
        public static WindowsIdentity GetClientIdentity(NamedPipeServerStream stream)
        {
            WindowsIdentity identity = null;
            stream.RunAsClient(delegate { identity = WindowsIdentity.GetCurrent(TokenAccessLevels.Query | TokenAccessLevels.Duplicate); });
            return identity;
        }

        public void Dispose()
        {
            m_stopping = true;
            lock (m_streams)
            {
                foreach (NamedPipeServerStream stream in m_streams)
                {
                    stream.Dispose();
                }
            }
        }
    }
}
