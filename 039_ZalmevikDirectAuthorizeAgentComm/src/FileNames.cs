/*
 * Names for the agent's cached data, held as public static strings rather than constants, so their
 * values are read at run time. Entries ending in .dat and entries with no extension sit side by
 * side, and none carries a directory part.
 */
namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public static class FileNames
    {
        public static string ZoneHierarchy = "ZoneHierarchy.dat";
        public static string LocalRoleAssignments = "LocalRoleAssignments.dat";
        public static string Names = "Names";
        public static string Assignees = "Assignees";
        public static string Sids = "Sids";
        public static string RoleAssignments = "RoleAssignments";
        public static string RoleDefinitions = "RoleDefinitions";
        public static string Rights = "Rights";
        public static string Tokens = "Tokens";
        public static string RecentLogons = "RecentLogons";
        public static string Connectors = "Connectors.dat";
        public static string OfflineProfiles = "OfflineProfiles";
        public static string UserExplicitUPN = "UserExplicitUPN";
        public static string UserSidCache = "UserSidCache.dat";
        public static string ZoneLocalAccounts = "ZoneLocalAccounts.dat";
        public static string ManagedLocalUsers = "ManagedLocalUsers.dat";
        public static string ManagedLocalGroups = "ManagedLocalGroups.dat";
    }
}
