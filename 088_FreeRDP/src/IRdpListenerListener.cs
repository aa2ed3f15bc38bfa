namespace FreeRDP
{
    /// <summary>
    /// Receives each accepted peer connection, and logs through the inherited ILogger.
    /// </summary>
    public interface IRdpListenerListener : ILogger
    {
        /// <summary>
        /// Invoked when an accepted peer connection is detected.
        /// </summary>
        /// <param name="rdpPeer">the accepted peer</param>
        void PeerAccepted(RdpPeer rdpPeer);
    }
}
