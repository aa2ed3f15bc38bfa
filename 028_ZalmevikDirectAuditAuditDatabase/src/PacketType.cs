namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Packet Types
    /// </summary>
    public enum PacketType : int
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Resize Window
        /// </summary>
        ResizeWindow = 1,

        /// <summary>
        /// Standard In
        /// </summary>
        StandardIn = 2,

        /// <summary>
        /// Standard Out
        /// </summary>
        StandardOut = 3,

        /// <summary>
        /// Standard Error
        /// </summary>
        StandardError = 4
    }
}
