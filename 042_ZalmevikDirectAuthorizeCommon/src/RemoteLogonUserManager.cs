using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Zalmevik;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Manage "remote desktop users" group members.
    /// </summary>
    public class RemoteLogonUserManager : WindowsLogonUserManager
    {
        #region Constant

        const string RemoteLogonUsersGroup = "Remote Desktop Users";

        #endregion

        #region Member variables
        Dictionary<SecurityIdentifier, string> m_cachedLogonUsers;
        #endregion  Member variables

        #region Public interfaces

        /// <summary>
        /// Initialize a new instance of RemoteLogonUserManager, 
        /// </summary>
        public RemoteLogonUserManager()
        {
            // The m_cachedLogonUsers is used to store remote desktop user member. This is computed during each gpupdate.
            // This is needed in the cleanup code.
            m_cachedLogonUsers = new Dictionary<SecurityIdentifier, string>();
        }

        /// <summary>
        /// Add an user member to remote desktop users group
        /// </summary>
        /// <param name="member">the member WindowsLogonAccount instance</param>
        public void AddMemberToRemoteDesktopUsersGroup(WindowsLogonAccount member)
        {
            try
            {
                using (var entry = new DirectoryEntry(GetWinNtPath(Environment.MachineName, RemoteLogonUsersGroup, AccountType.Group)))
                {
                    string path;
                    // The two fixed SIDs are handled apart from ordinary accounts. This first one
                    // expands to every local user account, each added on its own.
                    if (Equals(member.Sid, new SecurityIdentifier("S-1-5-37-37")))
                    {
                        // All local user need to add to remote desktop users group.
                        using (DirectoryEntry machineEntry = new DirectoryEntry(string.Format("WinNT://{0},computer", Environment.MachineName)))
                        {
                            // Using DirectoryEntry.Children is C# version of ADSI EnumObject.
                            // it takes long time to execute. (about 0.2 seconds for each call to DirectoryEntry.Children!).
                            foreach (DirectoryEntry window2RootEntry in machineEntry.Children)
                            {
                                if (string.Equals(window2RootEntry.SchemaClassName, "User", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    path = GetWinNtPath(Environment.MachineName, window2RootEntry.Name, AccountType.User);
                                    try
                                    {
                                        // A failure for one local user is logged at verbose level
                                        // and the loop goes on, so the rest of the users are still
                                        // added and cached.
                                        entry.Invoke("Add", path);
                                        entry.CommitChanges();
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Verbose("Failed to add '{0}' to 'Remote Desktop Users' group becase {1}", path, e.Message);
                                    }

                                    // again, use a "cached" user, this is used during cleanup.
                                    SecurityIdentifier newuserSid;
                                    // Each user's SID is resolved once per directory path and kept
                                    // in the inherited cache, because reading objectSid per child
                                    // is slow.
                                    if (!m_cachedAllLocalUsers.TryGetValue(window2RootEntry.Path, out newuserSid))
                                    {
                                        var builtinUserSid = window2RootEntry.Properties["objectSid"].Value;
                                        if (builtinUserSid != null)
                                        {
                                            newuserSid = new SecurityIdentifier((byte[])builtinUserSid, 0);
                                            m_cachedAllLocalUsers.Add(window2RootEntry.Path, newuserSid);
                                        }
                                    }
                                    // If objectSid was null and the path was never cached,
                                    // newuserSid is still null at this point.
                                    if (newuserSid != null && !m_cachedLogonUsers.ContainsKey(newuserSid))
                                    {
                                        m_cachedLogonUsers.Add(newuserSid, path);
                                    }
                                }
                            }
                        }
                    }
                    else if (Equals(member.Sid, new SecurityIdentifier("S-1-5-37-38")))
                    {
                        // all domain users is a well known group, and that group doesn't have wellknwon WindowsLogonAccount entry cached, so we manually check cached users.
                        if (!m_cachedLogonUsers.TryGetValue(member.Sid, out path))
                        {
                            // The domain group's path is built from the machine's domain name and
                            // is cached under the fixed SID itself, so a later call reuses it.
                            path = GetWinNtPath(SystemInfo.GetDomainName(), "Domain Users", AccountType.Group);
                            m_cachedLogonUsers.Add(member.Sid, path);
                        }
                        entry.Invoke("Add", path);
                        entry.CommitChanges();
                    }
                    else
                    {
                        if (!m_cachedLogonUsers.TryGetValue(member.Sid, out path))
                        {
                            // Most common path.
                            path = GetWinNtPath(member.SamName, member.Type);
                            // Every account that is added is recorded with its WinNT path.
                            // RemoveNoLogonRightMembers compares those paths against the stored
                            // list.
                            m_cachedLogonUsers.Add(member.Sid, path);
                        }
                        entry.Invoke("Add", path);
                        entry.CommitChanges();
                    }
                }
            }
            catch (Exception e)
            {
                // An "already a member" COM error, found as the inner exception of the invoke
                // failure, is expected on repeated runs and is logged only at verbose level.
                if (e.InnerException is COMException && ((COMException)e.InnerException).ErrorCode == ERROR_CODE_ALREADY_MEMBER)
                {
                    Log.Verbose("The account (sid: {0}; dn: {1}) is already a member of the group.", member.Sid, member.DN);
                }
                else
                {
                    Log.Error("Failed to add account (sid: {0}; dn: {1}) to 'remote desktop users' group. {2}", member.Sid, member.DN, e);
                }
            }
        }

        /// <summary>
        /// Remove remote logon users who don't have remote logon rights in security policy.
        /// </summary>
        public void RemoveNoLogonRightMembers()
        {
            // Here "remove" is true when the stored member is still present in the current cache,
            // which means it is kept. A false value triggers removal.
            var remove = false;
            // We could use ADSI Remove operator to do this, but that operator only removes one user at a time.
            if (AgentSettings.RemoteDesktopUsers != null)
            {
                foreach (var oldloginuser in AgentSettings.RemoteDesktopUsers)
                {
                    foreach (var currentloninuser in m_cachedLogonUsers.Values)
                    {
                        // The comparison ignores case because stored and cached values are WinNT
                        // paths whose casing can differ.
                        if (String.Equals(oldloginuser, currentloninuser, StringComparison.InvariantCultureIgnoreCase))
                        {
                            remove = true;
                            break;
                        }
                    }

                    if (!remove)
                    {
                        string path = GetWinNtPath(Environment.MachineName, RemoteLogonUsersGroup, AccountType.Group);
                        try
                        {
                            using (var entry = new DirectoryEntry(path))
                            {
                                // The stored path string is passed directly to the ADSI Remove
                                // call. A failure is logged and the loop moves on to the next
                                // member.
                                entry.Invoke("Remove", oldloginuser);
                                entry.CommitChanges();
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("Failed to remove '{0}' from 'remote desktop users' group. {1}", oldloginuser, e);
                        }
                    }
                    // reset the flag.
                    remove = false;
                }
            }

            // Since all old RDU members have been removed, simply append current cached logon user items to agent storage. 
            AgentSettings.RemoteDesktopUsers = m_cachedLogonUsers.Values.ToArray();

            // clean cached users. This will save memory. We still can use the AgentSettings items during cleanup time.
            m_cachedLogonUsers.Clear();
        }

        /// <summary>
        /// Remove all members in our agent storage from remote desktop group.
        /// </summary>
        public void RemoveAllMembers()
        {
            using (var remoteDesktopGroup = new DirectoryEntry(GetWinNtPath(Environment.MachineName, RemoteLogonUsersGroup, AccountType.Group)))
            {
                if (AgentSettings.RemoteDesktopUsers != null)
                {
                    foreach (var oldloginuser in AgentSettings.RemoteDesktopUsers)
                    {
                        try
                        {
                            // Only members recorded in the stored list are removed, so members
                            // added to the group by other means are left in place.
                            remoteDesktopGroup.Invoke("Remove", oldloginuser);
                            remoteDesktopGroup.CommitChanges();
                        }
                        catch (Exception e)
                        {
                            Log.Error("Failed to remove '{0}' from 'remote desktop users' group. {1}", oldloginuser, e);
                        }
                    }
                }
            }

            // Since it's always removeall operation, just remove AgentSettings.RemoteDeskUsers.
            // We have to do this on cleanup phase, because GPO or PS main process need to know what user need to be remvoed.
            AgentSettings.RemoteDesktopUsers = null;
            // Because we are removing the AgentSettings.RemoteDesktopUsers value, just clean the m_cachedLogonUsers.
            m_cachedLogonUsers.Clear();
        }

        /// <summary>
        /// <see cref="IDisposable.Dispose"/>
        /// </summary>
        public override void Dispose()
        {
            if (m_cachedLogonUsers != null)
            {
                m_cachedLogonUsers.Clear();
            }
            base.Dispose();
        }
        #endregion
    }
}
