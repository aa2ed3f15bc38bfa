namespace Zalmevik.DirectAudit.AuditDatabase {
    /// <summary>
    /// VideoCaptureState Enumeration
    /// </summary>
    public enum VideoCaptureState : byte {
        /// <summary>
        /// Disabled
        /// </summary>
        Disabled = 0, 
        /// <summary>
        /// Enabled
        /// </summary>
        Enabled = 1, 
        /// <summary>
        /// Default
        /// </summary>
        Default = 2, 
    }
}
