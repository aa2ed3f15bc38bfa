using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.DirectoryServices;
using System.Runtime.InteropServices;

using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// This class represents the client context which the server AD runs in the context of domain account. All client request will
    /// be limited to the rights granted to the client account.
    /// 
    /// For the specified upn, this class will resolve and construct all SIDs in the TokenGroups associated with the upn. 
    /// For each SID, this class also enumerate and construct all the privileges granted to the SID.
    /// </summary>
    internal class ClientContext
    {
        /// <summary>
        /// This is a internal kernel only class, no need to document
        /// </summary>
        private class Native
        {
            /// <summary>
            /// ERROR_SUCCESS returned from kernel if success
            /// </summary>
            public const uint ERROR_SUCCESS = 0;

            /// <summary>
            /// r Unmanaged Resource Manager Flag
            /// </summary>
            public const uint AUTHZ_RM_FLAG_NO_AUDIT = 0x1;

            /// <summary>
            /// HRESULT success
            /// </summary>
            public const int S_OK = 0;

            /// <summary>
            /// HRESULT false
            /// </summary>
            public const int S_FALSE = 1;

            /// <summary>
            /// AuthzInitializeResourceManager ApI, defined in Authz.dll
            /// </summary>
            /// <param name="flags">flags</param>
            /// <param name="pfnAccessCheck">NULL</param>
            /// <param name="pfnComputeDynamicGroups">NULL</param>
            /// <param name="pfnFreeDynamicGroups">NULL</param>
            /// <param name="ResourceManagerName">NULL</param>
            /// <param name="pAuthzResourceManager">[out] Authz resource manager object</param>
            /// <returns>TRUE if OK, FALSE if error</returns>
            [DllImport("Authz.dll",
                SetLastError = true)]
            public static extern bool AuthzInitializeResourceManager(
            uint flags,
            IntPtr pfnAccessCheck,
            IntPtr pfnComputeDynamicGroups,
            IntPtr pfnFreeDynamicGroups,
            IntPtr ResourceManagerName,
            ref AUTHZ_RESOURCE_MANAGER_HANDLE pAuthzResourceManager
            );

            /// <summary>
            /// AuthzFreeResourceManager API, defined in Authz.dll
            /// </summary>
            /// <param name="authzResourceManager">Resource manager object</param>
            /// <returns>TRUE if OK, FALSE if error</returns>
            [DllImport("Authz.dll",
                SetLastError = true)]
            public static extern bool AuthzFreeResourceManager(
             AUTHZ_RESOURCE_MANAGER_HANDLE authzResourceManager   // Authz resource manager
             );

            /// <summary>
            /// AuthzInitializeContextFromSid API defined in Authz.dll
            /// </summary>
            /// <param name="Flags">flags</param>
            /// <param name="UserSid">[in] User sid</param>
            /// <param name="AuthzResourceManager">[in] Resourcemanage object</param>
            /// <param name="pExpirationTime">NULL</param>
            /// <param name="Identifier">Local lsa</param>
            /// <param name="DynamicGroupArgs">NULL</param>
            /// <param name="pAuthzClientContext">[out]client context</param>
            /// <returns>TRUE if OK, FALSE if error</returns>
            [DllImport("Authz.dll",
                SetLastError = true)]
            public static extern bool AuthzInitializeContextFromSid(
                uint Flags,
                System.IntPtr UserSid,
                AUTHZ_RESOURCE_MANAGER_HANDLE AuthzResourceManager,
                System.IntPtr pExpirationTime,
                LUID Identifier,
                System.IntPtr DynamicGroupArgs,
                ref AUTHZ_CLIENT_CONTEXT_HANDLE pAuthzClientContext
                );

            /// <summary>
            /// AuthzFreeContext API defined in Authz.dll
            /// </summary>
            /// <param name="authzCliCtx">client context</param>
            /// <returns>TRUE if OK, FALSE if error</returns>
            [DllImport("Authz.dll",
               SetLastError = true)]
            public static extern bool AuthzFreeContext(
               AUTHZ_CLIENT_CONTEXT_HANDLE authzCliCtx   // Authz client context
               );

            /// <summary>
            /// AuthzGetInformationFromContext API defined in Authz.dll
            /// </summary>
            /// <param name="hAuthzClientContext">client context</param>
            /// <param name="InfoClass">Type of information to be queried</param>
            /// <param name="BufferSize">buffer size</param>
            /// <param name="pSizeRequired">[out] size of buffer required</param>
            /// <param name="Buffer">[out] Buffer for returned data</param>
            /// <returns>TRUE if OK, FALSE if error</returns>
            [DllImport("Authz.dll",
                 SetLastError = true)]
            public static extern bool AuthzGetInformationFromContext(
                AUTHZ_CLIENT_CONTEXT_HANDLE hAuthzClientContext,
                AUTHZ_CONTEXT_INFORMATION_CLASS InfoClass,
                uint BufferSize,
                ref uint pSizeRequired,
                IntPtr Buffer
                );

            /// <summary>
            /// LocalFree API defined in kernel32
            /// </summary>
            /// <param name="hMem">HANDLE to local memory object</param>
            /// <returns>HANDLE to local memory object or NULL if freeing OK</returns>
            [DllImport("Kernel32.dll",
                SetLastError = true)]
            public static extern System.IntPtr LocalFree(
                System.IntPtr hMem
                );

            /// <summary>
            /// ConvertStringSidToSid API defined in kernel32
            /// </summary>
            /// <param name="StringSid">String form of SID</param>
            /// <param name="Sid">[out] Pointer to SID</param>
            /// <returns>HANDLE to local memory object or NULL if freeing OK</returns>
            /// <remarks>
            /// This function allocated memory for the Sid using LocalAlloc().
            /// </remarks>
            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool ConvertStringSidToSid(System.String StringSid, out System.IntPtr Sid);

            /// <summary>
            /// ConvertSidToStringSid API defined in advapi32.dll
            /// </summary>
            /// <param name="Sid">SID pointer</param>
            /// <param name="StringSid">[out] Pointer to string form of SID</param>
            /// <returns>TRUE if success, FALSE if error</returns>
            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool ConvertSidToStringSid(IntPtr Sid, ref StringBuilder StringSid);

            /// <summary>
            /// FreeSid API defined in kernel32
            /// </summary>
            /// <param name="pSid">SId to be freed</param>
            /// <returns>NULL if success, OTHERWISE if error</returns>
            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern IntPtr FreeSid(IntPtr pSid);

            /// <summary>
            /// GetLengthSid API defined in kernel32
            /// </summary>
            /// <param name="pSid">Length of SID</param>
            /// <returns>Length of SID</returns>
            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern uint GetLengthSid(IntPtr pSid);

            /// <summary>
            /// LookupPrivilegeName API defined in Advapi32.dll
            /// </summary>
            /// <param name="lpSystemName">Name of system to lookup on, NULL for current server</param>
            /// <param name="lpLuid">LUID</param>
            /// <param name="lpName">[out] local buffer for privilege name lookup</param>
            /// <param name="cchName">[out] size of name buffer for lookup</param>
            /// <returns>TRUE if success, FALSE if error</returns>
            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool LookupPrivilegeName(
                        string lpSystemName,
                        IntPtr lpLuid,
                        string lpName,
                        ref uint cchName);


            #region Native structs and enums

            /// <summary>
            /// Authz resource manger handle
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct AUTHZ_RESOURCE_MANAGER_HANDLE
            {
                /// <summary>
                /// See the documentation of the original struct definition in MSDN
                /// </summary>
                [MarshalAs(UnmanagedType.I4)]
                public int unused;
            }

            /// <summary>
            /// Authz client context handle
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct AUTHZ_CLIENT_CONTEXT_HANDLE
            {
                /// <summary>
                /// See the documentation of the original struct definition in MSDN
                /// </summary>
                [MarshalAs(UnmanagedType.I4)]
                public int unused;
            }

            /// <summary>
            /// Authz information classes enumeration
            /// </summary>
            public enum AUTHZ_CONTEXT_INFORMATION_CLASS
            {
                /// <summary>
                /// The numbering starts at 1 and each following member goes up by one, matching the
                /// native information class values, so members must not be reordered or inserted.
                /// </summary>
                AuthzContextInfoUserSid = 1,            // SID in PSID form.
                AuthzContextInfoGroupsSids,             // Groups - in TOKEN_GROUPS form.
                AuthzContextInfoRestrictedSids,         // Restricted SIDs - in TOKEN_GROUPS form.
                AuthzContextInfoPrivileges,             // Privilieges - in TOKEN_PRIVILEGES form.
                AuthzContextInfoExpirationTime,         // Expiration time - only valid for a client context.
                AuthzContextInfoServerContext,          // PContext of server.
                AuthzContextInfoIdentifier,             // A LUID for the context.
                AuthzContextInfoSource,                 // The source of the context.
                AuthzContextInfoAll,                    // All Authz information - AUTHZ_INFO_CTX_ALL in structure form.
                AuthzContextInfoAuthenticationId        // The client's authentication id, as a LUID.
            }

            /// <summary>
            /// Locally unique identifier for the account under which AD runs
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct LUID
            {
                public UInt32 LowPart;
                public Int32 HighPart;
            }
            /// <summary>
            /// This structure describes a ID and its assoicated privilieges
            /// </summary>
            public struct LUID_AND_ATTRIBUTES
            {
                public LUID Luid;
                public uint Attributes;
            }

            /// <summary>
            /// This structure describes the privileges granted to a ID
            /// </summary>
            public struct PRIVILEGE_SET
            {
                public uint PrivilegeCount;
                public uint Control;
                /// <summary>
                /// ByValArray needs a fixed size for marshalling; SizeConst 100 caps how many
                /// entries a marshalled copy of this struct can hold.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
                public LUID_AND_ATTRIBUTES[] Privilege;
            }

            /// <summary>
            /// This structures represents a SID and the attributes for it
            /// </summary>
            public struct SID_AND_ATTRIBUTES
            {
                public IntPtr Sid;
                public uint Attributes;
            }

            /// <summary>
            /// This structure represents all the groups associated with an sid
            /// </summary>
            public struct TOKEN_GROUPS
            {
                public uint GroupCount;
                /// <summary>
                /// The managed copy holds at most 100 groups; GroupCount says how many of those
                /// slots are in use.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
                public SID_AND_ATTRIBUTES[] Groups;
            }

            /// <summary>
            /// This structructure represents all the privilieges granted to a SID
            /// </summary>
            public struct TOKEN_PRIVIEGES
            {
                public uint PrivilegeCount;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
                public LUID_AND_ATTRIBUTES[] Privileges;
            }

        }

        #endregion Native structs and enums

        // Represents the SID of upn
        private SecurityIdentifier m_trusteeSid;

        // Represents the hostname of the server
        private string m_serverHostName;

        // The token information is queried and cached in this object, which is shared by all threads.
        // To ensure the query of token info doesn't occur simultaneously between
        // LDAP thread and AzMan thread, uses a lock here to protect it.
        private object m_bindingLock = new object();

        /// <summary>
        /// This enum represents the binding type. To be extensible and testable, every kind of client
        /// context binding should provide the token groups, token restricted sids and privilieges for
        /// specified username. This cannot be implemented easily because the binding is operation dependent. For
        /// example, in AzMan binding, to query the client context sometimes we need impersonate as the user. 
        /// For convience, we use different binding type.
        /// </summary>
        private enum BindType
        {
            /// <summary>
            /// AzMan context binding
            /// </summary>
            AzMan = 0,

            /// <summary>
            /// Ldap context binding
            /// </summary>
            Ldap = 1
        }

        // The client context binding type
        private BindType m_bindType;
        // Is the token groups, privilieges collected.
        private bool m_binded;

        // Represents all the token group SIDs
        private List<SecurityIdentifier> m_tokenGroupSids;

        // Represents all the restricted group SIDs
        private List<SecurityIdentifier> m_restrictedSids;

        // Represents all the privileges
        private List<string> m_privileges;

        /// <summary>
        /// Using UPN to impersonate, the client context restriction policy will be enforced.
        /// </summary>
        /// <param name="upn">User principal name (subject to all client context restriction policy)</param>
        /// <returns>Client context object</returns>
        internal static ClientContext Impersonate(string upn)
        {
            // Resolving the UPN happens here, before the context exists, so an unmapped name fails
            // with ClientContextBindingException instead of yielding a context with no SID.
            return Impersonate(GetSid(upn));
        }

        /// <summary>
        /// This method will construct a client context object using the
        /// security identifier of the target principal.
        /// </summary>
        /// <param name="sid">Security identifier (subject to all client context restriction policy)</param>
        /// <returns>Client context object</returns>
        internal static ClientContext Impersonate(SecurityIdentifier sid)
        {
            // No directory work happens at construction; the lists are filled lazily by Bind on
            // first property access.
            return new ClientContext()
            {
                m_trusteeSid = sid,
                m_bindType = BindType.AzMan
            };
        }

        /// <summary>
        /// This method will construct the client context against 
        /// a target directory principalEntry.
        /// Use case: 
        /// if we want to build a client context of any domain user from the
        /// perspective of the connected ldap user.
        /// </summary>
        /// <param name="principalEntry">Principal entry (subject to all client context restriction policy)</param>
        /// <returns>Client context object</returns>
        internal static ClientContext Impersonate(DirectoryObject principalEntry)
        {
            // The SID and host name are captured now, so later binding talks to the same server
            // the principal entry was read from.
            return new ClientContext()
            {
                m_trusteeSid = (SecurityIdentifier)principalEntry.Properties[AttributeType.ObjectSid],
                m_serverHostName = principalEntry.DirectoryService.ServerHostName,
                m_bindType = BindType.Ldap
            };
        }

        /// <summary>
        /// Get the sid of current principal using .NET Security.Acl class
        /// </summary>
        /// <param name="upn">user principal name (domain sid resolution)</param>
        /// <returns>Security identifier of the user principal</returns>
        private static SecurityIdentifier GetSid(string upn)
        {
            SecurityIdentifier sid = null;
            try
            {
                // Translate can also throw exceptions other than IdentityNotMappedException, and
                // those propagate unwrapped.
                sid = (SecurityIdentifier)(new NTAccount(upn)
                    .Translate(typeof(SecurityIdentifier)));
            }
            catch (IdentityNotMappedException e)
            {
                Log.Information("Failed to resolve sid of user {0}, {1}",
                    upn, e);
                // The original exception is kept as the inner exception so the cause of the
                // mapping failure is not lost.
                throw new ClientContextBindingException(
                    string.Format(
                    "Failed to resolve SID of user {0}",
                    upn),
                    e);
            }
            return sid;
        }

        /// <summary>
        /// Constructor of the ClientContext object
        /// </summary>
        internal ClientContext()
        {
            // All lists start empty and the context starts unbound; the properties return empty
            // arrays, never null, until a bind adds entries.
            m_tokenGroupSids = new List<SecurityIdentifier>();
            m_restrictedSids = new List<SecurityIdentifier>();
            m_privileges = new List<string>();
            m_binded = false;
        }

        /// <summary>
        /// Generic bind interface. the derived class should implement corresponding
        /// client context binding for specified downlevel username.
        /// </summary>
        internal void Bind()
        {
            // The bind type is fixed by whichever Impersonate overload built the object; a context
            // made with the public constructor keeps the default value 0, which is AzMan.
            switch (m_bindType)
            {
                case BindType.AzMan:
                    // The AzMan binding collects nothing, so for contexts made from a UPN or a SID
                    // the SID, restricted SID and privilege lists stay empty.
                    AzManBind();
                    break;
                case BindType.Ldap:
                    LdapBind();
                    break;
                default:
                    throw new ClientContextBindingException(
                         SafeFormat.Format(
                        "Unrecognized Impersonation: {0}",
                        m_bindType));
            }
        }

        /// <summary>
        /// AzMan binding; collects nothing.
        /// </summary>
        private void AzManBind()
        {
            return;
        }

        /// <summary>
        /// This method will first get the user's memberof groups and 
        /// recuvsively list these group's member of as the tokengroups of the with the 
        /// pre-allocated SIDs in the snap-list
        /// </summary>
        private void LdapBind()
        {
            // A context that is already bound returns at once, so the token groups are read from
            // the directory only once per object; later calls reuse the cached lists.
            if (Binded)
            {
                return;
            }
            // The check above runs outside this lock, so two threads can both pass it and each
            // rebuild the lists; the clears below keep a second pass from leaving duplicates.
            lock (m_bindingLock)
            {
                // All three lists are cleared before refilling, so a rebind after an earlier
                // partial attempt starts from empty rather than appending to stale entries.
                m_tokenGroupSids.Clear();
                m_restrictedSids.Clear();
                m_privileges.Clear();
                // The trustee's own SID comes first in the list; the tokenGroups attribute holds
                // only group SIDs, so without this the user itself would be missing from the
                // effective set.
                m_tokenGroupSids.Add(m_trusteeSid);
                // The forest and the principal object are disposed as soon as the SIDs are copied;
                // nothing from the directory connection is kept past this block.
                using (ADForest forest = ADForest.CreateInstance(m_serverHostName))
                {
                    using (DirectoryObject principalObject = forest.GetDirectoryObject(m_trusteeSid))
                    {
                        // The tokenGroups value is cast straight to an array; if the attribute
                        // comes back null, AddRange throws ArgumentNullException and the context
                        // stays unbound.
                        SecurityIdentifier[] sids = (SecurityIdentifier[])principalObject.Properties[AttributeType.TokenGroups];
                        m_tokenGroupSids.AddRange(sids);
                        // The flag is set only after the SIDs are added, so a failure in the
                        // forest or object lookup leaves the context unbound and the next access
                        // tries again.
                        m_binded = true;
                    }
                }
            }
        }

        /// <summary>
        /// List of all the effective SIDs for current user
        /// </summary>
        public SecurityIdentifier[] TokenGroupsSids
        {
            get
            {
                // Bind runs before the lock is taken; the lock here only protects the copy against
                // a concurrent rebind clearing the list.
                Bind();
                SecurityIdentifier[] sids = null;
                lock (m_bindingLock)
                {
                    sids = new SecurityIdentifier[m_tokenGroupSids.Count];
                    for (int i = 0; i < m_tokenGroupSids.Count; i++)
                    {
                        // Each SID is rebuilt from its string form, so callers get their own
                        // instances rather than the objects held in the cache.
                        sids[i] = new SecurityIdentifier(m_tokenGroupSids[i].ToString());
                    }
                }
                return sids;
            }
        }

        /// <summary>
        /// List of all the restricted SIDs for current user
        /// </summary>
        public SecurityIdentifier[] RestrictedGroupSids
        {
            get
            {
                Bind();
                SecurityIdentifier[] sids = null;
                lock (m_bindingLock)
                {
                    sids = new SecurityIdentifier[m_restrictedSids.Count];
                    for (int i = 0; i < m_restrictedSids.Count; i++)
                    {
                        // Same per-element copy as for token groups; in the bindings shown this
                        // list is never filled, so the result is an empty array.
                        sids[i] = new SecurityIdentifier(m_restrictedSids[i].ToString());
                    }
                }
                return sids;
            }
        }

        /// <summary>
        /// List of all the effective privilege for current user
        /// </summary>
        public string[] Privileges
        {
            get
            {
                Bind();
                string[] privs = null;
                lock (m_bindingLock)
                {
                    // ToArray gives a snapshot; strings are immutable, so no per-element copy is
                    // needed.
                    privs = m_privileges.ToArray();
                }
                return privs;
            }
        }

        /// <summary>
        /// Is the client context already binded (filled token groups SID and 
        /// privilege list).
        /// </summary>
        internal bool Binded
        {
            get
            {
                bool result = false;
                // The flag is read under the same lock that guards binding, so a reader does not
                // see it half way through a bind.
                lock (m_bindingLock)
                {
                    result = m_binded;
                }
                return result;
            }
        }
    }

    /// <summary>
    ///This exception should only be thrown by ClientContext class
    /// </summary>
    [Serializable]
    public class ClientContextBindingException : ZalmevikException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ClientContextBindingException()
        {
        }
        /// <summary>
        /// Constuctor with message
        /// </summary>
        /// <param name="message">Message of the exception</param>
        public ClientContextBindingException(string message) : base(message)
        {
        }
        /// <summary>
        /// Constructor with message and inner exception
        /// </summary>
        /// <param name="message">Message of the exception</param>
        /// <param name="inner">Inner exception</param>
        public ClientContextBindingException(string message, Exception inner) : base(message, inner)
        {
        }
        /// <summary>
        /// Allow serialize or deserialize in diff domain
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">Streaming context</param>
        protected ClientContextBindingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
