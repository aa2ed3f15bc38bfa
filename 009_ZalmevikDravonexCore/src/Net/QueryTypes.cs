namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// List of DNS query types.
    /// </summary>
    public enum QueryTypes : short
    {
        /// <summary>
        /// Implements the QueryTypes.
        /// </summary>
        DNS_TYPE_A = 0x0001,   // ipv4 address,
        /// <summary>
        /// Values are the DNS wire type codes, so they must not be renumbered; the underlying type
        /// is short to match a 16-bit type field.
        /// </summary>
        DNS_TYPE_NS = 0x0002,   //nameserver
        DNS_TYPE_CNAME = 0x0005,   // Cannonical Name
        DNS_TYPE_SOA = 0x0006,   // Start of authority
        DNS_TYPE_PTR = 0x000c,   // Pointer to reserved sub-address
        DNS_TYPE_HINFO = 0x000d,   //Host Information
        DNS_TYPE_MX = 0x000f,   // Mail host
        DNS_TYPE_TXT = 0x0010,   // Text
        DNS_TYPE_AAAA = 0x001c,   // ipv6 address
        DNS_TYPE_SRV = 0x0021,   // Service locator
    }

}
