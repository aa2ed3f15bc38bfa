using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Account name lookups on this or a given computer (LookupAccountName)
    /// </summary>
    public static partial class Account
    {
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_NONE_MAPPED = 1332;
        private const int SidTypeGroup = 2;
        private const int SidTypeAlias = 4;

        /// <summary>
        /// The SID string of the account name as the system (null: this computer) resolves it; null
        /// when no account has that name
        /// </summary>
        public static string LookupAccountName(string systemName, string accountName)
        {
            int use;
            SecurityIdentifier sid = Lookup(systemName, accountName, out use);
            return sid == null ? null : sid.Value;
        }

        /// <summary>
        /// The name is a group of this computer (a local or built-in group)
        /// </summary>
        public static bool IsLocalGroup(string name)
        {
            int use;
            SecurityIdentifier sid = Lookup(null, name, out use);
            return sid != null && (use == SidTypeAlias || use == SidTypeGroup) && IsSidLocalAccount(sid);
        }

        private static SecurityIdentifier Lookup(string systemName, string accountName, out int use)
        {
            int sidLength = 0;
            int domainLength = 0;
            LookupAccountNameW(systemName, accountName, null, ref sidLength, null, ref domainLength, out use);
            int error = Marshal.GetLastWin32Error();
            if (error == ERROR_NONE_MAPPED)
                return null;
            if (error != ERROR_INSUFFICIENT_BUFFER)
                throw new Win32Exception(error);
            byte[] sid = new byte[sidLength];
            StringBuilder domain = new StringBuilder(domainLength);
            if (!LookupAccountNameW(systemName, accountName, sid, ref sidLength, domain, ref domainLength, out use))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return new SecurityIdentifier(sid, 0);
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupAccountNameW(string systemName, string accountName, byte[] sid, ref int sidLength,
            StringBuilder referencedDomainName, ref int referencedDomainNameLength, out int use);
    }
}
