namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Indicates the scope type of the DA Agent manage scope
    /// </summary>
    public enum ScopeType
    {
        /// <summary>
        /// The agent manage scope type is Windows domain
        /// </summary>
        Domain = 0,

        /// <summary>
        /// The agent manage scope type is Windows OU
        /// </summary>
        OU = 1,

        /// <summary>
        /// The agent manage scope type is Windows container
        /// </summary>
        Container = 2,

        /// <summary>
        /// The agent manage scope type is DA/Collector machine
        /// </summary>
        Computer = 3
    }
}
