/*
 * Wraps the Windows network management API through P/Invoke to list the SIDs in a local group, the
 * local groups of a user, and whether the local machine is joined to a domain. Each native call
 * returns a buffer allocated by the API, which the managed code walks as a contiguous array of
 * structures and then releases with NetApiBufferFree. The nested LocalGroupMembers enumerable
 * builds on InternalGetLocalGroupMembers. It first yields the direct non-group members, then
 * resolves each group-type member in an Active Directory forest and yields that group's users,
 * skipping any SID already yielded. LocalGroupMember turns either a SID or a directory object into
 * a record with account name, UPN and name@domain form.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Define constants, structures, and methods used to retrieve user memberships and control
    /// user's local admin rights.
    /// </summary>
    public static class NetManagement
    {
        #region Contants

        /// <summary>
        /// The function has completed successfully.
        /// </summary>
        const uint ERROR_SUCCESS = 0;

        /// <summary>
        /// The user name could not be found.
        /// </summary>
        const uint ERROR_ACCOUNT_NOT_FOUND = 2221;

        /// <summary>
        /// Let the function allocate as much memory as the data requires
        /// </summary>
        const int MAX_PREFERRED_LENGTH = -1;

        /// <summary>
        /// Include implicit memberships
        /// </summary>
        const int LG_INCLUDE_INDIRECT = 1;

        #endregion

        #region Exported Methods

        /// <summary>
        /// Level selects the record layout in the returned buffer: level 1 gives
        /// LOCALGROUP_MEMBERS_INFO_1 entries. resumePtr carries the continuation handle between
        /// calls and must start at zero.
        /// </summary>
        [DllImport("NetAPI32.dll", CharSet = CharSet.Unicode)]
        static extern int NetLocalGroupGetMembers
            (
                [MarshalAs(UnmanagedType.LPWStr)] string servername,
                [MarshalAs(UnmanagedType.LPWStr)] string localgroupname,
                int level,
                out IntPtr bufferPtr,
                int prefMaxLen,
                out int entriesread,
                out int totalEntries,
                ref IntPtr resumePtr
            );

        /// <summary>
        /// Strings are marshaled as LPWStr explicitly, so the wide-character export is used even
        /// though no CharSet is given. Level 0 fills the buffer with LOCALGROUP_USERS_INFO_0
        /// records.
        /// </summary>
        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern int NetUserGetLocalGroups([MarshalAs(UnmanagedType.LPWStr)] string servername,
                                              [MarshalAs(UnmanagedType.LPWStr)] string username,
                                              int level,
                                              int flags,
                                              out IntPtr bufptr,
                                              int prefmaxlen,
                                              out int entriesread,
                                              out int totalentries);

        /// <summary>
        /// Releases a buffer allocated by one of the Net* functions above. Each buffer must be
        /// freed exactly once, and only after all data has been copied out of it.
        /// </summary>
        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Produces the textual "S-1-..." form of a binary SID, which the SecurityIdentifier string
        /// constructor can parse.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool ConvertSidToStringSid(IntPtr sidPtr, out string sidString);

        /// <summary>
        /// A null server means the local computer. nameBuffer is allocated by the API and has to be
        /// released by the caller even when only the status is wanted.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int NetGetJoinInformation(string server, out IntPtr nameBuffer, out NetSetupJoinStatus status);

        #endregion
        #region Exceptions

        /// <summary>
        /// Lets callers of GetLocalUserGroups tell an unknown account (error 2221) apart from every
        /// other failure, which surfaces as a plain ZalmevikException.
        /// </summary>
        [Serializable]
        public class AccountNotFoundException : ZalmevikException
        {
            public AccountNotFoundException(): base()
            {
            }
            public AccountNotFoundException(string message): base(message)
            {
            }
            public AccountNotFoundException(string message, Exception inner): base(message, inner)
            {
            }

            /// <summary>
            /// Deserialization constructor, required for a [Serializable] exception so it can cross
            /// serialization boundaries with its base state intact.
            /// </summary>
            protected AccountNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
                base(info, context)
            {
            }
            
        }

        #endregion

        #region Helper Method

        #region NetLocalGroupGetMembers

        /// <summary>
        /// Enumerate all the members (both domain and local account and perhaps user defined SID) in the specified local group.
        /// </summary>
        /// <param name="serverName">The server on which the function is to execute.</param>
        /// <param name="groupName">The name of the local group whose members are to be listed.</param>
        /// <returns>The domain and local account, user SID in IDictionary in SID and SID_NAME_USE convention.</returns>
        public static IDictionary<SecurityIdentifier, SID_NAME_USE> InternalGetLocalGroupMembers(string serverName, string groupName)
        {
            // Keyed by SID, so if the API lists a SID twice, only the first SID_NAME_USE seen for
            // it is kept.
            Dictionary<SecurityIdentifier, SID_NAME_USE> gmembers = new Dictionary<SecurityIdentifier, SID_NAME_USE>();
            int entriesRead, totalEntries;
            // Resume handle for a fresh enumeration. With MAX_PREFERRED_LENGTH the API sizes the
            // buffer for every entry, so one call is enough.
            IntPtr first = IntPtr.Zero;
            IntPtr buffer;
            int ret = NetLocalGroupGetMembers(serverName, groupName, 1, out buffer, MAX_PREFERRED_LENGTH,
                out entriesRead, out totalEntries, ref first);
            if (ret != ERROR_SUCCESS)
            {
                // The API may still hand back a buffer on failure, so it is released before
                // throwing.
                if (buffer != IntPtr.Zero)
                {
                    NetApiBufferFree(buffer);
                }
                // The raw Win32/NERR code is appended as a number so the cause can be looked up
                // from the log.
                throw new ZalmevikException("NetLocalGroupGetMembers failed: " + ret);
            }

            // Zero entries skip the walk and yield an empty dictionary rather than an exception.
            if (entriesRead > 0)
            {
                LOCALGROUP_MEMBERS_INFO_1 lgroup = new LOCALGROUP_MEMBERS_INFO_1();
                try
                {
                    // Entries sit back to back, so entry i is at buffer + i *
                    // SizeOf(LOCALGROUP_MEMBERS_INFO_1). On 64-bit that is 8 (SID pointer) + 4
                    // (enum) + 4 padding + 8 (string pointer) = 24 bytes, so entry 2 starts at
                    // offset 48. On 32-bit the stride is 12 bytes.
                    IntPtr iter = buffer;
                    for (int i = 0; i < entriesRead; i++)
                    {
                        // Each entry has its own try, so one SID that fails to convert or parse is
                        // logged and skipped instead of aborting the whole listing.
                        try
                        {
                            lgroup = (LOCALGROUP_MEMBERS_INFO_1)
                                       Marshal.PtrToStructure(iter, typeof(LOCALGROUP_MEMBERS_INFO_1));
                            string sidString;
                            // SidPtr points into the native buffer, so the conversion must happen
                            // here, before the buffer is freed in the outer finally.
                            ConvertSidToStringSid(lgroup.SidPtr, out sidString);
                            // Throws if the string is not a valid SID; the catch below turns that
                            // into a skipped entry.
                            SecurityIdentifier sid = new SecurityIdentifier(sidString);
                            if (!gmembers.ContainsKey(sid))
                            {
                                gmembers.Add(sid, lgroup.SidUsage);
                            }

                        }
                        catch (Exception e)
                        {
                            Log.Verbose("Error in retrieving group member sid: {0}", e);
                        }
                        finally
                        {
                            // Advancing in finally moves the pointer even when the entry failed;
                            // otherwise the next iteration would re-read the same bad record.
                            iter = new IntPtr(iter.ToInt64() + Marshal.SizeOf(typeof(LOCALGROUP_MEMBERS_INFO_1)));
                        }
                    }
                }
                finally
                {
                    // PtrToStructure has already copied each record's name into a managed string
                    // and each SID has been converted, so nothing returned still refers to this
                    // buffer.
                    NetApiBufferFree(buffer);
                }
            }
            return gmembers;
        }

        #endregion

        #region NetGetLocalUserGroup
        /// <summary>
        /// Retrieve user's local group membership
        /// </summary>
        /// <param name="serverName">The server on which the function is to execute.</param>
        /// <param name="userName">The user name of the account for which to retrieve group information.</param>
        /// <returns>The user's local group</returns>
        public static IList<string> GetLocalUserGroups(string serverName, string userName)
        {
            List<string> user_groups = new List<string>();
            int entriesRead, totalEntries;
            IntPtr buffer;
            // Names without '@' are passed to the API unchanged.
            string samName = userName;
            try
            {
                //it is UPN name format
                if(userName.IndexOf("@") != -1 )
                {
                    //Never assume that what sent before "@" is the domain name. The situation can be 
                    //user@OU@contextDomain@userDomain and the contextDomain and userDomain is optional
                    int last = userName.LastIndexOf("@");
                    // Only when the name holds more than one '@' is the last segment dropped. For
                    // "a@b@c", IndexOf is 1 and LastIndexOf is 3, giving "a@b". For "a@b", both
                    // indexes are 1, so the name is kept whole.
                    if(last != -1 && last != userName.IndexOf("@"))
                    {
                        samName = userName.Substring(0, last);
                    }           
                    // Asks for the Nt4AccountName form of the UPN, which is what
                    // NetUserGetLocalGroups is given below.
                    samName = NameFormats.TranslateName(samName, NameFormats.ExtendedNameFormat.UserPrincipalName, NameFormats.ExtendedNameFormat.Nt4AccountName);
                    // An empty translation falls back to the untouched original input, not to the
                    // trimmed name.
                    if (string.IsNullOrEmpty(samName))
                    {
                        samName = userName;       
                    }
                }
            }
            catch (Exception e)
            {
                // If translation throws, samName keeps whatever value it held at that point,
                // either the original name or the trimmed one, and the lookup still proceeds.
                Log.Error("Failed to translate the UPN name to SAM name: {0}", e);
            }
            // LG_INCLUDE_INDIRECT also returns local groups the user belongs to only through
            // membership in a global group.
            int ret = NetUserGetLocalGroups(serverName, samName, 0, LG_INCLUDE_INDIRECT, out buffer, MAX_PREFERRED_LENGTH,
                out entriesRead, out totalEntries);
            if (ret != ERROR_SUCCESS)
            {
                if (buffer != IntPtr.Zero)
                {
                    NetApiBufferFree(buffer);
                }
                // A missing account gets its own exception type, carrying the caller's original
                // name rather than the translated one.
                if (ret == ERROR_ACCOUNT_NOT_FOUND)
                {
                    throw new AccountNotFoundException(String.Format("NetUserGetLocalGroups account not found for {0}",userName));            
                }
                throw new Zalmevik.Garratia.ZalmevikException("NetUserGetLocalGroups failed: " + ret);
            }
            if (entriesRead > 0)
            {
                try
                {
                    IntPtr iter = buffer;
                    for (int i = 0; i < entriesRead; i++)
                    {
                        // Each record is a single string pointer, so the stride is pointer size.
                        // PtrToStructure copies the group name into a managed string before the
                        // buffer is freed.
                        LOCALGROUP_USERS_INFO_0 lgroup = (LOCALGROUP_USERS_INFO_0)
                                                          Marshal.PtrToStructure(iter, typeof(LOCALGROUP_USERS_INFO_0));
                        iter = new IntPtr(iter.ToInt64() + Marshal.SizeOf(typeof(LOCALGROUP_USERS_INFO_0)));
                        user_groups.Add(lgroup.GroupName);
                    }
                }
                finally
                {
                    NetApiBufferFree(buffer);
                }
            }
            return user_groups;

        }

        #endregion

        #region LocalGroupMembers

        /// <summary>
        /// Lazy view of a local group's effective user members. Every GetEnumerator call builds a
        /// new enumerator, which queries the group right away, so a failing native call surfaces
        /// from GetEnumerator rather than later.
        /// </summary>
        class LocalGroupMembers : IEnumerable<NetManagement.LocalGroupMember>
        {
            string m_serverName;
            string m_groupName;

            public LocalGroupMembers(string serverName, string groupName)
            {
                m_serverName = serverName;
                m_groupName = groupName;
            }

            public IEnumerator<NetManagement.LocalGroupMember> GetEnumerator()
            {
                return new LocalGroupMemberEnumerator(this);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Works in two phases sharing m_sids. Phase one returns non-group members from the
            /// local listing and queues group-type members. Phase two opens each queued group in
            /// the AD forest and returns its user members, skipping any SID already returned in
            /// either phase.
            /// </summary>
            class LocalGroupMemberEnumerator : IEnumerator<LocalGroupMember>
            {
                /// <summary>
                /// Kept so Reset can re-query the same server and group.
                /// </summary>
                LocalGroupMembers m_parent;
                /// <summary>
                /// Iterator over the local listing; set to null once it is exhausted, which marks
                /// the end of phase one.
                /// </summary>
                IEnumerator<KeyValuePair<SecurityIdentifier,SID_NAME_USE>> m_itr;
                /// <summary>
                /// Iterator over the users of the AD group currently being expanded; null between
                /// groups.
                /// </summary>
                IEnumerator<Zalmevik.Garratia.DirectoryServices.DirectoryObject> m_adItr;
                LocalGroupMember m_current;
                Queue<SecurityIdentifier> m_nestedADGroups;
                /// <summary>
                /// Created and connected only when the first queued group is opened, then kept for
                /// the rest of the enumeration and released in Dispose.
                /// </summary>
                ADForest m_forest;
                /// <summary>
                /// Every SID already returned; each candidate is checked with a linear Contains
                /// before it is yielded.
                /// </summary>
                List<SecurityIdentifier> m_sids;
                private bool m_hasDisposed = false;

                public LocalGroupMemberEnumerator(LocalGroupMembers parent)
                {
                    m_parent = parent;
                    var  gm = InternalGetLocalGroupMembers(parent.m_serverName, parent.m_groupName);
                    // A null result leaves m_itr null, so MoveNext goes straight to the AD phase,
                    // which has nothing queued either.
                    m_itr = gm == null ? null : gm.GetEnumerator();
                    m_nestedADGroups = new Queue<SecurityIdentifier>();
                    m_sids = new List<SecurityIdentifier>();
                }

                /// <summary>
                /// Null before the first successful MoveNext. After MoveNext returns false it still
                /// holds the last member returned.
                /// </summary>
                public LocalGroupMember Current
                {
                    get { return m_current; }
                }

                #region IDisposable implementations

                public void Dispose()
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }

                /// <summary>
                /// Called from the finalizer with disposing false, in which case only the flag is
                /// set, because the referenced managed objects may already have been finalized.
                /// </summary>
                private void Dispose(bool disposing)
                {
                    if (!m_hasDisposed)
                    {
                        if (disposing)
                        {
                            if (m_itr != null)
                            {
                                m_itr.Dispose();
                            }
                            if (m_adItr != null)
                            {
                                m_adItr.Dispose();
                            }
                            if (m_forest != null)
                            {
                                m_forest.Dispose();
                            }
                        }
                        m_hasDisposed = true;
                    }
                }
                
                ~LocalGroupMemberEnumerator()
                {
                    Dispose(false);
                }    
                #endregion
                
                #region IEnumerator implementations

                object IEnumerator.Current
                {
                    get { return Current; }
                }

                /// <summary>
                /// Example: a local group holds user U1 and domain group G, and G holds U1 and U2.
                /// Call one returns U1 and queues G. Call two finds the local list exhausted, opens
                /// G, skips U1 as already seen, and returns U2. Call three exhausts G, finds the
                /// queue empty and returns false.
                /// </summary>
                public bool MoveNext()
                {
                    bool hasMore = false;
                    if (m_itr != null)
                    {
                        do
                        {
                            // Exhaustion ends phase one for good, because m_itr becomes null and
                            // later calls skip this block.
                            if (!m_itr.MoveNext())
                            {
                                //Dispose as early as possible
                                m_itr.Dispose();
                                m_itr = null;
                                break;
                            }
                        
                            SecurityIdentifier sid = null;
                            KeyValuePair<SecurityIdentifier, SID_NAME_USE> kv = m_itr.Current;
                            // Group-type entries are not returned themselves; they are deferred to
                            // the AD phase. Users, aliases, well-known groups and all other types
                            // are returned directly.
                            if (kv.Value == SID_NAME_USE.SidTypeGroup)
                            {
                                m_nestedADGroups.Enqueue(kv.Key);
                            }
                            else
                            {
                                sid = kv.Key;
                            }
                            // A null sid (queued group) or an already returned SID leaves hasMore
                            // false, so the loop pulls the next local entry.
                            if (sid != null && !m_sids.Contains(sid))
                            {
                                m_sids.Add(sid);
                                m_current = NetManagement.LocalGroupMember.CreateInstance(sid, kv.Value);
                                hasMore = true;
                            }
                        }
                        while (!hasMore);
                    }
                    if (!hasMore)
                    {
                        // Drains the current AD member iterator first. Only when it returns false
                        // is the next queued group opened, and the loop stops when no queued group
                        // can be opened.
                        do
                        {
                            hasMore = MoveNextADMember();
                        }
                        while (!hasMore && MoveNextADGroup());
                    }
                    return hasMore;
                }

                private bool MoveNextADGroup()
                {
                    bool moveNext = false;
                    // Keeps dequeuing until one group resolves to a directory object, so a run of
                    // unresolvable groups is consumed within a single call.
                    while (!moveNext && m_nestedADGroups.Count > 0)
                    {
                        if (m_forest == null)
                        {
                            m_forest = Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest.CreateInstance();
                            m_forest.Connect();
                        }
                        // Dequeued before the lookup, so a group that throws or resolves to null
                        // is never retried.
                        SecurityIdentifier group = m_nestedADGroups.Dequeue();
                        try
                        {
                            using (Zalmevik.Garratia.DirectoryServices.DirectoryObject de = m_forest.GetDirectoryObject(group))
                            {
                                // A null object means the SID was not found in the forest; the
                                // loop moves on to the next queued group.
                                if (de != null)
                                {
                                    IEnumerable<Zalmevik.Garratia.DirectoryServices.DirectoryObject> members = Zalmevik.Garratia.DirectoryServices.Group.GetMembers(
                                        de, Zalmevik.Garratia.DirectoryServices.ClassType.User);
                                    // Only reached while m_adItr is null, because MoveNextADMember
                                    // returns false only after clearing it or when it was already
                                    // null.
                                    m_adItr = members.GetEnumerator();
                                    moveNext = true;
                                }
                            }
                        }
                        catch (ZalmevikException e)
                        {
                            // Only ZalmevikException is caught. The group is dropped from the
                            // queue and the next queued group is tried.
                            Log.Verbose("Failed to get DirectoryObject from sid {0} : {1}", group, e);
                        }
                    }
                    return moveNext;
                }

                private bool MoveNextADMember()
                {
                    bool hasMore = false;
                    // Loops until a new user SID is found or the iterator runs out. The caught
                    // exceptions below keep the loop going, so they skip just the offending
                    // member.
                    if (m_adItr != null)
                    {
                        do
                        {
                            try
                            {
                                if (!m_adItr.MoveNext())
                                {
                                    //Dispose as early as possible
                                    m_adItr.Dispose();
                                    m_adItr = null;
                                    break;
                                }
                                // Each member object is disposed right after use; the
                                // LocalGroupMember built from it holds only copied values.
                                using (Zalmevik.Garratia.DirectoryServices.DirectoryObject de = m_adItr.Current)
                                {
                                    // Members that are not users produce nothing here and the loop
                                    // moves to the next one.
                                    if (de.ClassType == ClassType.User)
                                    {
                                        var sid = (SecurityIdentifier)de.Properties[AttributeType.ObjectSid];
                                        if (!m_sids.Contains(sid))
                                        {
                                            m_sids.Add(sid);
                                            m_current = NetManagement.LocalGroupMember.CreateInstance(de);
                                            hasMore = true;
                                        }
                                    }
                                }
                            }
                            catch (ServerNotOperationalException e)
                            {
                                // Only these four exception types skip a member. Anything else
                                // propagates out of MoveNext to the caller.
                                Log.Verbose("Skip unrecognized group member: {0}", e);
                                hasMore = false;
                            }
                            catch (ObjectNotFoundException e)
                            {
                                Log.Verbose("Skip unrecognized group member: {0}", e);
                                hasMore = false;
                            }
                            catch (AuthenticationException e)
                            {
                                Log.Verbose("Skip unrecognized group member: {0}", e);
                                hasMore = false;
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                Log.Verbose("Skip unrecognized group member: {0}", e);
                                hasMore = false;                            
                            }
                        }
                        while(!hasMore);
                    }
                    return hasMore;
                }

                /// <summary>
                /// Re-reads the local group and forgets both the queued groups and the seen SIDs,
                /// so a following pass can return the same members again. The forest connection is
                /// kept for reuse.
                /// </summary>
                public void Reset()
                {
                    var gm = InternalGetLocalGroupMembers(m_parent.m_serverName, m_parent.m_groupName);
                    m_itr = gm == null ? null : gm.GetEnumerator();
                    m_nestedADGroups.Clear();
                    m_sids.Clear();
                }

                #endregion
            }
        }

        /// <summary>
        /// Local group member
        /// </summary>
        public class LocalGroupMember
        {
            /// <summary>
            /// Member Type
            /// </summary>
            public enum MemberType
            {
                /// <summary>
                /// Local
                /// </summary>
                Local = 0,
                /// <summary>
                /// Domain
                /// </summary>
                Domain = 1
            }
            /// <summary>
            /// Captured once per process. CreateInstance compares it to an account's domain part to
            /// tell machine-local accounts from domain ones; String.Equals here is ordinal and
            /// case-sensitive.
            /// </summary>
            static string LocalComputerName = System.Environment.MachineName;
            /// <summary>
            /// Member type in local or domain
            /// </summary>
            public MemberType Type
            {
                // Left at its default, Local, unless a factory method sets Domain. The setters are
                // internal, so only code in this assembly assigns members.
                get;
                internal set;
            }
            /// <summary>
            /// SID
            /// </summary>
            public SecurityIdentifier Sid
            {
                get;
                internal set;
            }
            /// <summary>
            /// Account name that local group member can login the machine
            /// </summary>
            public string AccountName
            {
                get;
                internal set;
            }
            /// <summary>
            /// Member's UPN
            /// </summary>
            public string Upn
            {
                get;
                internal set;
            }
            /// <summary>
            /// Member's name in SamNameAtDomain
            /// </summary>
            public string SamAtDomain
            {
                get;
                internal set;
            }

            /// <summary>
            /// Factory method to create a single local group member
            /// </summary>
            /// <param name="sid"></param>
            /// <param name="sidType"></param>
            /// <returns></returns>
            public static LocalGroupMember CreateInstance(SecurityIdentifier sid, SID_NAME_USE sidType)
            {
                // Builds a member from a SID found in the local group listing, resolving further
                // names only for domain users. Whatever is already filled in is still returned
                // when a later lookup fails.
                LocalGroupMember member = new LocalGroupMember();
                member.Sid = sid;
                member.AccountName = NameFormats.GetAccountName(sid);
                // Starts as Local and is switched to Domain only after a name@domain form has been
                // built.
                member.Type = MemberType.Local;
                // Aliases, well-known groups and SIDs whose name could not be resolved stop here
                // with just Sid and AccountName set.
                if (!String.IsNullOrEmpty(member.AccountName) && sidType == SID_NAME_USE.SidTypeUser)
                {
                    try
                    {
                        var samName = new SamName(member.AccountName);
                        // An empty domain part, or one equal to the machine name (say "WS01" for
                        // account "WS01\admin"), marks a local account, which keeps Upn and
                        // SamAtDomain null.
                        if (!String.IsNullOrEmpty(samName.Domain) && !String.Equals(samName.Domain, LocalComputerName))
                        {
                            string upn = samName.ToUpn(sid);
                            if (!string.IsNullOrEmpty(upn))
                            {
                                member.Upn = upn;
                            }
                            // Translates the account to its fully qualified distinguished name so
                            // the member's domain can be read from the DN.
                            string samAtDomain = NameFormats.TranslateName(member.AccountName, NameFormats.ExtendedNameFormat.Nt4AccountName, NameFormats.ExtendedNameFormat.FullyQualifiedDN);                        
                            if (!string.IsNullOrEmpty(samAtDomain))
                            {
                                member.SamAtDomain = String.Format("{0}@{1}", samName.User, DistinguishedName.Get(samAtDomain).Domain); 
                                member.Type = MemberType.Domain;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in parsing or translation is logged, and the member is
                        // returned with the fields set so far.
                        Log.Error("Failed to translate local group member account name {0} : {1}", member.AccountName, e);
                    }
                }
                return member;
            }

            /// <summary>
            /// Factory method to create a single local group member
            /// </summary>
            /// <param name="de"></param>
            /// <returns></returns>
            public static LocalGroupMember CreateInstance(DirectoryObject de)
            {
                // Builds a member from an AD user object reached through a nested domain group. It
                // is always Domain type, and Upn is taken straight from the attribute, so it may
                // be null.
                LocalGroupMember member = new LocalGroupMember();
                member.Sid = (SecurityIdentifier)de.Properties[AttributeType.ObjectSid];
                // The account name is resolved again from the SID rather than read from the
                // directory object.
                member.AccountName = NameFormats.GetAccountName(member.Sid);
                member.Upn = (string)de.Properties[AttributeType.UserPrincipalName];
                member.SamAtDomain = SafeFormat.Format("{0}@{1}", (string)de.Properties[AttributeType.SamAccountName],
                                                   de.DN.Domain);
                member.Type = MemberType.Domain;
                return member; 
            }
        }

        #endregion

        #region Local data structure
        /// <summary>
        /// Native level-0 member record: only a pointer to the member's SID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOCALGROUP_MEMBERS_INFO_0
        {
            public IntPtr SidPtr;
        }

        /// <summary>
        /// Field order and sizes must match the native level-1 record, because entries are located
        /// by Marshal.SizeOf of this struct. SidUsage is int-sized like the native enum, and
        /// AccountName is marshaled from a wide-string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOCALGROUP_MEMBERS_INFO_1
        {
            public IntPtr SidPtr;
            public SID_NAME_USE SidUsage;
            public string AccountName;
        }

        /// <summary>
        /// Native level-0 record for NetUserGetLocalGroups: one wide-string pointer to the group
        /// name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOCALGROUP_USERS_INFO_0
        {
            public string GroupName;
        }

        /// <summary>
        /// Numbered from 0 in native order; IsDomainComputer checks only NetSetupDomainName.
        /// </summary>
        enum NetSetupJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        /// <summary>
        /// Local groups member type
        /// </summary>
        public enum SID_NAME_USE
        {
            /// <summary>
            /// User
            /// </summary>
            SidTypeUser = 1,
            /// <summary>
            /// Group
            /// </summary>
            SidTypeGroup,
            /// <summary>
            /// Domain
            /// </summary>
            SidTypeDomain,
            /// <summary>
            /// Alias
            /// </summary>
            SidTypeAlias,
            /// <summary>
            /// Well known group
            /// </summary>
            SidTypeWellKnownGroup,
            /// <summary>
            /// Deleted account
            /// </summary>
            SidTypeDeletedAccount,
            /// <summary>
            /// Invalid
            /// </summary>
            SidTypeInvalid,
            /// <summary>
            /// Unknown
            /// </summary>
            SidTypeUnknown,
            /// <summary>
            /// Computer
            /// </summary>
            SidTypeComputer,
            /// <summary>
            /// Label
            /// </summary>
            SidTypeLabel
        }

        #endregion


        /// <summary>
        /// Retrieve if the computer has been joined in a AD domain
        /// </summary>
        /// <returns></returns>
        public static bool IsDomainComputer()
        {
            // The initial unknown status is what a failed call would otherwise leave for
            // comparison.
            NetSetupJoinStatus status = NetSetupJoinStatus.NetSetupUnknownStatus;
            IntPtr info = IntPtr.Zero;
            int ret = NetGetJoinInformation(null, out info, out status);
            // The name buffer is released before the result code is checked, so it is freed
            // whether or not the call succeeded.
            if (info != IntPtr.Zero)
            {
                NetApiBufferFree(info);
            }
            if (ret != 0)
            {
                // Any nonzero code becomes a generic Exception, without the code in the message.
                throw new Exception("Unable to get join information");
            }
            // An unjoined machine or one in a workgroup returns false; only a domain join returns
            // true.
            return status == NetSetupJoinStatus.NetSetupDomainName;   
        }

        #endregion

    }
}
