using System.Collections.Generic;
using System.DirectoryServices;
using System.ServiceModel;
using Zalmevik.Dravonex.Data;
using System.Dynamic;
using System;
using Zalmevik.Cloud.Core.Interfaces.DirectoryServices;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Provides operations for Zalmevik to use CloudManager like Active Directory.
    /// </summary>
    public partial interface IADDirectoryService
    {
        #region Instance Methods

        /// <summary>
        /// Verify a user password.
        /// </summary>
        /// <param name="username">Username to verify</param>
        /// <param name="password">Password to check</param>
        /// <returns></returns>
        VerifyResult VerifyUser(string username, string password, RequestType requestType = RequestType.DEFAULT);

        /// <summary>
        /// This variant takes a descriptor in place of a plain username string.
        /// </summary>
        VerifyResult VerifyUserV2(ADUserDescriptor userDescriptorValues, string password, RequestType requestType = RequestType.DEFAULT);
        
        /// <summary>
        /// Does a quick user verification, just checks whether user exists in the AD
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        VerifyResult QuickVerifyUser(string username, string password);

        /// <summary>
        /// This is the descriptor-based form of QuickVerifyUser.
        /// </summary>
        VerifyResult QuickVerifyUserV2(ADUserDescriptor userDescriptorValues, string password);

        /// <summary>
        /// Quickly validate credentials.
        /// </summary>
        /// <param name="user">User's UPN (domain name should be FQDN).</param>
        /// <param name="password">User's password.</param>
        /// <returns>True if credentials are valid.</returns>
        bool QuickAuthenticate(string user, string password);

        /// <summary>
        /// DCAMINT-7354	A bool QuickValidate(string user) function should be provide to check a user's existence.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        bool QuickValidate(string user);
        /// <summary>
        /// This returns a ValidateResult instead of a bare bool.
        /// </summary>
        ValidateResult QuickValidateV2(string username);
        /// <summary>
        /// This variant takes a user descriptor rather than a username.
        /// </summary>
        ValidateResult QuickValidateV3(ADUserDescriptor userDescriptorValues);

        /// <summary>
        /// Gets a user object in SerializedDirectoryEntry format.
        /// </summary>
        /// <param name="username">Username to retrieve user object for.</param>
        /// <returns>Serialized User Object</returns>
        SerializedDirectoryEntry GetUser(string username);

        /// <summary>
        /// Gets a group object in SerializedDirectoryEntry format.
        /// </summary>
        /// <param name="groupname">Groupname to retrieve object for.</param>
        /// <returns></returns>
        SerializedDirectoryEntry GetGroup(string groupname);

        /// <summary>
        /// Gets an object which could be either a user or a group
        /// in a SerializedDirectoryEntry format.
        /// </summary>
        /// <param name="uuid">UUID to look for.</param>
        /// <returns></returns>
        SerializedDirectoryEntry GetEntity(string uuid);

        /// <summary>
        /// Creates a user object with the given name and password.
        /// </summary>
        /// <param name="username">The username for the object.</param>
        /// <param name="password">The password for the object.</param>
        /// <returns></returns>
        SerializedDirectoryEntry CreateUser(string username, string password);

        /// <summary>
        /// Creates a group object with the given name.
        /// </summary>
        /// <param name="groupname">Group to create.</param>
        /// <returns></returns>
        SerializedDirectoryEntry CreateGroup(string groupname);

        /// <summary>
        /// Checks to see if the user is in the group.
        /// 
        /// </summary>
        /// <param name="username"></param>
        /// <param name="groupname"></param>
        /// <returns></returns>
        bool UserInGroup(string username, string groupname);

        /// <summary>
        /// This is the descriptor-based form of UserInGroup.
        /// </summary>
        bool UserInGroupV2(ADUserDescriptor userdesc, GroupDescriptor group);

        /// <summary>
        /// Paged Search.
        /// </summary>
        /// <param name="searchArguments"></param>
        /// <returns></returns>
        PagedActiveDirectorySearchResult PagedSearch(PagedActiveDirectorySearch searchArguments);

        /// <summary>
        /// Used for releasing SearchResultsCollection and closing connection, 
        /// and also used for clean up the cache.
        /// </summary>
        /// <param name="searchArguments"></param>
        void ClosePagedSearch(PagedActiveDirectorySearch searchArguments);

        /// <summary>
        /// Mutation for adding, editing, or removing attributes off of an entity in
        /// serialized AD.
        /// </summary>
        /// <param name="uuid">UUID of entity to mutate.</param>
        /// <param name="properties">Dictionary of properties to modify,
        /// maps property name (as defined on the User object) to list of values.</param>
        SerializedDirectoryEntry UpdateObject(string uuid, Dictionary<string, List<string>> properties);
        #endregion

        /// <summary>
        /// This performs the update with the given account's credentials.
        /// </summary>
        SerializedDirectoryEntry UpdateObjectv2(string uuid, Dictionary<string, List<string>> properties, string username, string password);
        #region Partially Parallel Arrays

        /// <summary>
        /// Mutation for attributes of an entity, done as the given user.
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="properties"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        SerializedDirectoryEntry UpdateObjectv3(string uuid, Dictionary<string, List<string>> properties,
            string username, string password);
        #endregion

        /// <summary>
        /// Mutation for setting the UserAccountControl attribute.
        /// </summary>
        /// <param name="uuid">UUID of object to mutate.</param>
        /// <param name="newValue">New UserAccountControl.</param>
        SerializedDirectoryEntry UpdateUserAccountControl(string uuid, int newValue);

        /// <summary>
        /// Adds a member to a group.
        /// </summary>
        /// <param name="groupDn"></param>
        /// <param name="memberDn"></param>
        /// <returns></returns>
        bool AddMember(string groupDn, string memberDn);

        /// <summary>
        /// Removes a member from a group.
        /// </summary>
        /// <param name="groupDn"></param>
        /// <param name="memberDn"></param>
        /// <returns></returns>
        bool RemoveMember(string groupDn, string memberDn);

        /// <summary>
        /// Determines editable properties for the given user.
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="properties">List of properties, these properties should match
        /// the DirectoryServiceLDAPUser properties.</param>
        /// <returns>Returns properties whether they are editable or not.</returns>
        System.Collections.Generic.Dictionary<string, bool> CanEditProperties(string uuid, List<string> properties);

        /// <summary>
        /// This checks which properties can be edited, using the given account's credentials.
        /// </summary>
        System.Collections.Generic.Dictionary<string, bool> CanEditPropertiesv2(string uuid, List<string> properties, string username, string password);

        /// <summary>
        /// This returns only success or failure; the V2 form returns a ChangePasswordResult.
        /// </summary>
        bool ResetUserPassword(string username, string oldPassword, string newPassword);

        /// <summary>
        /// This works like ResetUserPassword but returns a detailed result.
        /// </summary>
        ChangePasswordResult ResetUserPasswordV2(string username, string oldPassword, string newPassword);

        /// <summary>
        /// This sets the password as an admin account instead of with the user's old password.
        /// </summary>
        ChangePasswordResult ResetUserPasswordV3(string username, string password, string adminUsername, string adminPassword);

        /// <summary>
        /// Unlock a user account who might be locked out by
        /// repeated login failures. The account must be enabled,
        /// or an error or exception be returned. 
        /// </summary>
        /// <param name="username"></param>
        /// <param name="adminUsername">Null means self</param>
        /// <param name="adminPassword"></param>
        /// <returns>A map describing update results by
        /// field</returns>
        DataEntity UnlockAccount(string username, string adminUsername, string adminPassword);
        
        /// <summary>
        /// Clears the user cache.
        /// </summary>
        /// <returns></returns>
        bool ClearUserCache();

        /// <summary>
        /// This takes no arguments and returns nothing.
        /// </summary>
        void NotifyEnvironment();
        #region PagedADGroupMemberSearch
        /// <summary>
        /// Each search started here must be closed with ClosePagedGroupMemberSearch, using the same
        /// arguments.
        /// </summary>
        PagedADGroupMemberSearchResult PagedGroupMemberSearch(PagedADGroupMemberSearch searchArguments);
        /// <summary>
        /// This releases the server-side state held for the search that is passed in.
        /// </summary>
        void ClosePagedGroupMemberSearch(PagedADGroupMemberSearch searchArguments);
        #endregion
        #region UserGroups
        /// <summary>
        /// cacheCreds and checkAlternateIds each change how this call behaves, so pass them
        /// explicitly.
        /// </summary>
        bool ValidateUser(string user, string password, bool cacheCreds, bool checkAlternateIds);
        //added for SAML, this interface is intended to return non-proxy'd somethings
        //thus it's not worth it to put this on shared interface
        SerializedDirectoryEntry GetUserObject(string username);
        #endregion
        /// <summary>
        /// This looks up an entry directly by its directory path.
        /// </summary>
        SerializedDirectoryEntry GetObjectByPath(string path);
        #region GetDirectoryObject group of methods
        /// <summary>
        /// The query parameter object selects the key type; see ObjectKeyType.
        /// </summary>
        GetDirectoryObjectsResult GetDirectoryObjects(GetDirectoryObjectsParam objectQuery);
        #endregion
        /// <summary>
        /// requestInfo is optional and defaults to null.
        /// </summary>
        SerializedDirectoryEntry AuthenticateUser(string username, string password, string requestInfo = null);
    }
}
