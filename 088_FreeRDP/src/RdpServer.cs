using System;
using System.Threading;

namespace FreeRDP
{
    /// <summary>
    /// The managed RDP server: a FreeRDP listener on ServerPort, with the TLS certificate and key
    /// given, served on a thread of its own; each client it accepts becomes an
    /// <see cref="RdpServerConnection"/> handed to the server's listener.
    /// </summary>
    public unsafe class RdpServer
    {
        private readonly IRdpServerListener m_listener;
        private readonly string m_certFile;
        private readonly string m_certKey;
        private freerdp_listener* m_native;
        private NativeCore.pPeerAccepted m_peerAccepted;
        private Thread m_thread;
        private volatile bool m_stopping;

        public RdpServer(IRdpServerListener listener, string certFile, string certKey)
        {
            m_listener = listener;
            m_certFile = certFile;
            m_certKey = certKey;
            ServerPort = 3389;
        }

        public int ServerPort { get; set; }

        public void Start()
        {
            m_native = NativeCore.freerdp_listener_new();
            if (m_native == null)
                throw new InvalidOperationException("FreeRDP could not make a listener");
            m_peerAccepted = PeerAccepted;
            m_native->PeerAccepted = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_peerAccepted);

            var open = (pListenerOpen)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(m_native->Open, typeof(pListenerOpen));
            open(m_native, null, (ushort)ServerPort);
            m_listener.Log(LogLevel.Debug, "RDP server listening on port {0}", ServerPort);

            m_stopping = false;
            m_thread = new Thread(Serve) { IsBackground = true, Name = "RdpServer " + ServerPort };
            m_thread.Start();
        }

        private void Serve()
        {
            var check = (pCheckFileDescriptor)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(m_native->CheckFileDescriptor, typeof(pCheckFileDescriptor));
            while (!m_stopping && check(m_native))
                Thread.Sleep(10);
        }

        private void PeerAccepted(freerdp_listener* listener, freerdp_peer* client)
        {
            NativeCore.freerdp_peer_context_new(client);
            NativeCore.freerdp_set_param_string(client->settings, NativeCore.CertificateFile, m_certFile);
            NativeCore.freerdp_set_param_string(client->settings, NativeCore.PrivateKeyFile, m_certKey);
            m_listener.ConnectionAccepted(new RdpServerConnection(new RdpPeer(client)));
        }

        public void Stop()
        {
            if (m_native == null)
                return;
            m_stopping = true;
            m_thread?.Join();
            var close = (pListenerClose)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(m_native->Close, typeof(pListenerClose));
            close(m_native);
            NativeCore.freerdp_listener_free(m_native);
            m_native = null;
        }
    }
}
