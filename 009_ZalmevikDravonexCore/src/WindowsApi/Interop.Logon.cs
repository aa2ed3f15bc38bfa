using System;
using System.ComponentModel;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// LogonUser by logon type and provider, throwing the Win32 error (e.g. 1330 password
    /// expired) so callers can tell the failures apart; and the domain-join check.
    /// </summary>
    public static partial class Interop
    {
        public static partial class SafeNativeMethods
        {
            public enum LogonType
            {
                LOGON32_LOGON_INTERACTIVE = 2,
                Interactive = LOGON32_LOGON_INTERACTIVE,
                LOGON32_LOGON_NETWORK = 3,
                Network = LOGON32_LOGON_NETWORK,
                LOGON32_LOGON_BATCH = 4,
                Batch = LOGON32_LOGON_BATCH,
                LOGON32_LOGON_SERVICE = 5,
                Service = LOGON32_LOGON_SERVICE,
                LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
                NetworkCleartext = LOGON32_LOGON_NETWORK_CLEARTEXT,
                LOGON32_LOGON_NEW_CREDENTIALS = 9,
                NewCredentials = LOGON32_LOGON_NEW_CREDENTIALS
            }

            public enum LogonProvider
            {
                Default = 0,
                WinNT35 = 1,
                WinNT40 = 2,
                WinNT50 = 3
            }
        }

        public static SafeTokenHandle LogonUser(SafeNativeMethods.LogonType logonType, string userName, string domainName, string password)
        {
            return LogonUser(logonType, SafeNativeMethods.LogonProvider.Default, userName, domainName, password);
        }

        public static SafeTokenHandle LogonUser(SafeNativeMethods.LogonType logonType, SafeNativeMethods.LogonProvider provider, string userName, string domainName, string password)
        {
            SafeTokenHandle token;
            if (!SafeNativeMethods.LogonUser(userName, domainName, password, (int)logonType, (int)provider, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return token;
        }

        /// <summary>
        /// True when this machine is joined to an Active Directory domain.
        /// </summary>
        public static bool DomainJoinedCheck()
        {
            try
            {
                Domain.GetComputerDomain();
                return true;
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                return false;
            }
        }
    }
}
