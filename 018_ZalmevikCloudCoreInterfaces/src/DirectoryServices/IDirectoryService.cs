using System.Collections.Generic;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    /// <summary>
    /// The IDirectoryService interface.
    /// </summary>
    public interface IDirectoryService
    {
        #region Miscellaneous Properties
        /// <summary>
        /// The service name.
        /// </summary>
        string ServiceName { get; }

        /// <summary>
        /// The service type.
        /// </summary>
        string ServiceType { get; }

        /// <summary>
        /// Get the display string for ServiceName
        /// </summary>
        string InternationalizedServiceName { get; }

        /// <summary>
        /// Get the display string for ServiceName including ServiceType if needed, e.g., [ManagedDirectory]ADService1
        /// </summary>
        string FullyQualifiedInternationalizedServiceName { get; }

        /// <summary>
        /// Identifies the UUID for the directory service.
        /// </summary>
        string Uuid { get; set; }
        #endregion

        /// <summary>
        /// Maps the constant property name to the directory service.
        /// </summary>
        DataEntity PropertyToAttributeMap { get; set; }

        // Attibutes in DataEntity are stringOrEmptyArray type. It can be string or string array.
        // like below
        //	<ScriptingAttributeToUserAttributeMap>
        //		<ExtensionAttribute1>targeted</ExtensionAttribute1>
        //		<ExtensionAttribute2>
        //		    <stringOrEmptyArray>
        //		      <!-- repeated content of stringOrEmptyArray -->
        //		      <string>Claimed</string>
        //		      <string>IsAdmin</string>
        //		    </stringOrEmptyArray>
        //	    </ExtensionAttribute2>
        //  </ScriptingAttributeToUserAttributeMap>
        DataEntity ScriptingAttributeToUserAttributeMap { get; set; }
        
        #region Authentication Interface

        /// <summary>
        /// Authenticates a user's username and password against a directory service.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password to match.</param>
        /// <param name="enteredUserName">Used to determine if we entered using a UPN or domain\username style name. In the case of replication, the UPN suffix could be diferent in
        /// different directory services.</param>
        /// <param name="requestInfo">Info to record about an authentication request. Used for cloud cookie.</param>
        /// <returns>The authenticated user.</returns>
        IDirectoryServiceUser AuthenticateUser(IDirectoryServiceUser user, string password, string enteredUserName, string requestInfo = null);
        #endregion

        #region User Query Methods

        /// <summary>
        /// Tests a user to see if the process is allowed to authenticate. This requires careful analysis of the account and the local policy to determine
        /// what exactly to check.
        /// </summary>
        /// <param name="user">The user to check.</param>
        /// <param name="password">The password being supplied.</param>
        /// <param name="enteredUserName">The original user name that was used to enter the authentication.</param>
        /// <returns>true if the user can attempt authentication, false if authentication will absolutely fail.</returns>
        bool QuickAuthenticate(IDirectoryServiceUser user, string password, string enteredUserName);

        /// <summary>
        /// Indicates whether a user is a member of a group.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="group">The group.</param>
        /// <returns>True when the user is a member of the group.</returns>
        bool UserInGroup(IDirectoryServiceUser user, IDirectoryServiceGroup group);

        /// <summary>
        /// Refreshes a previously fetched user to pick up the latest data for that user.
        /// </summary>
        /// <param name="user">The previously fetched user.</param>
        /// <returns>The updated user.</returns>
        IDirectoryServiceUser RefreshUser(IDirectoryServiceUser user);

        /// <summary>
        /// Retrieves the user's local directory service.
        /// </summary>
        /// <param name="username">The username or UPN to look for.</param>
        /// <returns>The directory service user for this user.</returns>
        IDirectoryServiceUser GetUser(string username);

        /// <summary>
        /// Retrieves the user by its unique identifier.
        /// </summary>
        /// <param name="uuid">The uuid for the user.</param>
        /// <returns>The directory service user represented by this uuid.</returns>
        IDirectoryServiceUser GetUserById(string uuid);

        /// <summary>
        /// Retrieves the group by its name.
        /// </summary>
        /// <param name="name">The name of the group to be returned.</param>
        /// <returns>The IDirectoryServiceGroup instance representing this group.</returns>
        IDirectoryServiceGroup GetGroup(string name);

        /// <summary>
        /// Retrieves the group by its unique identifier.
        /// </summary>
        /// <param name="uuid">The unique identifier used for this group by the directory service.</param>
        /// <returns>The IDirectoryServiceGroup instance represented by this UUID.</returns>
        IDirectoryServiceGroup GetGroupById(string uuid);

        /// <summary>
        /// Retrieves a directory service entity (a user or group) by its path.
        /// </summary>
        /// <param name="path">The string path for that object.</param>
        /// <returns>The object found or null if not object represents this path. Can be a user or a group.</returns>
        IDirectoryServiceEntity GetEntityByPath(string path);

        /// <summary>
        /// Retrieves a directory service entity (a user or group) by its UUID.
        /// </summary>
        /// <param name="uuid">The string UUID for that object.</param>
        /// <returns>The object found or null if not object represents this uuid. Can be a user or a group.</returns>
        IDirectoryServiceEntity GetEntityByUuid(string uuid);

        /// <summary>
        /// Returns all users known to this directory service.
        /// </summary>
        /// <returns>Returns all users known to this directory service for evaluation.</returns>
        IEnumerable<IDirectoryServiceUser> GetUsers();

        /// <summary>
        /// Returns all groups known to this directory service.
        /// </summary>
        /// <returns>Returns all the groups known to this directory service.</returns>
        IEnumerable<IDirectoryServiceGroup> GetGroups();

        /// <summary>
        /// Executes a query against the directory service returning the users found.
        /// </summary>
        /// <param name="jsonQuery">Query to execute.</param>
        /// <returns>All users that passed the filter.</returns>
        IEnumerable<IDirectoryServiceUser> UserQuery(string jsonQuery);

        /// <summary>
        /// Executes a query against the directory service returning the groups found.
        /// </summary>
        /// <param name="jsonQuery">Query to execute.</param>
        /// <returns>All groups that passed the query.</returns>
        IEnumerable<IDirectoryServiceGroup> GroupQuery(string jsonQuery);
        #endregion

        #region User Query Methods With Offline Machine Handler

        /// <summary>
        /// Refreshes a previously fetched user to pick up the latest data for that user.
        /// </summary>
        /// <param name="user">The previously fetched user.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>The updated user.</returns>
        IDirectoryServiceUser RefreshUser(IDirectoryServiceUser user, System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Retrieves the user's local directory service.
        /// </summary>
        /// <param name="username">The username or UPN to look for.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>The directory service user for this user.</returns>
        IDirectoryServiceUser GetUser(string username, System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Retrieves the user by its unique identifier.
        /// </summary>
        /// <param name="uuid">The uuid for the user.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>The directory service user represented by this uuid.</returns>
        IDirectoryServiceUser GetUserById(string uuid, System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Retrieves the group by its name.
        /// </summary>
        /// <param name="name">The name of the group to be returned.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>The IDirectoryServiceGroup instance representing this group.</returns>
        IDirectoryServiceGroup GetGroup(string name, System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Retrieves the group by its unique identifier.
        /// </summary>
        /// <param name="uuid">The unique identifier used for this group by the directory service.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>The IDirectoryServiceGroup instance represented by this UUID.</returns>
        IDirectoryServiceGroup GetGroupById(string uuid, System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Retrieves a directory service entity (a user or group) by its path.
        /// </summary>
        /// <param name="path">The string path for that object.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>The object found or null if not object represents this path. Can be a user or a group.</returns>
        IDirectoryServiceEntity GetEntityByPath(string path, System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Retrieves a directory service entity (a user or group) by its UUID.
        /// </summary>
        /// <param name="uuid">The string UUID for that object.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>The object found or null if not object represents this uuid. Can be a user or a group.</returns>
        IDirectoryServiceEntity GetEntityByUuid(string uuid, System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Returns all users known to this directory service.
        /// </summary>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>Returns all users known to this directory service for evaluation.</returns>
        IEnumerable<IDirectoryServiceUser> GetUsers(System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Returns all groups known to this directory service.
        /// </summary>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>Returns all the groups known to this directory service.</returns>
        IEnumerable<IDirectoryServiceGroup> GetGroups(System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Executes a query against the directory service returning the users found.
        /// </summary>
        /// <param name="jsonQuery">Query to execute.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>All users that passed the filter.</returns>
        IEnumerable<IDirectoryServiceUser> UserQuery(string jsonQuery, System.Action<IDirectoryService> offlineDsHandler);

        /// <summary>
        /// Executes a query against the directory service returning the groups found.
        /// </summary>
        /// <param name="jsonQuery">Query to execute.</param>
        /// <param name="offlineDsHandler">Handler to deal with offline directory service</param>
        /// <returns>All groups that passed the query.</returns>
        IEnumerable<IDirectoryServiceGroup> GroupQuery(string jsonQuery, System.Action<IDirectoryService> offlineDsHandler);

        #endregion

        #region Miscellaneous Methods

        /// <summary>
        /// Sets the directory service config entries.
        /// </summary>
        /// <param name="config">The directory service configuration.</param>
        void SetConfig(IDictionary<string, object> config);

        /// <summary>
        /// Validates the configuration for the directory service.
        /// </summary>
        /// <returns>True means the config is valid.</returns>
        bool ValidateConfig();

        /// <summary>
        /// Called when the DS is assigned to a tenant in the backend.
        /// Allows the DS to perform any additional actions. The only
        /// ds that uses this right now is the replication ds for
        /// cloud migrated tenants which use it to register with the cloud.
        /// </summary>
        /// <param name="results">The dictionary results.</param>
        void OnAssignToTenant(IDictionary<string, object> results);

        /// <summary>
        /// Returns true if the alias is in use by this directory service
        /// </summary>
        /// <param name="alias"></param>
        /// <returns>false..raise exception on failure</returns>
        bool ValidateAliasInUse(string alias);

        /// <summary>
        /// Returns a summary about the DS configuration.
        /// </summary>
        /// <returns>A summary about the DS configuration with a json format.</returns>
        string GetConfigSummary();

        #endregion
    }
}
