using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// A machine's local accounts over an IPC$ session (mpr/netapi32): connect as an account,
    /// look a user up, change or set its password; and finding a domain controller (DsGetDcName).
    /// Results carry the Win32 error as the status (0 is success; a user not found is
    /// STATUS_OBJECT_NAME_NOT_FOUND).
    /// </summary>
    public static partial class Interop
    {
        private const int NERR_UserNotFound = 2221;

        private static string IpcShare(string host) => @"\\" + host + @"\IPC$";

        public static WindowsStatus CreateIPCConnection(string host, string userName, string password)
        {
            var resource = new SafeNativeMethods.NETRESOURCE { dwType = 0, lpRemoteName = IpcShare(host) };
            return Status(SafeNativeMethods.WNetAddConnection2(ref resource, password, userName, 0));
        }

        public static WindowsStatus DeleteIPCConnection(string host)
        {
            return Status(SafeNativeMethods.WNetCancelConnection2(IpcShare(host), 0, true));
        }

        public static WindowsStatus CheckLocalUserExistsIpc(string host, string userName)
        {
            IntPtr info;
            int rc = SafeNativeMethods.NetUserGetInfo(@"\\" + host, userName, 0, out info);
            if (info != IntPtr.Zero)
                SafeNativeMethods.NetApiBufferFree(info);
            return rc == NERR_UserNotFound ? WindowsStatus.Create(SafeNativeMethods.NtStatus.STATUS_OBJECT_NAME_NOT_FOUND) : Status(rc);
        }

        public static WindowsStatus ChangeLocalUserPasswordIpc(string host, string userName, string oldPassword, string newPassword)
        {
            return Status(SafeNativeMethods.NetUserChangePassword(@"\\" + host, userName, oldPassword, newPassword));
        }

        public static WindowsStatus SetLocalUserPasswordIpc(string host, string userName, string newPassword)
        {
            var info = new SafeNativeMethods.USER_INFO_1003 { usri1003_password = newPassword };
            int parameterError;
            return Status(SafeNativeMethods.NetUserSetInfo(@"\\" + host, userName, 1003, ref info, out parameterError));
        }

        private static WindowsStatus Status(int win32Error) => WindowsStatus.Create((SafeNativeMethods.NtStatus)(uint)win32Error);

        public static partial class SafeNativeMethods
        {
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct NETRESOURCE
            {
                public int dwScope;
                public int dwType;
                public int dwDisplayType;
                public int dwUsage;
                public string lpLocalName;
                public string lpRemoteName;
                public string lpComment;
                public string lpProvider;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct USER_INFO_1003
            {
                public string usri1003_password;
            }

            [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
            public static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string userName, int flags);

            [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
            public static extern int WNetCancelConnection2(string name, int flags, bool force);

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetUserGetInfo(string serverName, string userName, int level, out IntPtr buffer);

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetUserChangePassword(string domainName, string userName, string oldPassword, string newPassword);

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetUserSetInfo(string serverName, string userName, int level, ref USER_INFO_1003 buffer, out int parameterError);

            [DllImport("netapi32.dll")]
            public static extern int NetApiBufferFree(IntPtr buffer);

            [Flags]
            public enum DcFlags : uint
            {
                DS_FORCE_REDISCOVERY = 0x00000001,
                DS_DIRECTORY_SERVICE_REQUIRED = 0x00000010,
                DS_GC_SERVER_REQUIRED = 0x00000040,
                DS_KDC_REQUIRED = 0x00000400,
                DS_RETURN_DNS_NAME = 0x40000000
            }

            /// <summary>
            /// The domain controller found; names come without the leading "\\".
            /// </summary>
            public class DomainControllerInfo
            {
                public string DomainControllerName;
                public string DomainControllerAddress;
                public string DomainName;
                public string DnsForestName;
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

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "DsGetDcNameW")]
            private static extern int DsGetDcNameNative(string computerName, string domainName, IntPtr domainGuid, string siteName, DcFlags flags, out IntPtr info);

            /// <summary>
            /// A domain controller of the domain with the given properties; a failure throws the
            /// Win32 error when <paramref name="throwOnError"/>, and gives null otherwise.
            /// </summary>
            public static DomainControllerInfo DsGetDcName(string computerName, string domainName, IntPtr domainGuid, string siteName, DcFlags flags, bool throwOnError)
            {
                IntPtr buffer;
                int rc = DsGetDcNameNative(computerName, domainName, domainGuid, siteName, flags, out buffer);
                if (rc != 0)
                {
                    if (throwOnError)
                        throw new Win32Exception(rc);
                    return null;
                }
                try
                {
                    var info = (DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure(buffer, typeof(DOMAIN_CONTROLLER_INFO));
                    return new DomainControllerInfo
                    {
                        DomainControllerName = info.DomainControllerName?.TrimStart('\\'),
                        DomainControllerAddress = info.DomainControllerAddress?.TrimStart('\\'),
                        DomainName = info.DomainName,
                        DnsForestName = info.DnsForestName
                    };
                }
                finally
                {
                    NetApiBufferFree(buffer);
                }
            }
        }
    }
}
