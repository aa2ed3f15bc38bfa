using System;

namespace Zalmevik.Garratia.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// Work on one object of the domain, disposed after
    /// </summary>
    public partial class ADDomain
    {
        /// <summary>
        /// Hands the object with the DN to the action (null when no such object exists) and
        /// disposes it after. The attributes are those the action reads; the object loads them as
        /// they are read.
        /// </summary>
        public void UsingDirectoryObject(DistinguishedName dn, AttributeType[] attributes, Action<DirectoryObject> action)
        {
            using (DirectoryObject directoryObject = DirectoryService.GetDirectoryObject(dn))
            {
                action(directoryObject);
            }
        }

        /// <summary>
        /// Hands the object with the GUID to the action (null when no such object exists) and
        /// disposes it after.
        /// </summary>
        public void UsingDirectoryObject(AdGuid guid, AttributeType[] attributes, Action<DirectoryObject> action)
        {
            using (DirectoryObject directoryObject = DirectoryService.GetDirectoryObject(guid.Guid))
            {
                action(directoryObject);
            }
        }
    }
}
