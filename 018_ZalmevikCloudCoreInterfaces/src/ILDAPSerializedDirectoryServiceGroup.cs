using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Defines a serialized LDAP group entity.
    /// </summary>
    public interface ILDAPSerializedDirectoryServiceGroup: ILDAPSerializedDirectoryServiceEntity
    {
        /// <summary>
        /// Group Members
        /// </summary>
        IEnumerable<LDAPSerializedDirectoryServiceUser> Members
        {
            // This holds the members as serialized users only.
            get;
        }
    }
}
