using Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// information about the client's context, used in loopback connections
    /// </summary>
    internal class LoopBackInfo
    {
        /// <summary>
        /// Get/set the client's LogonInfo
        /// </summary>
        public LogonInfo ClientLogonInfo { get; set; }

        /// <summary>
        /// Get/set ClientAccessToken
        /// </summary>
        public AccessTokenInfo ClientAccessToken { get; set; }
    }
}
