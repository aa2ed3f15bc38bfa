/*
 * Builds a security context for a directory principal: its SID and, when the context is created
 * from a directory entry, the SIDs of the groups the principal belongs to. The static Impersonate
 * overloads act as factories. A name is resolved to a SID through NTAccount.Translate, and a SID
 * is wrapped as it is. A DirectoryEntry supplies its own SID plus its tokenGroups attribute, after
 * which the context is marked bound. TokenGroupsSids and Binded read the shared state under
 * m_bindingLock, and a name that cannot be resolved raises ClientContextBindingException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Zalmevik.DirectControl.Util.AD;
using Ctx = Zalmevik.DirectControl.Util.AD.ClientContext;

namespace Zalmevik.DirectControl.Util.AD
{
    class ClientContext
    {
        /// <summary>
        /// Holds private platform-invoke declarations and struct layouts for the Windows Authz,
        /// advapi32 and kernel32 security functions.
        /// </summary>
        private class Native
        {
            public const uint ERROR_SUCCESS = 0;
            public const int HR_ERROR_IO_PENDING = unchecked((int)0x800703e5);
            public const int HR_ERROR_MORE_DATA = unchecked((int)0x800700ea);
            public const int HR_ERROR_INSUFFICIENT_BUFFER = unchecked((int)0x8007007a);
            public const uint AUTHZ_RM_FLAG_NO_AUDIT = 0x0001;
            public const int S_OK = 0x00000000;
            public const int S_FALSE = 0x00000001;
            /// <summary>
            /// Serves as SizeConst for the fixed-length arrays in the structs below, so each of
            /// those arrays marshals exactly this many elements.
            /// </summary>
            public const int ANYSIZE_ARRAY = 50;

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct AUTHZ_RESOURCE_MANAGER_HANDLE
            {
                [MarshalAs(UnmanagedType.I4)]
                public int unused;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct AUTHZ_CLIENT_CONTEXT_HANDLE
            {
                [MarshalAs(UnmanagedType.I4)]
                public int unused;
            }

            /// <summary>
            /// Lays out two 32-bit halves sequentially, matching the native 64-bit locally unique
            /// identifier.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct LUID
            {
                public UInt32 LowPart;
                public Int32 HighPart;
            }

            public enum AUTHZ_CONTEXT_INFORMATION_CLASS
            {
                AuthzContextInfoUserSid = 1,
                AuthzContextInfoGroupsSids,
                AuthzContextInfoRestrictedSids,
                AuthzContextInfoPrivileges,
                AuthzContextInfoExpirationTime,
                AuthzContextInfoServerContext,
                AuthzContextInfoIdentifier,
                AuthzContextInfoSource,
                AuthzContextInfoAll,
                AuthzContextInfoAuthenticationId,
            }

            public struct LUID_AND_ATTRIBUTES
            {
                public LUID Luid;
                public UInt32 Attributes;
            }

            public struct TOKEN_PRIVIEGES
            {
                public UInt32 PrivilegeCount;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = ANYSIZE_ARRAY)]
                public LUID_AND_ATTRIBUTES[] Privileges;
            }

            public struct PRIVILEGE_SET
            {
                public UInt32 PrivilegeCount;
                public UInt32 Control;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = ANYSIZE_ARRAY)]
                public LUID_AND_ATTRIBUTES[] Privilege;
            }

            public struct SID_AND_ATTRIBUTES
            {
                public IntPtr Sid;
                public UInt32 Attributes;
            }
            public struct TOKEN_GROUPS
            {
                public UInt32 GroupCount;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = ANYSIZE_ARRAY)]
                public SID_AND_ATTRIBUTES[] Groups;
            }

            [DllImport("Authz.dll", EntryPoint = "AuthzInitializeResourceManager", SetLastError = true)]
            public static extern bool AuthzInitializeResourceManager(
                UInt32 flags,
                IntPtr pfnAccessCheck,
                IntPtr pfnComputeDynamicGroups,
                IntPtr pfnFreeDynamicGroups,
                IntPtr ResourceManagerName,
                ref AUTHZ_RESOURCE_MANAGER_HANDLE pAuthzResourceManager
            );

            [DllImport("Authz.dll", EntryPoint = "AuthzFreeResourceManager", SetLastError = true)]
            public static extern bool AuthzFreeResourceManager(
                AUTHZ_RESOURCE_MANAGER_HANDLE authzResourceManager
            );

            [DllImport("Authz.dll", EntryPoint = "AuthzInitializeContextFromSid", SetLastError = true)]
            public static extern bool AuthzInitializeContextFromSid(
                uint Flags,
                IntPtr UserSid,
                AUTHZ_RESOURCE_MANAGER_HANDLE AuthzResourceManager,
                IntPtr pExpirationTime,
                LUID Identifier,
                IntPtr DynamicGroupArgs,
                ref AUTHZ_CLIENT_CONTEXT_HANDLE pAuthzClientContext
            );

            [DllImport("Authz.dll", EntryPoint = "AuthzFreeContext", SetLastError = true)]
            public static extern bool AuthzFreeContext(
                   AUTHZ_CLIENT_CONTEXT_HANDLE authzCliCtx
            );

            [DllImport("Authz.dll", EntryPoint = "AuthzGetInformationFromContext", SetLastError = true)]
            public static extern bool AuthzGetInformationFromContext(
                AUTHZ_CLIENT_CONTEXT_HANDLE hAuthzClientContext,
                AUTHZ_CONTEXT_INFORMATION_CLASS InfoClass,
                uint BufferSize,
                ref uint pSizeRequired,
                IntPtr Buffer
            );

            [DllImport("Kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
            public static extern IntPtr LocalFree(IntPtr hMem);

            [DllImport("advapi32.dll", EntryPoint = "ConvertStringSidToSid", SetLastError = true)]
            public static extern bool ConvertStringSidToSid(
                 [MarshalAs(UnmanagedType.LPTStr)] string StringSid,
                 out IntPtr Sid
            );

            [DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSid", SetLastError = true)]
            public static extern bool ConvertSidToStringSid(
                IntPtr Sid,
                ref StringBuilder StringSid
                );

            [DllImport("advapi32.dll", EntryPoint = "FreeSid", SetLastError = true)]
            public static extern IntPtr FreeSid(IntPtr pSid);

            [DllImport("advapi32.dll", EntryPoint = "GetLengthSid", SetLastError = true)]
            public static extern UInt32 GetLengthSid(IntPtr pSid);

            [DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeName", SetLastError = true)]
            public static extern bool LookupPrivilegeName(
                 [MarshalAs(UnmanagedType.LPTStr)] string lpSystemName,
                 IntPtr lpLuid,
                 [MarshalAs(UnmanagedType.LPTStr)] string lpName,
                 ref uint cchName
                );
        }

        /// <summary>
        /// Holds the principal's own SID first, followed by its group SIDs, when the context is
        /// built from a directory entry. For the other Impersonate overloads it stays empty.
        /// </summary>
        private List<System.Security.Principal.SecurityIdentifier> m_sids;
        private List<System.Security.Principal.SecurityIdentifier> m_restrictedSids;
        private List<string> m_privileges;
        private System.Security.Principal.SecurityIdentifier m_sid;
        /// <summary>
        /// Only the directory-entry overload of Impersonate sets this. It is read through Binded
        /// under m_bindingLock.
        /// </summary>
        private bool m_binded;

        /// <summary>
        /// Windows specific
        /// </summary>
        /// <param name="upn"></param>
        /// <returns></returns>
        internal static Ctx Impersonate(string upn)
        {
            System.Security.Principal.SecurityIdentifier sid = GetSid(upn);

            return Impersonate(sid);
        }

        /// <summary>
        /// Windows Specific
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        internal static Ctx Impersonate(System.Security.Principal.SecurityIdentifier sid)
        {
            return new ClientContext(sid);
        }

        /// <summary>
        /// The entry's string SID becomes both the context SID and the first list element. One SID
        /// per tokenGroups value follows it.
        /// </summary>
        internal static Ctx Impersonate(System.DirectoryServices.DirectoryEntry principcalEntry)
        {
            string userSid = DirectoryServices.GetStringSid(principcalEntry);
            
            System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier(userSid);

            List<System.Security.Principal.SecurityIdentifier> sids = new List<System.Security.Principal.SecurityIdentifier>();
            sids.Add(sid);

            // Obtaining sids(token groups) from user entry
            DirectoryEntryEx.RefreshCache(principcalEntry, new string[] { "tokenGroups" });
            // tokenGroups is a constructed attribute that the directory returns only when it is
            // named explicitly in RefreshCache, which is why the cache is refreshed for it before
            // reading.
            object[] results = DirectoryEntryEx.GetProperties(principcalEntry, "tokenGroups").Value as object[];
            // A null or empty result leaves only the principal's own SID in the list.
            if (results != null && results.Length > 0)
            {
                // If the elements are single bytes, the whole array is read as one binary SID.
                // Otherwise each element must be a byte[] holding one SID, and any other element
                // type makes the cast throw InvalidCastException.
                if (results[0] is byte)
                {
                    System.Security.Principal.SecurityIdentifier tokenGroup = new System.Security.Principal.SecurityIdentifier(
                        Array.ConvertAll(results, delegate(object b) { return (byte)b; }), 0);
                    sids.Add(tokenGroup);
                }
                else
                {
                    foreach (object o in results)
                    {
                        byte[] tokenGroupData = (byte[])o;

                        System.Security.Principal.SecurityIdentifier tokenGroup = new System.Security.Principal.SecurityIdentifier(tokenGroupData, 0);
                        sids.Add(tokenGroup);
                    }
                }
            }

            // The object initializer runs after the constructor, replacing its empty list with the
            // collected SIDs and marking the context bound.
            return new ClientContext(sid) { m_sids = sids, m_binded = true };
        }


        /// <summary>
        /// Only IdentityNotMappedException is caught. It is logged and rethrown as
        /// ClientContextBindingException with the original as the inner exception, while any other
        /// exception from NTAccount or Translate passes through unchanged.
        /// </summary>
        private static System.Security.Principal.SecurityIdentifier GetSid(string upn)
        {
            System.Security.Principal.SecurityIdentifier sid = null;
            try
            {
                System.Security.Principal.NTAccount username = new System.Security.Principal.NTAccount(upn);
                // Parse sid from username
                sid = (System.Security.Principal.SecurityIdentifier)username.Translate(typeof(System.Security.Principal.SecurityIdentifier));
            }
            catch (System.Security.Principal.IdentityNotMappedException e)
            {
                Trace.Error(string.Format("Failed to map '{0}' as domain user", upn), e);
                throw new ClientContextBindingException(string.Format("Failed to map '{0}' as domain user", upn), e);
            }
            return sid;
        }

        /// <summary>
        /// Instance field initializers run before the constructor body, so this lock exists in
        /// every instance, including those set up by an object initializer.
        /// </summary>
        private object m_bindingLock = new object();

        /// <summary>
        /// Takes only the SID from the caller. The instance starts unbound with empty SID,
        /// restricted-SID and privilege lists.
        /// </summary>
        internal ClientContext(System.Security.Principal.SecurityIdentifier sid)
        {
            m_sid = sid;
            m_sids = new List<System.Security.Principal.SecurityIdentifier>();
            m_restrictedSids = new List<System.Security.Principal.SecurityIdentifier>();
            m_privileges = new List<string>();
            m_binded = false;
        }

        internal void Bind()
        {
        }

        void AzManBind()
        {
        }

        void LdapBind()
        {
            if (Binded)
            {
                return;
            }
        }

        /// <summary>
        /// Return token groups sid, sid[0] will be primary group of the principal
        /// </summary>
        public System.Security.Principal.SecurityIdentifier[] TokenGroupsSids
        {
            // Returns a new array of new SecurityIdentifier objects rebuilt from the stored SIDs,
            // so callers cannot alter m_sids through the result. The copy is made under
            // m_bindingLock. By the code, index 0 is the principal's own SID for a directory-entry
            // context, and the array is empty for contexts from the other overloads.
            get
            {
                Bind();
                System.Security.Principal.SecurityIdentifier[] sids = null;
                lock (m_bindingLock)
                {
                    sids = new System.Security.Principal.SecurityIdentifier[m_sids.Count];
                    for (int i = 0; i < m_sids.Count; i++)
                    {
                        // BinaryLength sizes the buffer exactly. GetBinaryForm writes the SID at
                        // offset 0, where the constructor reads it back.
                        byte[] sidBytes = new byte[m_sids[i].BinaryLength];
                        m_sids[i].GetBinaryForm(sidBytes, 0);
                        sids[i] = new System.Security.Principal.SecurityIdentifier(sidBytes, 0);
                    }
                }
                return sids;
            }
        }

        /// <summary>
        /// not implemented
        /// </summary>
        public System.Security.Principal.SecurityIdentifier[] DenyOnlySids
        {
            get
            {
                return new System.Security.Principal.SecurityIdentifier[0];
            }
        }

        /// <summary>
        /// not implemented
        /// </summary>
        public System.Security.Principal.SecurityIdentifier[] RestrictedGroupSids
        {
            get
            {
                return new System.Security.Principal.SecurityIdentifier[0];
            }
        }

        /// <summary>
        /// not implemented
        /// </summary>
        public string[] Privileges
        {
            get
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Reads m_binded under the same lock that guards the copy made in TokenGroupsSids.
        /// </summary>
        internal bool Binded
        {
            get
            {
                bool result = false;
                lock (m_bindingLock)
                {
                    result = m_binded;
                }
                return result;
            }
        }
    }

    /// <summary>
    /// Thrown by GetSid when a principal name cannot be mapped to a SID. The protected constructor
    /// lets the serialization runtime rebuild the exception, as [Serializable] exceptions require.
    /// </summary>
    [Serializable]
    class ClientContextBindingException : System.ApplicationException
    {
        public ClientContextBindingException()
        {
        }
        public ClientContextBindingException(string message)
            : base(message)
        {
        }
        public ClientContextBindingException(string message, Exception inner)
            : base(message, inner)
        {
        }
        protected ClientContextBindingException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
