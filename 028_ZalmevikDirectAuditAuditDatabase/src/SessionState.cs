namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Session state
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// Invalid state
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Agent has not yet sent SessionSummary
        /// </summary>
        InProgress = 0,

        /// <summary>
        /// Agent has reported a normal close for the session
        /// </summary>
        Terminated = 1,

        /// <summary>
        /// Collector has disconnected from the agent and no new data/events have been 
        /// received for the session in nnn minutes, so it is assumed that session 
        /// services are no longer capturing activity
        /// </summary>
        Disconnected = 2,

        /// <summary>
        /// Collector has disconnected from the agent and no new data/events have been 
        /// received for the session in nnnn hours, so it is assumed that session 
        /// services are no longer running
        /// There is a possibility that additional audit information is available on the agent.
        /// </summary>
        Completed = 3,
    }
}
