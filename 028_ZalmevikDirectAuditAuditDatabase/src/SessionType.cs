namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Session Type
    /// </summary>
    public enum SessionType : byte
    {
        /// <summary>
        /// Indicates a Unix session
        /// </summary>
        Unix = 2,

        /// <summary>
        /// Indicates a Windows session
        /// </summary>
        Windows = 1,

        /// <summary>
        /// Indicates an X11 session
        /// </summary>
        X11 = 3,
    }
}
