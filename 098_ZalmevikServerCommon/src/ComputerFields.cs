/*
 * Lists computer field names as one enum with no explicit values, so members run from 0 in order
 * and any insertion renumbers the rest. When a member is passed to the discovery filter helpers as
 * System.Enum, its ToString name is what gets matched against a filter clause's property name.
 */
using System;
using System.Drawing.Imaging;

using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using System.Net;
using log4net;
using Zalmevik.Dravonex.Core.Utilities;

namespace Zalmevik.Server.Common
{
    public enum ComputerFields
    {
        /// <summary>
        /// Name is 0, so it is the default value of a ComputerFields variable.
        /// </summary>
        Name,
        Description,
        IPAddress,
        SessionType,
        ComputerClass,
        OperatingSystem,
        Joined,
        AgentVersion,
        UserID,
        FQDN,
        ProxyUserIsManaged,
        ProxyUser,
        ProxyUserPassword,
        PasswordScript,
        CheckScript,
        ManagerInterface,
        Port,
        Reachable,
        ReachableError,
        HealthStatus,
        HealthStatusError,
        ManagementMode,
        ProxyCollection,
        ProxyCollectionList,
        ManagementPort,
        ProxyUserKmipId,
        ProxyUserPasswordLocation,
        DefaultHome,
        DefaultShell,
        JoinedBy,
        JoinedDate,
        GuestEnabled,
        NeedsUpdateGuestEnabled,
        LastAccountHealthCheck,
        LastHealthCheck,
        PendingProxyAccountSecret,
        CurrentProxyAccountSecret,
        TimeZoneID,
        PasswordProfileID,
        UniqueId,
        DiscoveredTime,
        DomainOperationsEnabled,
        ZoneRoleWorkflowEnabled,
        UseDomainWorkflowRoles,
        ZoneRoleWorkflowRoles,
        UseDomainWorkflowApprovers,
        ZoneRoleWorkflowApprovers,
        ZoneRoleWorkflowApproversList,
        ZoneJoined,
        ZoneStatus,
        DomainId,
        DomainName,
        AdministrativeAccountID,
        OperatingSystemServicePack,
        PostalAddress,
        DiscoveryRefreshTime,
        DiscoveryAccountId,
        DistinguishedName,
        CanonicalName,
        /// <summary>
        /// DiscoveryUtils.TryParseFilterIpRange looks for clauses on this member by matching the
        /// text "IPv4" exactly, so renaming it breaks IP-range filter parsing.
        /// </summary>
        IPv4,
        LocalGroupsFile,
        DisableNla,
        CertAuthEnable,
        AllNetworkAddresses,
        ConnectorType,
        DnsDescriptionChecksum,
        LicenseType,
        NetworkAddress,
        OSDescription,
        OSVersionString,
        ResourceKey,
        /// <summary>
        /// SystemKey is the last of 72 members and has the value 71.
        /// </summary>
        SystemKey
    }
}
