using System;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public partial class MemoryRoleProvider
    {
        /// <summary>
        /// Reads this computer's zone information again, whatever its age.
        /// </summary>
        private void LoadComputerInfo()
        {
            RefreshLocalInfoInternal(TimeSpan.Zero);
        }

        /// <summary>
        /// A computer zone lies under its computer object: the nearest ancestor of the zone that
        /// is a computer gives the handle (DN); it stays as it is when there is none.
        /// </summary>
        private static void searchCZfromDomain(ADDomain adDomain, DistinguishedName zoneDn, ref string computerZoneHandle)
        {
            string found = computerZoneHandle;
            for (DistinguishedName dn = zoneDn.ParentDN; dn != null && found == computerZoneHandle; dn = dn.ParentDN)
            {
                adDomain.UsingDirectoryObject(dn, null, obj =>
                {
                    if (obj != null && obj.ClassType != null && string.Equals(obj.ClassType.Name, "computer", StringComparison.OrdinalIgnoreCase))
                        found = zoneDn.ToString();
                });
            }
            computerZoneHandle = found;
        }
    }
}
