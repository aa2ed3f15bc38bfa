namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Session status
    /// </summary>
    public enum SessionStatus : byte
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Needs to be reviewed
        /// </summary>
        ToBeReviewed = 1,

        /// <summary>
        /// Reviewed
        /// </summary>
        Reviewed = 2,

        /// <summary>
        /// Pending for action
        /// </summary>
        PendingForAction = 3,

        /// <summary>
        /// Keep forever
        /// </summary>
        KeepForever = 4
    }
}
