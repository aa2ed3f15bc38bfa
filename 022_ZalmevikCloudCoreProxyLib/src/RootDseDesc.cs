/*
 * Plain data holder of public string fields for naming contexts, DNS host name, server name and
 * highest committed USN; it has no logic.
 */
using System.Linq;
using System.DirectoryServices;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class RootDseDesc
    {
        // Retrieve from rootDSE
        public string DefaultNamingContext;
        public string DnsHostName;
        public string HighestCommittedUSN;
        public string RootDomainNamingContext;
        public string ServerName;
    }
}
