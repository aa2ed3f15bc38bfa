/*
 * Manages a local Windows group whose members receive the interactive logon right, so they can log
 * on at the console. GrantConsoleLogonRight creates the group if it is missing and assigns
 * SeInteractiveLogonRight to it through the nested LsaWrapper, and RemoveConsoleLogonRight
 * withdraws that right. AddMemberToConsoleLogonGroup adds accounts to the group through the WinNT
 * ADSI provider, while Clear empties the group and Delete removes it. m_cachedLogonUsers remembers
 * the ADsPath resolved for each SID and is emptied by Dispose. The group-management methods catch
 * every exception and log it instead of throwing, so callers receive no failure signal.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Represents accounts who has logon console rights to the Zalmevik Client Computer.
    /// </summary>
    public class ConsoleLogonUserManager : WindowsLogonUserManager
    {
        /// <summary>
        /// Local group for the console logon users.
        /// </summary>
        private const string ConsoleLogonUsersGroup = "ZalmevikConsoleLogonUsers";
        /// <summary>
        /// Maps an account SID to the WinNT ADsPath used to add it to the group. It is filled only
        /// by AddMemberToConsoleLogonGroup, so a SID seen before reuses its path instead of being
        /// resolved again.
        /// </summary>
        private Dictionary<SecurityIdentifier, string> m_cachedLogonUsers;

        public ConsoleLogonUserManager()
        {
            m_cachedLogonUsers = new Dictionary<SecurityIdentifier, string>();
        }

        /// <summary>
        /// Create the console logon user group and grant the group logon right.
        /// </summary>
        public void GrantConsoleLogonRight()
        {
            try
            {
                // The group is created first because SetRight looks the group up by name to get
                // its SID, and that lookup fails for a missing account.
                if (!IsLocalGroupExisted())
                {
                    CreateLocalGroup();
                }

                LsaWrapper lsaWrapper = new LsaWrapper();
                // SetRight throws if the lookup, the policy open or the rights change fails; all
                // of these end in the catch below and are only logged.
                lsaWrapper.SetRight(ConsoleLogonUsersGroup, "SeInteractiveLogonRight");
            }
            catch (Exception e)
            {
                Log.Error("Failed to grant console logon right: {0}", e);
            }
        }

        /// <summary>
        /// Remove console logon user group with logon right.
        /// </summary>
        public void RemoveConsoleLogonRight()
        {
            try
            {
                // Skipped when the group is missing, because SetRight's counterpart would have no
                // account to look up.
                if (IsLocalGroupExisted())
                {
                    LsaWrapper lsaWrapper = new LsaWrapper();
                    lsaWrapper.RemoveRight(ConsoleLogonUsersGroup, "SeInteractiveLogonRight");
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to remove console logon right: {0}", e);
            }
        }

        /// <summary>
        /// Add member into console logon group "ZalmevikConsoleLogonUsers".
        /// </summary>
        /// <param name="member">Account to add</param>
        public void AddMemberToConsoleLogonGroup(WindowsLogonAccount member)
        {
            try
            {
                if (!IsLocalGroupExisted())
                {
                    CreateLocalGroup();
                }
                
                // Binds to the console logon group by its WinNT path; all three branches below add
                // members through this one entry.
                using (DirectoryEntry directoryEntry = new DirectoryEntry(GetWinNtPath(Environment.MachineName, ConsoleLogonUsersGroup, AccountType.Group)))
                {
                    string adsPath;
                    // The member's SID selects one of three branches. The first special SID adds
                    // every local user individually, the second adds the domain's "Domain Users"
                    // group, and any other SID adds the account itself using its SAM name and
                    // type.
                    if (object.Equals(member.Sid, new SecurityIdentifier("S-1-5-37-37")))
                    {
                        // For account "Group Policy Principal Local Group" which means all local computer accounts.
                        using (var machineRoot = new DirectoryEntry(string.Format("WinNT://{0},computer", Environment.MachineName)))
                        {
                            // Only children whose schema class is User are added; groups and other
                            // machine objects are skipped.
                            foreach (DirectoryEntry child in machineRoot.Children)
                            {
                                if (string.Equals(child.SchemaClassName, "User", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    adsPath = GetWinNtPath(Environment.MachineName, child.Name, AccountType.User);
                                    SecurityIdentifier sid;
                                    // Each user is added inside its own try, so a failure for one
                                    // account is logged at verbose level and the loop moves on to
                                    // the next.
                                    try
                                    {
                                        directoryEntry.Invoke("Add", new object[] { adsPath });
                                        directoryEntry.CommitChanges();
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Verbose("Failed to add '{0}' to 'Remote Desktop Users' group becase {1}", adsPath, e.Message);
                                    }

                                    // Try get the local account sid.
                                    if (!m_cachedAllLocalUsers.TryGetValue(child.Path, out sid))
                                    {
                                        // objectSid is read as a byte array only when this child's
                                        // path is not yet in m_cachedAllLocalUsers, and the SID is
                                        // then cached under that path.
                                        object objSid = child.Properties["objectSid"].Value;
                                        if (objSid != null)
                                        {
                                            sid = new SecurityIdentifier((byte[])objSid, 0);
                                            m_cachedAllLocalUsers.Add(child.Path, sid);
                                        }
                                    }

                                    // The user is recorded under its SID only if it is not already
                                    // present, so a repeated call does not hit a duplicate-key
                                    // error.
                                    if (!m_cachedLogonUsers.ContainsKey(sid))
                                    {
                                        m_cachedLogonUsers.Add(sid, adsPath);
                                    }
                                }
                            }
                        }
                    }
                    else if (object.Equals(member.Sid, new SecurityIdentifier("S-1-5-37-38")))
                    {
                        // For account "Domain Users".
                        if (!m_cachedLogonUsers.TryGetValue(member.Sid, out adsPath))
                        {
                            // On the first request the path is built from the name returned by
                            // SystemInfo.GetDomainName; later requests reuse the cached path.
                            adsPath = GetWinNtPath(SystemInfo.GetDomainName(), "Domain Users", AccountType.Group);
                            m_cachedLogonUsers.Add(member.Sid, adsPath);
                        }

                        // Invoke "Add" command needs to call InvokeMember which cannot access nested account.
                        directoryEntry.Invoke("Add", new object[] { adsPath });
                        directoryEntry.CommitChanges();
                    }
                    else
                    {
                        if (!m_cachedLogonUsers.TryGetValue(member.Sid, out adsPath))
                        {
                            // GetWinNtPath builds the ADsPath from the SAM name and account type,
                            // so the same call covers both user and group accounts.
                            adsPath = GetWinNtPath(member.SamName, member.Type);
                            m_cachedLogonUsers.Add(member.Sid, adsPath);
                        }

                        // Invoke "Add" command needs to call InvokeMember which cannot access nested account.
                        directoryEntry.Invoke("Add", new object[] { adsPath });
                        directoryEntry.CommitChanges();
                    }
                }
            }
            catch (Exception e)
            {
                // DirectoryEntry.Invoke reports COM failures wrapped, so the COM error is in
                // InnerException. The already-member code is treated as harmless and logged at
                // verbose level; every other failure is logged as an error.
                if (e.InnerException is COMException && ((COMException)e.InnerException).ErrorCode == ERROR_CODE_ALREADY_MEMBER)
                {
                    Log.Verbose("The account (sid: {0}; dn: {1}) is already a member of the group.", member.Sid, member.DN);
                }
                else
                {
                    Log.Error("Failed to add account (sid: {0}; dn: {1}) to console logon group. {2}", member.Sid, member.DN, e);
                }
            }
        }

        /// <summary>
        /// Delete local group ZalmevikConsoleLogonUsers.
        /// </summary>
        public void Delete()
        {
            string machineName = Environment.MachineName;
            try
            {
                // Children.Find throws when the group is not there, and that case ends in the
                // catch below like any other failure.
                using (DirectoryEntry machineEntry = new DirectoryEntry(string.Format("WinNT://{0}", machineName)))
                {
                    using (DirectoryEntry groupEntry = machineEntry.Children.Find(ConsoleLogonUsersGroup, "group"))
                    {
                        // Removing the child entry deletes the local group from the machine.
                        machineEntry.Children.Remove(groupEntry);
                        Log.Information("Local group '{0}' is successfully deleted.", ConsoleLogonUsersGroup);
                    }
                }
            }
            catch (Exception e)
            {
                // After a failed delete, Clear at least empties the group. Clear checks first that
                // the group exists, so a missing group leads to no further action.
                Log.Error("Failed to delete local group '{0}'. {1}", ConsoleLogonUsersGroup, e);

                // As delete local group failed, removing members from this group.
                Clear();
            }
            
        }

        /// <summary>
        /// Remove all members from local group ZalmevikConsoleLogonUsers.
        /// </summary>
        public void Clear()
        {
            try
            {
                if (IsLocalGroupExisted())
                {
                    using (DirectoryEntry directoryEntry = new DirectoryEntry(GetWinNtPath(Environment.MachineName, ConsoleLogonUsersGroup, AccountType.Group)))
                    {
                        // Members yields the group's members as COM objects; each one is wrapped
                        // in a DirectoryEntry only to get the ADsPath that Remove expects.
                        foreach (object member in (System.Collections.IEnumerable)directoryEntry.Invoke("Members"))
                        {
                            using (DirectoryEntry entry = new DirectoryEntry(member))
                            {
                                directoryEntry.Invoke("Remove", entry.Path);
                            }
                        }
                        // The changes are committed once, after every member has been removed.
                        directoryEntry.CommitChanges();
                        Log.Information("All members in console logon group are removed.");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to remove members from local group '{0}'. {1}", ConsoleLogonUsersGroup, e);
            }
        }

        /// <summary>
        /// Dispose any allocated objects.
        /// </summary>
        public override void Dispose()
        {
            // Only the SID-to-path cache is emptied here; any other cleanup is left to
            // base.Dispose.
            if (m_cachedLogonUsers != null)
            {
                m_cachedLogonUsers.Clear();
            }

            base.Dispose();
        }

        /// <summary>
        /// Create new local group "ZalmevikConsoleLogonUsers" in local computer.
        /// </summary>
        private void CreateLocalGroup()
        {
            string machineName = Environment.MachineName;
            try
            {
                using (DirectoryEntry machineEntry = new DirectoryEntry(string.Format("WinNT://{0},Computer", machineName)))
                {
                    // Add creates the group entry and CommitChanges writes it to the machine. A
                    // failure is only logged, so GrantConsoleLogonRight carries on and its later
                    // SetRight lookup fails and logs separately.
                    machineEntry.Children.Add(ConsoleLogonUsersGroup, "group").CommitChanges();
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to create local group '{0}'. {1}", ConsoleLogonUsersGroup, e);
            }
        }

        /// <summary>
        /// Check if console local logon group is existed.
        /// </summary>
        /// <returns>True if local group "ZalmevikConsoleLogonUsers" is existed, otherwise no.</returns>
        private bool IsLocalGroupExisted()
        {
            bool result = false;
            try
            {
                string machineName = Environment.MachineName;
                using (DirectoryEntry machineEntry = new DirectoryEntry(string.Format("WinNT://{0},Computer", machineName)))
                {
                    // SchemaClassName is compared case-sensitively with "Group", while the name is
                    // compared ignoring case; Any stops at the first match.
                    result = machineEntry.Children.Cast<DirectoryEntry>().Any(a => a.SchemaClassName.Equals("Group") && a.Name.Equals(ConsoleLogonUsersGroup, StringComparison.InvariantCultureIgnoreCase));
                }
            }
            catch (Exception e)
            {
                // Any error leaves result false, so callers treat the group as missing and may try
                // to create it.
                Log.Error("Issue occured when finding local group '{0}'. {1}", ConsoleLogonUsersGroup, e);
            }
            return result;
        }

        /// <summary>
        /// Warpper utility class for Lsa functions.
        /// </summary>
        private class LsaWrapper
        {
            /// <summary>
            /// Used to set POLICY_ALL_ACCESS
            /// </summary>
            private enum LSA_AccessPolicy : long
            {
                /// <summary>
                /// OR-ing all thirteen flags gives 0x1FFF, the access mask that both SetRight and
                /// RemoveRight request.
                /// </summary>
                POLICY_VIEW_LOCAL_INFORMATION = 0x00000001L,
                POLICY_VIEW_AUDIT_INFORMATION = 0x00000002L,
                POLICY_GET_PRIVATE_INFORMATION = 0x00000004L,
                POLICY_TRUST_ADMIN = 0x00000008L,
                POLICY_CREATE_ACCOUNT = 0x00000010L,
                POLICY_CREATE_SECRET = 0x00000020L,
                POLICY_CREATE_PRIVILEGE = 0x00000040L,
                POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080L,
                POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100L,
                POLICY_AUDIT_LOG_ADMIN = 0x00000200L,
                POLICY_SERVER_ADMIN = 0x00000400L,
                POLICY_LOOKUP_NAMES = 0x00000800L,
                POLICY_NOTIFICATION = 0x00001000L
            }

            /// <summary>
            /// String to be used to describe the Unicode string structure used by the LSA commands.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            private struct LSA_UNICODE_STRING
            {
                /// <summary>
                /// Length and MaximumLength count bytes, not characters, and Length excludes the
                /// terminating null.
                /// </summary>
                public UInt16 Length;
                public UInt16 MaximumLength;
                public IntPtr Buffer;
            }

            /// <summary>
            /// Attributes to be sent as an object attribute structure.  All fields in this
            /// structure must be set to 0.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            private struct LSA_OBJECT_ATTRIBUTES
            {
                /// <summary>
                /// Both callers pass this with every field set to zero.
                /// </summary>
                public int Length;
                public IntPtr RootDirectory;
                public readonly LSA_UNICODE_STRING ObjectName;
                public uint Attributes;
                public IntPtr SecurityDescriptor;
                public IntPtr SecurityQualityOfService;
            }

            /// <summary>
            /// Returns an NTSTATUS; callers convert it with LsaNtStatusToWinError before checking
            /// for zero.
            /// </summary>
            [DllImport("advapi32.dll")]
            private static extern UInt32 LsaOpenPolicy(ref LSA_UNICODE_STRING SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, int DesiredAccess, out IntPtr PolicyHandle);

            [DllImport("advapi32.dll", SetLastError = true)]
            private static extern UInt32 LsaAddAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, LSA_UNICODE_STRING[] UserRights, UInt32 CountOfRights);

            [DllImport("advapi32.dll", SetLastError = true)]
            private static extern UInt32 LsaRemoveAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, bool AllRights, LSA_UNICODE_STRING[] UserRights, UInt32 CountOfRights);

            [DllImport("advapi32")]
            public static extern void FreeSid(IntPtr pSid);

            [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern bool LookupAccountName(
            string lpSystemName,
            string lpAccountName,
            IntPtr psid,
            ref int cbsid,
            StringBuilder domainName,
            ref int cbdomainLength,
            ref int use);

            [DllImport("advapi32.dll")]
            private static extern bool IsValidSid(IntPtr pSid);

            [DllImport("advapi32.dll")]
            private static extern long LsaClose(IntPtr ObjectHandle);

            [DllImport("kernel32.dll")]
            private static extern int GetLastError();

            [DllImport("advapi32.dll")]
            private static extern UInt32 LsaNtStatusToWinError(UInt32 status);

            /// <summary>
            /// Grants privilegeName to accountName and returns 0 on success. It resolves the
            /// account SID, opens the LSA policy, adds the right and closes the handle, and any
            /// failure throws an Exception carrying the Win32 error code.
            /// </summary>
            public long SetRight(string accountName, string privilegeName)
            {
                long result = 0;

                var userSID = new IntPtr();
                var cbsid = new Int32();
                var domainName = new StringBuilder();
                var cbdomainLength = new Int32();
                var use = new Int32();

                // This first call passes zero-sized buffers only to learn the required SID and
                // domain-name sizes in cbsid and cbdomainLength; its false result is expected and
                // ignored.
                LookupAccountName(string.Empty, accountName, userSID, ref cbsid, domainName, ref cbdomainLength, ref use);

                // The buffers are sized from the values reported by the first call before the real
                // lookup is made.
                domainName = new StringBuilder(cbdomainLength);
                userSID = Marshal.AllocHGlobal(cbsid);

                var res = LookupAccountName(string.Empty, accountName, userSID, ref cbsid, domainName, ref cbdomainLength, ref use);

                // Only this second lookup is checked; if it fails, the last Win32 error goes into
                // the exception message.
                if (res == false)
                {
                    result = GetLastError();
                    throw new Exception($"{"LookupAccountName failed"}: {result}");
                }

                // Left empty, so no remote system name is supplied.
                var systemName = new LSA_UNICODE_STRING();
                var desiredAccess = (int)(LSA_AccessPolicy.POLICY_VIEW_LOCAL_INFORMATION | LSA_AccessPolicy.POLICY_VIEW_AUDIT_INFORMATION |
                    LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION | LSA_AccessPolicy.POLICY_TRUST_ADMIN |
                    LSA_AccessPolicy.POLICY_CREATE_ACCOUNT | LSA_AccessPolicy.POLICY_CREATE_SECRET |
                    LSA_AccessPolicy.POLICY_CREATE_PRIVILEGE | LSA_AccessPolicy.POLICY_SET_DEFAULT_QUOTA_LIMITS |
                    LSA_AccessPolicy.POLICY_SET_AUDIT_REQUIREMENTS | LSA_AccessPolicy.POLICY_AUDIT_LOG_ADMIN |
                    LSA_AccessPolicy.POLICY_SERVER_ADMIN | LSA_AccessPolicy.POLICY_LOOKUP_NAMES |
                    LSA_AccessPolicy.POLICY_NOTIFICATION);
                var policyHandle = IntPtr.Zero;

                var attributes = new LSA_OBJECT_ATTRIBUTES
                {
                    Length = 0,
                    RootDirectory = IntPtr.Zero,
                    Attributes = 0,
                    SecurityDescriptor = IntPtr.Zero,
                    SecurityQualityOfService = IntPtr.Zero
                };

                // Converting the NTSTATUS keeps 0 as success and turns any other value into the
                // Win32 code used in the message.
                result = LsaNtStatusToWinError(LsaOpenPolicy(ref systemName, ref attributes, desiredAccess, out policyHandle));
                if (result != 0)
                {
                    LsaClose(policyHandle);
                    throw new Exception($"{"OpenPolicy failed"}: {result}");
                }

                var userRights = new[]
                {
                    new LSA_UNICODE_STRING
                    {
                        // Example: "SeInteractiveLogonRight" has 23 characters, so Length is 46
                        // bytes and MaximumLength is 48, which leaves room for the terminator that
                        // StringToHGlobalUni writes.
                        Buffer = Marshal.StringToHGlobalUni(privilegeName),
                        Length = (UInt16)(privilegeName.Length*sizeof(char)),
                        MaximumLength = (UInt16)((privilegeName.Length + 1)*sizeof(char))
                    }
                };

                // One right is passed, so the count is 1. On failure the handle is closed before
                // the throw.
                result = LsaNtStatusToWinError(LsaAddAccountRights(policyHandle, userSID, userRights, 1));
                if (result != 0)
                {
                    LsaClose(policyHandle);
                    FreeSid(userSID);
                    throw new Exception($"Failed to add group '{accountName}' to 'Allow log on locally' policy. Error code: {result}");
                }

                LsaClose(policyHandle);
                FreeSid(userSID);

                // Execution reaches this point only when result is 0.
                return result;
            }

            /// <summary>
            /// Follows the same lookup and policy-open sequence as SetRight, but removes the right
            /// instead of adding it.
            /// </summary>
            public long RemoveRight(string accountName, string privilegeName)
            {
                long result = 0;

                var userSID = new IntPtr();
                var cbsid = new Int32();
                var domainName = new StringBuilder();
                var cbdomainLength = new Int32();
                var use = new Int32();

                LookupAccountName(string.Empty, accountName, userSID, ref cbsid, domainName, ref cbdomainLength, ref use);

                domainName = new StringBuilder(cbdomainLength);
                userSID = Marshal.AllocHGlobal(cbsid);

                var res = LookupAccountName(string.Empty, accountName, userSID, ref cbsid, domainName, ref cbdomainLength, ref use);

                if (res == false)
                {
                    result = GetLastError();
                    throw new Exception($"{"LookupAccountName failed"}: {result}");
                }

                var systemName = new LSA_UNICODE_STRING();
                var desiredAccess = (int)(LSA_AccessPolicy.POLICY_VIEW_LOCAL_INFORMATION | LSA_AccessPolicy.POLICY_VIEW_AUDIT_INFORMATION |
                    LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION | LSA_AccessPolicy.POLICY_TRUST_ADMIN |
                    LSA_AccessPolicy.POLICY_CREATE_ACCOUNT | LSA_AccessPolicy.POLICY_CREATE_SECRET |
                    LSA_AccessPolicy.POLICY_CREATE_PRIVILEGE | LSA_AccessPolicy.POLICY_SET_DEFAULT_QUOTA_LIMITS |
                    LSA_AccessPolicy.POLICY_SET_AUDIT_REQUIREMENTS | LSA_AccessPolicy.POLICY_AUDIT_LOG_ADMIN |
                    LSA_AccessPolicy.POLICY_SERVER_ADMIN | LSA_AccessPolicy.POLICY_LOOKUP_NAMES |
                    LSA_AccessPolicy.POLICY_NOTIFICATION);
                var policyHandle = IntPtr.Zero;

                var attributes = new LSA_OBJECT_ATTRIBUTES
                {
                    Length = 0,
                    RootDirectory = IntPtr.Zero,
                    Attributes = 0,
                    SecurityDescriptor = IntPtr.Zero,
                    SecurityQualityOfService = IntPtr.Zero
                };

                result = LsaNtStatusToWinError(LsaOpenPolicy(ref systemName, ref attributes, desiredAccess, out policyHandle));
                if (result != 0)
                {
                    LsaClose(policyHandle);
                    throw new Exception($"{"OpenPolicy failed"}: {result}");
                }

                var userRights = new[]
                {
                    new LSA_UNICODE_STRING
                    {
                        Buffer = Marshal.StringToHGlobalUni(privilegeName),
                        Length = (UInt16)(privilegeName.Length*sizeof(char)),
                        MaximumLength = (UInt16)((privilegeName.Length + 1)*sizeof(char))
                    }
                };


                // With AllRights set to false, only the listed right is removed and the account's
                // other rights are left unchanged.
                result = LsaNtStatusToWinError(LsaRemoveAccountRights(policyHandle, userSID, false, userRights, 1));
                if (result != 0)
                {
                    LsaClose(policyHandle);
                    FreeSid(userSID);
                    throw new Exception($"Failed to remove group '{accountName}' from 'Allow log on locally' policy. Error code: {result}");
                }

                LsaClose(policyHandle);
                FreeSid(userSID);

                // Execution reaches this point only when result is 0.
                return result;
            }
        }
    }
}
