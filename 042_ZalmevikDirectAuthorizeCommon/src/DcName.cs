using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Domain controller locator lookups (DsGetDcName)
    /// </summary>
    public static class DcName
    {
        private const uint DS_RETURN_FLAT_NAME = 0x80000000;

        /// <summary>
        /// The NetBIOS name of the domain with the DNS name
        /// </summary>
        public static string GetNetBiosName(string domainName)
        {
            IntPtr info;
            int error = DsGetDcName(null, domainName, IntPtr.Zero, null, DS_RETURN_FLAT_NAME, out info);
            if (error != 0)
                throw new Win32Exception(error);
            try
            {
                return ((DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure(info, typeof(DOMAIN_CONTROLLER_INFO))).DomainName;
            }
            finally
            {
                NetApiBufferFree(info);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DOMAIN_CONTROLLER_INFO
        {
            public string DomainControllerName;
            public string DomainControllerAddress;
            public uint DomainControllerAddressType;
            public Guid DomainGuid;
            public string DomainName;
            public string DnsForestName;
            public uint Flags;
            public string DcSiteName;
            public string ClientSiteName;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int DsGetDcName(string computerName, string domainName, IntPtr domainGuid, string siteName, uint flags, out IntPtr domainControllerInfo);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);
    }
}
