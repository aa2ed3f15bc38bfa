/*
 * Finds the account that owns the current process by querying WMI's Win32_Process class for the
 * current process id and calling its GetOwner method. The two strings GetOwner returns are
 * combined into an NTAccount. That account is translated to a SecurityIdentifier, and both are
 * returned together.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Diagnostics;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public static class ProcessUtils
    {
        /// <summary>
        /// Return the NTAccount owner and SecurityIdentifier of the current process
        /// </summary>
        /// <returns>NTAccount and SecurityIdentifier tuple</returns>
        /// <exception cref="InvalidOperationException">The current process could not be found.</exception>
        public static Tuple<NTAccount, SecurityIdentifier> GetCurrentProcessOwnerInfo()
        {
            int pid = Process.GetCurrentProcess().Id;
            var ownerSearcher = new ManagementObjectSearcher(
                new ObjectQuery($"Select * from Win32_Process Where ProcessID = '{pid}'"));

            // The query runs once here to check for a match and again in the loop below.
            if (ownerSearcher.Get().Count == 0)
                throw new InvalidOperationException("Could not find the current process");

            foreach (ManagementObject wmiObj in ownerSearcher.Get())
            {
                var args = new object[2];
                wmiObj.InvokeMethod("GetOwner", args);
                var domain = args[0].ToString();
                var acct = new NTAccount(args[1].ToString(), domain);
                var sid = (SecurityIdentifier)acct.Translate(typeof(SecurityIdentifier));
                // Only the first matching object is used.
                return Tuple.Create(acct, sid);
            }
            return null;
        }
    }
}
