namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Defines a serialized LDAP user entity.
    /// </summary>
    public interface ILDAPSerializedDirectoryServiceUser : ILDAPSerializedDirectoryServiceEntity
    {
    }
}
