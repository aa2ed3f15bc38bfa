namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Session states.
    /// </summary>
    public enum State
    {
        // Note: Value should be kept in sync with db state values in 'SessionState' Table.

        /// <summary>
        /// The state of the session is unknown.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Session is in progress.
        /// </summary>
        InProgress = 0,

        /// <summary>
        /// Session was terminated normally.
        /// </summary>
        Terminated = 1,

        /// <summary>
        /// Session was terminated abnormally.
        /// </summary>
        Disconnected = 2,

        /// <summary>
        /// Session is completed.
        /// </summary>
        Completed = 3
    }
}
