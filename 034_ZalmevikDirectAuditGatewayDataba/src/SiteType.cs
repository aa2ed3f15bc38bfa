namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Indicates the site type of site table
    /// </summary>
    public enum SiteType
    {
        /// <summary>
        /// The site type is remote Active Directory site
        /// </summary>
        ADSite = 0,
        /// <summary>
        /// The site type is remote Audit Agent subnet
        /// </summary>
        Subnet = 1
    }
}
