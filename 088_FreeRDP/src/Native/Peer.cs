namespace FreeRDP
{
    /// <summary>
    /// A client connection the native listener accepted (freerdp_peer). Its drawing and clipboard
    /// calls come in with the RDP jump server's callers (101 RdpJumper), which are not built yet.
    /// </summary>
    public unsafe class RdpPeer
    {
        public RdpPeer(freerdp_peer* peer)
        {
            Peer = peer;
        }

        public freerdp_peer* Peer { get; }
    }

    /// <summary>
    /// One accepted client connection of the RDP server, served over its peer.
    /// </summary>
    public class RdpServerConnection
    {
        public RdpServerConnection(RdpPeer peer)
        {
            Peer = peer;
        }

        public RdpPeer Peer { get; }
    }
}
