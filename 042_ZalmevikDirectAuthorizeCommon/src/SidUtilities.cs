/*
 * Returns one of two fixed SIDs for a given SID, chosen by whether Account reports that SID as a
 * local account.
 */
using System.Security.Principal;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Provides common methods pertaining to sid's.
    /// </summary>
    public static class SidUtilities
    {
        public static SecurityIdentifier GetAllUsersSid(SecurityIdentifier sid)
        {
            return Account.IsSidLocalAccount(sid) ? new SecurityIdentifier("S-1-5-37-37") : new SecurityIdentifier("S-1-5-37-38");
        }
    }
}
