namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Session status.
    /// </summary>
    public enum SessionStatus
    {
        /// <summary>
        /// Not manage by review.
        /// </summary>
        None = 0,
        /// <summary>
        /// The session is to be reviewed
        /// </summary>
        ToBeReviewed = 1,
        /// <summary>
        /// The session has been reviewed
        /// </summary>
        Reviewed = 2,
        /// <summary>
        /// The session is pending for action
        /// </summary>
        PendingForAction = 3,
        /// <summary>
        /// The session should be kept forever
        /// </summary>
        KeepForever = 4,
        /// <summary>
        /// The session is to be deleted
        /// </summary>
        ToBeDeleted = 5
    }
}
