namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Agent type
    /// </summary>
    public enum AgentType : byte
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Windows agent
        /// </summary>
        Windows = 1,

        /// <summary>
        /// Unix agent
        /// </summary>
        Unix = 2,
    }
}
