using System;
using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.Dravonex.Data;
using System.Threading;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Contract for discovering and tracking the forests, domains and domain controllers of this
    /// environment, and for resolving a security identifier to its forest or domain.
    /// </summary>
    public interface IADEnvManager
    {
        /// <summary>Updates metadata about the AD forests and domain trees that are discovered in this environment.</summary>
        void Update(CancellationToken cancelToken, bool force, string tag);

        /// <summary>Gets the list of all forests discovered in this environment</summary>
        List<DataEntity> GetForests(Func<DataEntity, bool> predicate);

        /// <summary>Gets the list of all domains discovered in this environment</summary>
        /// <see href="GetForests"/>
        List<DataEntity> GetDomains(Func<DataEntity, bool> predicate);

        /// <summary>Gets the DomainInfo object of a specific domain</summary>
        DataEntity GetDomain(string domainName);

        /// <summary>Gets the list of all domain controllers discovered in this environment</summary>
        IEnumerable<DataEntity> GetDomainControllers(Func<DataEntity, bool> predicate);

        /// <summary>Gets the DcInfo object of a domain controller</summary>
        DataEntity GetDomainController(string serverName);

        /// <summary>Gets the list of all available domain controllers discovered in this environment</summary>
        IEnumerable<DataEntity> GetAvailableDomainControllers(Func<DataEntity, bool> predicate, Func<DataEntity, bool> isPreferredDC);

        /// <summary>Marks a domain controller as online</summary>
        void MarkDomainControllerOnline(DataEntity dcInfo);

        /// <summary>Marks a domain controller as offline</summary>
        void MarkDomainControllerOffline(DataEntity dcInfo);

        /// <summary>Gets the forest that the given security identifer belongs to</summary>
        string GetForestNameFromUserOrComputerSid(SecurityIdentifier principalSid);

        /// <summary>Gets the domain that the given security identifer belongs to</summary>
        string GetDomainNameFromUserOrComputerSid(SecurityIdentifier principalSid);
    };
}
