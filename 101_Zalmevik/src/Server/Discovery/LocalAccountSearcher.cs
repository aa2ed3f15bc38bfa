/*
 * Lists the local user accounts that belong to a named local group on a remote Windows host. The
 * constructor reads the host's active computer name from its registry with the given credentials.
 * GetLocalGroupMembers then runs the Netapi32 member enumeration under those same credentials and
 * keeps only user members whose domain part equals that computer name, so domain accounts are left
 * out. The computer name stored by the constructor is what that filter compares against.
 */
using System;
using System.Collections.Generic;

using Zalmevik.Dravonex.Core;
using Zalmevik.Server.Interface;
using Zalmevik.Server.Windows;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;

using Zalmevik.Dravonex.Helpers.Log4net;

namespace Zalmevik.Server.Discovery
{
    // http://docs.microsoft.com/en-us/windows/desktop/api/lmaccess/ns-lmaccess-_localgroup_members_info_0
    public class LocalAccountSearcher
    {
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("LocalAccountSearcher");
        private readonly string m_hostName;
        private readonly string m_userName;
        private readonly string m_password;
        private readonly string m_computerName;

        /// <summary>
        /// Win32 sentinel that asks NetLocalGroupGetMembers to allocate a buffer big enough for
        /// every entry, which is why one call is made and the resume handle is never reused.
        /// </summary>
        private const int MAX_PREFERRED_LENGTH = -1;
        /// <summary>
        /// Values follow declaration order from zero, so SidUsageDomainAndName is 2, the level
        /// whose records match LOCALGROUP_MEMBERS_INFO_2.
        /// </summary>
        private enum INFO_LEVEL
        {
            SidOnly,
            SidUsageAndName,
            SidUsageDomainAndName,
            DomainAndName
        }

        // http://www.pinvoke.net/default.aspx/netapi32/NetLocalGroupGetMembers.html

        [DllImport("NetAPI32.dll", CharSet = CharSet.Unicode)]
        static extern int NetLocalGroupGetMembers(
        [MarshalAs(UnmanagedType.LPWStr)] string servername,
        [MarshalAs(UnmanagedType.LPWStr)] string localgroupname,
        int level,
        out IntPtr bufptr,
        int prefmaxlen,
        out int entriesread,
        out int totalentries,
        ref IntPtr resumehandle);

        //http://www.pinvoke.net/default.aspx/netapi32/netapibufferfree.html
        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern int NetApiBufferFree(IntPtr Buffer);


        public LocalAccountSearcher(string hostName, string userName, string password)
        {
            Contract.IsNotNullOrWhitespace(hostName, "hostName");
            Contract.IsNotNullOrWhitespace(userName, "userName");
            Contract.IsNotNullOrWhitespace(password, "password");

            m_hostName = hostName;
            m_userName = userName;
            m_password = password;

            var valueNames = new[] { "ComputerName" };
            var computerNameResults = WinRegistry.GetRegistryValues(m_userName, m_password, hostName, RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Control\ComputerName\ActiveComputerName", valueNames, WinRegistryOptions.None, true);
            // The name is kept only when the lookup returned at least one non-null value of string
            // kind. Otherwise it stays null, and GetLocalGroupMembers then matches no accounts,
            // because a non-null domain part never equals null.
            m_computerName = (
                     (computerNameResults != null) && (computerNameResults.Length >= 1) && (computerNameResults[0] != null) && (computerNameResults[0].ValueKind == RegistryValueKind.String)) ? (string)computerNameResults[0].Value : null;
            s_logger.DebugFormat("Computer name for {0} is {1}", hostName, m_computerName ?? "<none>");
        }

        /// <summary>
        /// Sequential Unicode layout matching the level-2 record the API returns; its marshalled
        /// size is the stride used to walk the returned array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOCALGROUP_MEMBERS_INFO_2
        {
            public IntPtr lgrmi2_sid;
            public SID_NAME_USE lgrmi2_sidusage;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lgrmi2_domainandname;
        }

        /// <summary>
        /// Numbering starts at 1 to line up with the Win32 SID usage codes read from each record.
        /// </summary>
        private enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        public List<string> GetLocalGroupMembers(string groupName)
        {
            Contract.IsNotNullOrWhitespace(groupName, "groupName");

            var localAccounts = new List<string>();

            // The whole query runs inside the credential callback so the remote call authenticates
            // as the stored user; localAccounts is filled from within the callback and returned
            // afterwards.
            ImpersonateHelper.RunAsNewCredentials(m_userName, m_password, () =>
           {
               int entriesRead;
               int totalEntries;
               IntPtr resumeHandle = IntPtr.Zero;
               IntPtr bufptr;
               var rc = NetLocalGroupGetMembers(m_hostName, groupName, (int)INFO_LEVEL.SidUsageDomainAndName, out bufptr, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, ref resumeHandle);
               // On a nonzero status the method logs and returns an empty list rather than
               // throwing.
               if (rc != 0)
               {
                   s_logger.DebugFormat("NetLocalGroupGetMembers failed for {0} {1}: {2}", m_hostName, groupName, rc);
                   return;
               }

               try
               {
                   s_logger.DebugFormat("NetLocalGroupGetMembers for {0} {1}: entriesRead = {2}, totalEntries = {3}", m_hostName, groupName, entriesRead, totalEntries);
                   if (entriesRead > 0)
                   {
                       // Loop through the entries
                       var iter = bufptr;
                       // Records are contiguous structs, so the pointer advances by the marshalled
                       // struct size on each pass; with 3 entries of size s it reads at offsets 0,
                       // s and 2s.
                       for (int i = 0; i < entriesRead; i++)
                       {
                           var member = (LOCALGROUP_MEMBERS_INFO_2)Marshal.PtrToStructure(iter, typeof(LOCALGROUP_MEMBERS_INFO_2));
                           var sid = new SecurityIdentifier(member.lgrmi2_sid);
                           s_logger.DebugFormat("NetLocalGroupGetMembers for {0} {1}: Entry {2}: SidType = {3}, domainAndName = {4}, sid = {5}", m_hostName, groupName, i, member.lgrmi2_sidusage, member.lgrmi2_domainandname, sid);

                           if (member.lgrmi2_sidusage == SID_NAME_USE.SidTypeUser)
                           {
                               // Names arrive as domain\name. On a host named host1, HOST1\admin
                               // yields admin because the comparison ignores case, while
                               // CORP\admin is skipped.
                               var splits = member.lgrmi2_domainandname.Split('\\');
                               if (string.Equals(splits[0], m_computerName, StringComparison.OrdinalIgnoreCase))
                               {
                                   localAccounts.Add(splits[1]);
                               }
                           }
                           iter = IntPtr.Add(iter, Marshal.SizeOf(typeof(LOCALGROUP_MEMBERS_INFO_2)));
                       }
                   }
               }
               finally
               {
                   // Freeing in finally releases the buffer the API allocated even if marshalling
                   // or SID parsing throws partway through the loop.
                   NetApiBufferFree(bufptr);
               }
           });

            return localAccounts;
        }
    }
}
