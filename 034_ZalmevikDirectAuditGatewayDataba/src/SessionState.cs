namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// State of Session. 
    /// </summary>
    public enum SessionState
    {
        /// <summary> 
        /// State unknown. 
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Session is in progress.
        /// </summary>
        InProgress = 0x00,

        /// <summary>
        /// Session was terminated by a policy or program.
        /// </summary>
        Terminated = 0x01,

        /// <summary>
        /// Session has been disconnected by the user.
        /// </summary>
        Disconnected = 0x02,

        /// <summary>
        /// Session was completed. Audited connection shut down regularly.
        /// </summary>
        Completed = 0x03
    }
}
