using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Names of SIDs
    /// </summary>
    public static class SidExtensions
    {
        /// <summary>
        /// The DOMAIN\user name Windows gives the SID
        /// </summary>
        public static SamName GetSamName(this SecurityIdentifier sid)
        {
            return new SamName(((NTAccount)sid.Translate(typeof(NTAccount))).Value);
        }
    }
}
