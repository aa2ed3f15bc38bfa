namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Indicates the trustee type of role member
    /// </summary>
    public enum TrusteeType
    {
        /// <summary>
        /// The role member is a Windows user
        /// </summary>
        User = 0,
        /// <summary>
        /// The role member is a Windows user group
        /// </summary>
        Group = 1
    }
}
