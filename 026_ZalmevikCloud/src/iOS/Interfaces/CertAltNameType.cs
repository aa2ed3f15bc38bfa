/*
 * Alternative name kinds paired with string values in RequestCertInfo; the values are sparse, so
 * keep them explicit.
 */
namespace Zalmevik.Cloud.iOS.Interfaces
{
    public enum CertAltNameType
    {
        Unknown = 0,
        EmailAddr = 2,
        DnsName = 3,
        DirectoryName = 5,
        IpAddr = 8,
        UserPrincipleName = 11
    }
}
