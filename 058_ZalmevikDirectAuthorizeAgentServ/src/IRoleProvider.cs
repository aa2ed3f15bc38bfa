using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public interface IRoleProvider : IDisposable
    {
        /// <summary>
        /// From the client, retrieve the current zone hierarchy
        /// </summary>
        /// <returns>
        /// The hierarchy of zones, starting with the current zone
        /// </returns>
        List<Zone> GetZoneHierarchy();

        /// <summary>
        /// From the client, retrieve the tenant associated with the given zone hierarchy
        /// </summary>
        /// <param name="zoneHierarchy">hierarchy of zones</param>
        /// <returns>tenant associated with the given zone hierarchy</returns>
        Tenant GetZoneTenant(List<Zone> zoneHierarchy);

        /// <summary>
        /// Get connector status
        /// </summary>
        /// <returns>connector status list</returns>
        List<ConnectorStatus> GetConnectorStatus();

        /// <summary>
        /// From the client, update the master service with the latest connector status.
        /// </summary>
        /// <param name="status">connector status</param>
        void UpdateConnectorStatus(List<ConnectorStatus> status);

        /// <summary>
        /// Load the zone assignments for the given hierarchy, updating all existing zones
        /// </summary>
        /// <param name="zoneHierarchy">the zone hierarchy to load in to</param>
        /// <param name="zoneAssignments">mapping from assignee (identified by SID) to roles in the zone</param>
        /// <param name="zoneHierarchyFilePath">full path to the zone hierarchy file</param>
        /// <param name="zoneAssignmentsFilePath">full path to the zone assignements file</param>
        void LoadZoneHierarchy(
            List<Zone> zoneHierarchy,
            out Dictionary<SerializableSid, RoleAssignmentList> zoneAssignments,
            out string zoneHierarchyFilePath,
            out string zoneAssignmentsFilePath);

        /// <summary>
        /// Load the zone connectors for the given hierarchy, updating all existing zones
        /// </summary>
        /// <param name="zoneHierarchy">the zone hierarchy to load in to</param>
        /// <param name="zoneConnectors">mapping from zone GUID to connector</param>
        /// <param name="zoneConnectorsFilePath">full path to the zone connectors file</param>
        void LoadZoneConnectors(
            List<Zone> zoneHierarchy,
            out List<Connector> zoneConnectors,
            out string zoneConnectorsFilePath);

        /// <summary>
        /// Load the zone managed local accounts for the given hierarchy, updating all existing zones
        /// </summary>
        /// <param name="zoneHierarchy">the zone hierarchy to load in to</param>
        /// <param name="zoneLocalAccounts">List of zone local account mapping</param>
        /// <param name="managedLocalUsers">list of managed local users</param>
        /// <param name="managedLocalGroups">list of managed local groups</param>
        /// <param name="zoneHierarchyFilePath">full path to the zone hierarchy file</param>
        /// <param name="zoneLocalAccountsFilePath">full path to the file of zone local account mapping</param>
        /// <param name="managedLocalUsersFilePath">full path to the file of managed local users</param>
        /// <param name="managedLocalGroupsFilePath">full path to the file of managed local groups</param>
        void LoadZoneManagedLocalAccounts(
            List<Zone> zoneHierarchy,
            out List<ZoneLocalAccounts> zoneLocalAccounts,
            out List<ZoneLocalUser> managedLocalUsers,
            out List<ZoneLocalGroup> managedLocalGroups,
            out string zoneHierarchyFilePath,
            out string zoneLocalAccountsFilePath,
            out string managedLocalUsersFilePath,
            out string managedLocalGroupsFilePath);

        /// <summary>
        /// From the client, notify the service that the set of "available" zones have been updated.
        /// </summary>
        void SetZone(
            List<Zone> zoneHierarchy,
            Dictionary<SerializableSid, RoleAssignmentList> zoneAssignments,
            string zoneHierarchyFilePath,
            string zoneAssignmentsFilePath);

        /// <summary>
        /// From the client, notify the service that the set of zone connectors have been updated.
        /// </summary>
        void SetZoneConnectors(
            List<Zone> zoneHierarchy,
            List<Connector> zoneConnectors,
            string zoneHierarchyFilePath,
            string zoneConnectorsFilePath);

        /// <summary>
        /// From the client, notify the service that the set of zone managed local accounts have been updated.
        /// </summary>
        /// <param name="zoneHierarchy">the zone hierarchy to load in to</param>
        /// <param name="zoneLocalAccounts">List of zone local account mapping</param>
        /// <param name="managedLocalUsers">list of managed local users</param>
        /// <param name="managedLocalGroups">list of managed local groups</param>
        /// <param name="zoneHierarchyFilePath">full path to the zone hierarchy file</param>
        /// <param name="zoneLocalAccountsFilePath">full path to the file of zone local account mapping</param>
        /// <param name="managedLocalUsersFilePath">full path to the file of managed local users</param>
        /// <param name="managedLocalGroupsFilePath">full path to the file of managed local groups</param>
        void SetZoneManagedLocalAccounts(
            List<Zone> zoneHierarchy,
            List<ZoneLocalAccounts> zoneLocalAccounts,
            List<ZoneLocalUser> managedLocalUsers,
            List<ZoneLocalGroup> managedLocalGroups,
            string zoneHierarchyFilePath,
            string zoneLocalAccountsFilePath,
            string managedLocalUsersFilePath,
            string managedLocalGroupsFilePath);

        /// <summary>
        /// Indicates whether the service has a zone loaded.
        /// </summary>
        bool HasZoneData { get; }

        /// <summary>
        /// Validate the user roles (already computed via service call) are correct i.e., exist, are active, and user is assigned
        /// Should be called before enforcing MFA and logon access checks since it performs integrity checks on the service
        /// </summary>
        /// <param name="userSid">sid of the user to validate</param>
        /// <param name="localRoleReference">the local role denoted by its zone name and role name</param>
        /// <param name="networkRoleReferences">network roles denoted by zone names and role names</param>
        /// <param name="isAuditingAvailable">indicate whether auditing is available</param>
        void VerifyUserRoles(SecurityIdentifier userSid,
            RoleReference localRoleReference, IEnumerable<RoleReference> networkRoleReferences,
            bool isAuditingAvailable);

        /// <summary>
        /// Filter roles for user should be called only after VerifyUserRoles
        /// </summary>
        /// <param name="userSid">sid of the user to validate</param>
        /// <param name="roleReferences">the local role denoted by its zone name and role name</param>
        /// <returns>
        /// Filtered list of roles based on the property authEnabledRoles given in dzagent.conf
        /// </returns>
        IEnumerable<RoleReference> FilterUserRoles(SecurityIdentifier userSid,
                        IEnumerable<RoleReference> roleReferences);

        /// <summary>
        /// Get menu roles for the given user (for launching applications).  i.e., application rights in all assigned
        /// roles in the local and network zones. This should be called before authentication and also before authorization.
        /// </summary>
        /// <param name="userSid">sid of the user</param>
        /// <param name="application">name of the application</param>
        /// <param name="arguments">parameter of the application</param>
        /// <param name="isAuditingAvailable">indicate whether auditing is available</param>
        /// <param name="applicationRoles">(output) application rights in all assigned roles in local zone</param>
        /// <param name="networkRoles">(output) application rights in all assigned roles in network zone</param>
        void GetApplicationRoles(SecurityIdentifier userSid, string application, string arguments, bool isAuditingAvailable,
            out IEnumerable<RoleDefinition> applicationRoles, out IEnumerable<RoleDefinition> networkRoles);

        /// <summary>
        /// Get menu roles for the given user (for creating desktop).  This should be called before authentication but after
        /// authorization based on user's assigned roles.
        /// </summary>
        /// <param name="userSid">sid of the user</param>
        /// <param name="isAuditingAvailable">indicate whether auditing is available</param>
        /// <param name="desktopRoles"> (output) desktop rights in all assigned roles in local zone</param>
        /// <param name="networkRoles"> (output) desktop rights in all assigned roles in network zone</param>
        void GetDesktopRoles(SecurityIdentifier userSid, bool isAuditingAvailable, 
            out IEnumerable<RoleDefinition> desktopRoles, out IEnumerable<RoleDefinition> networkRoles);

        /// <summary>
        /// Get the best matching app right from the given role. This should be called after authorization based on user's
        /// assigned roles.
        /// </summary>
        /// <param name="roleReference">role that contains the specified app right</param>
        /// <param name="application">name of the application</param>
        /// <param name="arguments">parameter of the application</param>
        /// <param name="needVerifyCert">whether we should perform code certification verification on find bestAppRight</param>
        /// <returns>the best matching app right from the given role</returns>
        Right GetBestMatchingRightInRole(RoleReference roleReference, string application, string arguments, out bool needVerifyCert);

        /// <summary>
        /// Check if authentication is required for desktop using roles.  This should be called before authentication but
        /// after authorization based on user's assigned roles.
        /// Note: This method is only used when enhanced IWA is enabled.
        /// </summary>
        /// <param name="localRoleReference">the local role denoted by its zone name and role name</param>
        /// <param name="networkRoleReferences">network roles denoted by zone names and role names</param>
        /// <returns>authentication type</returns>
        AuthenticationType IsAuthenticationRequiredForDesktop(RoleReference localRoleReference,
            IEnumerable<RoleReference> networkRoleReferences);

        /// <summary>
        /// Check if authentication is required for application using roles.  This should be called before authentication
        /// but after authorization based on user's assigned roles.
        /// </summary>
        /// <param name="application">application name</param>
        /// <param name="arguments">application arguments</param>
        /// <param name="networkRoleReferences">network roles denoted by zone names and role names</param>
        /// <param name="bestAppRight">the best right matching app name and app arguments</param>
        /// <returns>authentication type</returns>
        AuthenticationType IsAuthenticationRequiredForApplication(string application, string arguments,
            IEnumerable<RoleReference> networkRoleReferences, Right bestAppRight);

        /// <summary>
        /// From the client, check if MFA is required for the given user. This should be called before any of the authorization routines.
        /// </summary>
        /// <param name="userSid">the SID of the user</param>
        bool IsMfaRequiredForLogonFromCache(SecurityIdentifier userSid);

        /// <summary>
        /// From the client, check if MFA is required for the given user. This should be called before any of the authorization routines.
        /// </summary>
        /// <param name="userSid">the SID of the user</param>
        /// <param name="groupSids">sids of the groups that the user is a member of</param>
        bool IsMfaRequiredForLogin(SecurityIdentifier userSid, List<SecurityIdentifier> groupSids);

        /// <summary>
        /// From the client, check if the user can log in given the specified session, and if so perform MFA test if MFA is required
        /// </summary>
        /// <param name="sessionId">terminal session ID. can be null</param>
        /// <param name="userSid">the SID of the user</param>
        /// <param name="groupSids">sids of the groups that the user is a member of</param>
        /// <param name="logonType">the type of logon</param>
        /// <param name="isAuditingAvailable">indicate whether auditing is available</param>
        /// <param name="permittingRole">(output) the role that permits the logon</param>
        /// <returns>true if user is logged on, false otherwise</returns>
        bool IsLogonPermitted(int? sessionId, SecurityIdentifier userSid, List<SecurityIdentifier> groupSids,
            LogonType logonType, bool isAuditingAvailable, out RoleReference permittingRole, out bool shouldAudit);

        /// <summary>
        /// From the client, get the role info i.e., highest ranking local role and all assigned network roles for the user. 
        /// This should be called before any of the authorization routines.
        /// </summary>
        /// <param name="userSid">the sid of the user</param>
        /// <param name="isAuditingAvailable">indicate whether auditing is available</param>
        /// <returns>the highest ranking local role and all network roles permitting a network logon for the user</returns>
        AuthorizationRoleInfo GetRoleInfo(SecurityIdentifier userSid, bool isAuditingAvailable);

        // Get necessary info for run as operation, such as actka info, impersonators, etc.
        void GetRunAsAccessTokenInfo(SecurityIdentifier userSid, string application, string arguments, Right bestRight,
            RoleReference roleReference, IEnumerable<RoleReference> networkRoleReferences, bool isAuditingAvailable,
            out AccessTokenInfo accessTokenInfo, out List<SidAndAttributes> groups, out ElevatedAccount elevatedAccount,
            out bool shouldAudit, out string bestApplication, out string bestArguments, out bool useDefaultStartIn);

        // Get necessary info to create desktop, such as actka info, impersonators, etc.
        void GetDesktopAccessTokenInfo(int? sessionId, SecurityIdentifier userSid,
            RoleReference roleReference, IEnumerable<RoleReference> networkRoleReferences,
            bool isAuditingAvailable, out AccessTokenInfo accessTokenInfo, out List<SidAndAttributes> groups, out ElevatedAccount elevatedAccount,
            out bool shouldAudit);

        /// <summary>
        /// Selects the network role that permits the service logon from the given candidate roles.
        /// It returns that role together with the token info, groups and elevated account used to
        /// build the access token, and reports whether the operation must be audited.
        /// </summary>
        void GetServiceAccessTokenInfo(SecurityIdentifier userSid,
            IEnumerable<RoleReference> roleReferences, out RoleReference networkRoleReference, 
            out AccessTokenInfo accessTokenInfo, out List<SidAndAttributes> groups, out ElevatedAccount elevatedAccount,
            out bool shouldAudit);

        /// <summary>
        /// Get the local administrator user account SIDs
        /// </summary>
        /// <returns>an enumerable of SID strings</returns>
        IEnumerable<string> GetRescueUserSids();

        /// <summary>
        /// From the client, refresh the local account and domain information.
        /// </summary>
        /// <param name="maximumAge">maximum age allowable for LAD data</param>
        void RefreshLocalInfo(TimeSpan maximumAge);

        /// <summary>
        /// From the client, refresh the computer's AD information.
        /// </summary>
        void RefreshComputerInfo();
        
        /// <summary>
        /// From the client, refresh the computer's Cloud information (eg. UID, Managed User, OS).
        /// </summary>
        void RefreshCloudInfo();

        /// <summary>
        /// From the client, check and refresh the computer's Cloud information.
        /// </summary>
        void CheckAndRefreshCloudInfo();

        /// <summary>
        /// From the client, refresh the computer's IP address info in master service (cloud connector only).
        /// </summary>
        void RefreshConnectorIP(TimeSpan timeout);

        /// <summary>
        /// From the client, refresh the access token information for the given users.
        /// </summary>
        /// <param name="userSids">list of user SIDs to obtain the token info for</param>
        /// <param name="maximumAge">maximum age allowable for token info</param>
        /// <returns>list SIDs for users modified since last update</returns>
        IEnumerable<SecurityIdentifier> RefreshAccessTokenInfo(IEnumerable<SecurityIdentifier> userSids, TimeSpan maximumAge);

        /// <summary>
        /// From the client, refresh the cache information for the given users, groups, and roles.
        /// </summary>
        /// <param name="userSids">list of SIDs to obtain info for</param>
        /// <param name="maximumAge">maximum age allowable for cached info</param>
        /// <returns>list SIDs for users modified since last update</returns>
        IEnumerable<SecurityIdentifier> RefreshCache(IEnumerable<SecurityIdentifier> userSids, TimeSpan maximumAge);

        /// <summary>
        /// From the client, clear all cached SIDs to name maps.
        /// </summary>
        void FlushCache();

        /// <summary>
        /// From the client, remove any entries that have not been used since the expiration age. 
        /// </summary>
        /// <param name="expirationAge">age of the entry to remove</param>
        void CleanCache(TimeSpan expirationAge);

        /// <summary>
        /// From the client, dump the SIDs and names cache, plus the zone hierarchy.
        /// </summary>
        /// <param name="samNames">SID to name cache</param>
        /// <param name="names">name to SID cache</param>
        /// <param name="zoneHierarchy">zone hierarchy</param>
        void DumpCache(out List<CacheEntryInfo<SamName>> samNames, 
            out List<CacheEntryInfo<SerializableSid>> names,
            out List<CacheEntryInfo<Assignee>> assignees,
            out List<RoleAssignmentList> localRoleAssignmentsList,
            out List<CacheEntryInfo<RoleAssignmentList>> roleAssignmentsList,             
            out List<CacheEntryInfo<RoleDefinition>> roleDefinitions, 
            out List<CacheEntryInfo<Right>> rights,
            out List<CacheEntryInfo<AccessTokenInfo>> accessTokenInfoList,
            out List<Zone> zoneHierarchy, 
            out List<CacheEntryInfo<SamName>> sidsNonExpiring,
            out List<CacheEntryInfo<SerializableSid>> namesNonExpiring,
            out List<CacheEntryInfo<AccessTokenInfo>> accessTokenInfoListNonExpiring);

        /// <summary>
        /// From the client, lookup a saved SAM account name from a SID (if available).
        /// </summary>
        /// <param name="sid">the SID of the account</param>
        /// <returns>the SAM name of the account</returns>
        SamName LookupAccountSid(SecurityIdentifier sid);

        /// <summary>
        /// From the client, lookup a saved SID from a SAM account name (if available).
        /// </summary>
        /// <param name="name">the SAM account name</param>
        SecurityIdentifier LookupAccountName(string name);
        
        /// <summary>
        /// From the client (mainly from wrapper), cache token info into service cache in case we need to use it later without wrapper connection.
        /// Although we ask service to fetch info for us, we have only max of 3 seconds to use it.
        /// </summary>
        /// <param name="accessTokenInfo">TokenInfo obtained from master service or from cache</param>
        void CacheTokenInfo(AccessTokenInfo accessTokenInfo);

        /// <summary>
        /// From the client: Update the explicit UPN for the given SID.
        /// </summary>
        /// <param name="sid">SID of profiled user account to update explicit UPN for.</param>
        /// <param name="explicitUpn">Explicit (non-derived) UPN.</param>
        void UpdateExplicitUpn(SerializableSid sid, string explicitUpn);

        /// <summary>
        /// From the client: Get the explicit UPN for the given SID.  If not defined, returns null.
        /// </summary>
        /// <param name="sid">SID of profiled user account to get explicit UPN for.</param>
        /// <returns>Explicit (non-derived) UPN or null if not defined.</returns>
        string GetExplicitUpn(SerializableSid sid);

        /// <summary>
        /// From the client: Get the list of logon users for the given logon type from the master service. 
        /// </summary>
        /// <param name="logonType">logonType to validate the logon users against.</param>
        /// <returns>IEnumerable of logon users (as seen from the service).</returns>
        IEnumerable<WindowsLogonAccount> GetLogonUsers(LogonType logonType);

        /// <summary>
        /// From the client, refresh the zone managed local accounts and managed local accounts.
        /// </summary>
        void RefreshZoneManagedLocalAccounts();

        /// <summary>
        /// From the client, get the managed local accounts.
        /// </summary>
        /// <param name="managedLocalUsers">managed local users</param>
        /// <param name="managedLocalGroups">managed local groups</param>
        void GetZoneManagedLocalAccounts(out List<ZoneLocalUser> managedLocalUsers, out List<ZoneLocalGroup> managedLocalGroups);
    }
}
