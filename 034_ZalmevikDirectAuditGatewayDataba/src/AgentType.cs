namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Indicates the platform of an audit Agent.
    /// </summary>
    public enum AgentType : byte
    {
        /// <summary>
        /// Unknown type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Windows agent.
        /// </summary>
        Windows,

        /// <summary>
        /// Unix agent.
        /// </summary>
        Unix,
    }
}
