using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Mandatory integrity level of a process (its token's integrity SID, S-1-16-RID)
    /// </summary>
    public enum IntegrityLevel
    {
        Untrusted,
        Low,
        Medium,
        High,
        System
    }

    /// <summary>
    /// Token work for starting processes for a client: copies of a token placed in a session,
    /// with another owner, with the client's logon SID allowed to use it, and the integrity level
    /// of a process.
    /// </summary>
    public static partial class ProcessCreator2
    {
        /// <summary>
        /// SECURITY_LOGON_TYPE values (LsaLogonUser)
        /// </summary>
        public enum SecurityLogonType
        {
            Interactive = 2,
            Network = 3,
            Batch = 4,
            Service = 5,
            Proxy = 6,
            Unlock = 7,
            NetworkCleartext = 8,
            NewCredentials = 9,
            RemoteInteractive = 10,
            CachedInteractive = 11,
            CachedRemoteInteractive = 12,
            CachedUnlock = 13
        }

        private const int TokenOwner = 4;
        private const int TokenIntegrityLevel = 25;
        private const uint TOKEN_QUERY = 0x0008;

        /// <summary>
        /// A primary copy of the token; the caller closes it
        /// </summary>
        public static IntPtr GetDuplicatedAccessToken(IntPtr token)
        {
            IntPtr copy;
            if (!DuplicateTokenEx(token, TOKEN_ALL_ACCESS, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out copy))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return copy;
        }

        /// <summary>
        /// A primary copy of the token placed in the session; the caller closes it
        /// </summary>
        public static IntPtr SetSession(IntPtr token, uint sessionId)
        {
            IntPtr copy = GetDuplicatedAccessToken(token);
            if (!SetTokenInformation(copy, TokenSessionId, ref sessionId, sizeof(uint)))
            {
                int error = Marshal.GetLastWin32Error();
                CloseHandle(copy);
                throw new Win32Exception(error);
            }
            return copy;
        }

        /// <summary>
        /// A primary copy of the token whose new objects get the owner (a group the token holds
        /// with the owner attribute); the caller closes it
        /// </summary>
        public static IntPtr SetOwner(IntPtr token, SerializableSid owner)
        {
            IntPtr copy = GetDuplicatedAccessToken(token);
            byte[] sid = new byte[owner.Value.BinaryLength];
            owner.Value.GetBinaryForm(sid, 0);
            GCHandle pinned = GCHandle.Alloc(sid, GCHandleType.Pinned);
            try
            {
                IntPtr tokenOwner = pinned.AddrOfPinnedObject();
                if (!SetTokenInformation(copy, TokenOwner, ref tokenOwner, IntPtr.Size))
                {
                    int error = Marshal.GetLastWin32Error();
                    CloseHandle(copy);
                    throw new Win32Exception(error);
                }
            }
            finally
            {
                pinned.Free();
            }
            return copy;
        }

        /// <summary>
        /// Lets the account (the client's logon SID) use the token: full access in the token
        /// object's own DACL
        /// </summary>
        public static void SetExtendedPermissions(IntPtr token, SecurityIdentifier sid)
        {
            const int DACL_SECURITY_INFORMATION = 4;
            int length;
            GetKernelObjectSecurity(token, DACL_SECURITY_INFORMATION, null, 0, out length);
            byte[] descriptor = new byte[length];
            if (!GetKernelObjectSecurity(token, DACL_SECURITY_INFORMATION, descriptor, length, out length))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            RawSecurityDescriptor security = new RawSecurityDescriptor(descriptor, 0);
            RawAcl dacl = security.DiscretionaryAcl ?? new RawAcl(GenericAcl.AclRevision, 1);
            dacl.InsertAce(dacl.Count, new CommonAce(AceFlags.None, AceQualifier.AccessAllowed, unchecked((int)TOKEN_ALL_ACCESS), sid, false, null));
            security.DiscretionaryAcl = dacl;
            byte[] updated = new byte[security.BinaryLength];
            security.GetBinaryForm(updated, 0);
            if (!SetKernelObjectSecurity(token, DACL_SECURITY_INFORMATION, updated))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// The integrity level of the process (its token's mandatory label)
        /// </summary>
        public static IntegrityLevel GetIntegrityLevel(IntPtr process)
        {
            IntPtr token;
            if (!OpenProcessToken(process, TOKEN_QUERY, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                int length;
                GetTokenInformation(token, TokenIntegrityLevel, IntPtr.Zero, 0, out length);
                IntPtr buffer = Marshal.AllocHGlobal(length);
                try
                {
                    if (!GetTokenInformation(token, TokenIntegrityLevel, buffer, length, out length))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    // TOKEN_MANDATORY_LABEL: SID_AND_ATTRIBUTES; the last sub-authority is the level's RID
                    SecurityIdentifier label = new SecurityIdentifier(Marshal.ReadIntPtr(buffer));
                    string[] parts = label.Value.Split('-');
                    int rid = int.Parse(parts[parts.Length - 1]);
                    if (rid >= 0x4000) return IntegrityLevel.System;
                    if (rid >= 0x3000) return IntegrityLevel.High;
                    if (rid >= 0x2000) return IntegrityLevel.Medium;
                    if (rid >= 0x1000) return IntegrityLevel.Low;
                    return IntegrityLevel.Untrusted;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetTokenInformation(IntPtr token, int infoClass, ref IntPtr info, int length);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int infoClass, IntPtr info, int length, out int returnLength);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetKernelObjectSecurity(IntPtr handle, int securityInformation, byte[] descriptor, int length, out int lengthNeeded);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetKernelObjectSecurity(IntPtr handle, int securityInformation, byte[] descriptor);
    }
}
