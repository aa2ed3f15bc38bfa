namespace Zalmevik.Server.RDP
{
    using Zalmevik.Server.Interface;

    /// <summary>
    /// Manages the RdpJumper
    /// </summary>
    public interface IRdpJumpManager
    {
        /// <summary>
        /// Gets the session for a particular token
        /// </summary>
        /// <param name="token">RDP token</param>
        /// <returns>JumpSession description</returns>
        JumpSessionDescription GetSession(string token);
    }
}
