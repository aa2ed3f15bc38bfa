using System.Collections.Generic;
using System.ServiceModel;
using System.DirectoryServices.Protocols;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Every operation takes directoryServiceUuid first to choose which configured LDAP service it
    /// runs against.
    /// </summary>
    public interface ILDAPDirectoryServiceRpc
    {
        //AuthenticateUser with username
        LDAPSerializedDirectoryServiceUser AuthenticateUserByUserName(string directoryServiceUuid, string username, string password, string requestInfo = null);

        //AuthenticateUser with uuid
        LDAPSerializedDirectoryServiceUser AuthenticateUserByUuid(string directoryServiceUuid, string uuid, string password, string requestInfo = null);

        //quickAuthenticateUserByDn 
        bool QuickAuthenticateUserByDn(string directoryServiceUuid, string DN, string password, string requestInfo = null);

        //quickAuthenticateUserByUsername
        bool QuickAuthenticateByUserName(string directoryServiceUuid, string username, string password, string requestInfo = null);

        //change password
        ChangePasswordResult ChangePassword(string directoryServiceUuid, string DN, string oldPass, string newPass);

        //reset password
        ChangePasswordResult ResetPassword(string directoryServiceUuid, string DN, string newPass);


        // get methods

        LDAPSerializedDirectoryServiceEntity GetEntityByPath(string directoryServiceUuid, string path);

        /// <summary>
        /// refresh tells the call whether to fetch the entity again instead of using a copy already
        /// held.
        /// </summary>
        LDAPSerializedDirectoryServiceEntity GetEntityByUuid(string directoryServiceUuid, string uuid, bool refresh);

        /// <summary>
        /// This looks up a group by its name.
        /// </summary>
        LDAPSerializedDirectoryServiceGroup GetGroup(string directoryServiceUuid, string name);

        /// <summary>
        /// refresh has the same meaning here as in GetEntityByUuid.
        /// </summary>
        LDAPSerializedDirectoryServiceGroup GetGroupByUuid(string directoryServiceUuid, string uuid, bool refresh);

        /// <summary>
        /// This looks up a user by username.
        /// </summary>
        LDAPSerializedDirectoryServiceUser GetUser(string directoryServiceUuid, string username);

        /// <summary>
        /// refresh has the same meaning here as in GetEntityByUuid.
        /// </summary>
        LDAPSerializedDirectoryServiceUser GetUserByUuid(string directoryServiceUuid, string uuid, bool refresh);

        /// <summary>
        /// This takes names rather than UUIDs.
        /// </summary>
        bool UserInGroup(string directoryServiceUuid, string username, string groupname);

        //search methods
        ILDAPPagedSearchResultInternal EntityQuery(string directoryServiceUuid, string filter, int pageSize,
            SearchType searchType);
        /// <summary>
        /// Pass the handle from the previous page; stop once Final is true.
        /// </summary>
        ILDAPPagedSearchResultInternal PagedEntityQueryNextPage(LDAPPagedSearchHandle handle);
        /// <summary>
        /// This takes a uuid, not a username.
        /// </summary>
        bool QuickUserValidate(string directoryServiceUuid, string uuid);


        //utility method to prepare LDAPDirectoryService object
        // config list includes the default config and other configs
        void SetLDAPConfig(List<LDAPConfigV2> config);

        //Will test the specified config by connecting to the server and running a basic operation.
        //Returns a text description of any errors encountered.
        string VerifyLDAPConfig(LDAPConfigV2 config);

        //Updates a configuration on the proxy (without clearing out all the configs). 
        void AddOrUpdateLDAPConfig(LDAPConfigV2 config);

        //Remove config by directory service ID
        void RemoveLDAPConfig(string directoryServiceUuid);

        //Attempt to convert the LDAPConfig into a version with a more precise guess as to
        //the underlying server type
        ServerAttributesV1 GetServerAttributes(LDAPConfigV2 config, string[] knownUniqueIdentifers);

        /// <summary>
        /// password is optional and defaults to null.
        /// </summary>
        void AddLdapEntity(string directoryServiceUuid, string entityDistinguishedName, Dictionary<string, object> attributes, string password = null);

        /// <summary>
        /// This removes the entity with the given distinguished name.
        /// </summary>
        void RemoveLdapEntity(string directoryServiceUuid, string entityDistinguishedName);
    }
}
