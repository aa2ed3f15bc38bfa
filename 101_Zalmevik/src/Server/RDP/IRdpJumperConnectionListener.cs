namespace Zalmevik.Server.RDP
{
    /// <summary>
    /// Uses CFAgent, Proxy is a consumer
    /// </summary>
    public interface IRdpJumperConnectionListener
    {
        /// <summary>
        /// Callback for when a forward connection is disconnected abnormally
        /// </summary>
        /// <param name="rdpJumperConnection">The RdpJumperConnection being disconnected</param>
        void Disconnected(RdpJumperConnection rdpJumperConnection);
    }
}
