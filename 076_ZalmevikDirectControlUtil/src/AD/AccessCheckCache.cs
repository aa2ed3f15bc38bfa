/*
 * Holds three lookup tables, created empty by the constructor: sets of SIDs keyed by Guid, and
 * arrays of access rules keyed by Guid or by string.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Zalmevik.DirectControl.Util.AD
{
    public class AccessCheckCache
    {
        public AccessCheckCache()
        {
            GroupTokens = new Dictionary<Guid, HashSet<System.Security.Principal.SecurityIdentifier>>();
            ResourceAcl = new Dictionary<Guid, ActiveDirectoryAccessRule[]>();
            // Keys compare case-insensitively under the current culture, so strings differing only
            // in letter case share one entry.
            SecurityDescriptorAcl = new Dictionary<string, ActiveDirectoryAccessRule[]>(StringComparer.CurrentCultureIgnoreCase);
        }
        /// <summary>
        /// Each Guid maps to a set, so a SID added twice is stored once.
        /// </summary>
        internal Dictionary<Guid, HashSet<System.Security.Principal.SecurityIdentifier>> GroupTokens
        {
            set;
            get;
        }
        internal Dictionary<Guid, ActiveDirectoryAccessRule[]> ResourceAcl
        {
            get;
            set;
        }
        /// <summary>
        /// Put non-dirsync search
        /// </summary>
        internal Dictionary<string, ActiveDirectoryAccessRule[]> SecurityDescriptorAcl
        {
            get;
            set;
        }
    }
}
