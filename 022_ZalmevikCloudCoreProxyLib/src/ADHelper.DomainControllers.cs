/*
 * Helpers for working against Active Directory domain controllers. They cover deciding whether a
 * group change should notify users, resolving domain and DC records from ADUtility.Environment,
 * dumping forest, domain and DC diagnostics into DataEntity trees, per-key value caches, and
 * binding directory entries and searchers. UseDomainController is the hub: it walks the available
 * DCs, runs an action with each server name until one succeeds, and marks DCs online or offline.
 * GetPrincipalContext, UseDirectoryEntry and DumpDomainInfo build on it. An action reports a
 * per-DC failure by throwing DomainControllerFailureException. The bind helpers convert
 * server-down COM errors into that exception so the loop moves to the next DC, while any other
 * exception escapes the loop.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using Zalmevik.Dravonex.Core.WindowsApi;
using Zalmevik.Dravonex.Core.Extensions;

using static System.DirectoryServices.AccountManagement.ContextOptions;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    // This class contains common AD helper functions that are used by all the components in the Active Directory proxy.
    public static partial class ADHelper
    {
        /// <summary>
        /// Decides whether a group change should notify users. The checks run in order and the
        /// first that returns wins: nesting lookup modes, then a changed group type, then the
        /// settings override, then a group-type check that depends on the lookup mode.
        /// </summary>
        public static bool ShouldSendUserNotificationForGroupChange(string groupDn, long groupType, long storedGroupType)
        {
            GroupsLookupMode groupsLookupMode = ADHelper.GetGroupsLookupMode();

            // Any lookup mode other than NoNesting or NestingOnlyUniversalGroups always notifies,
            // whatever the group type.
            if (groupsLookupMode != GroupsLookupMode.NoNesting && groupsLookupMode != GroupsLookupMode.NestingOnlyUniversalGroups)
            {
                return true;
            }

            // A change of group type notifies in every mode, before the settings override or the
            // group kind is looked at.
            if (groupType != storedGroupType)
            {
                return true;
            }

            // The setting defaults to false, so without it the decision falls through to the
            // group-kind checks below.
            if (Settings.GetBool("ADChangeDetector.AlwaysSendUserNotificationForGroupChange", false))
            {
                return true;
            }

            // NestingOnlyUniversalGroups also counts domain-local security groups. For example,
            // with equal types and the setting off, this mode returns
            // IsGroupDomainLocalOrUniversalOrGlobalSecurityGroup's answer.
            if (groupsLookupMode == GroupsLookupMode.NestingOnlyUniversalGroups)
            {
                return ADHelper.UserGroupHelper.IsGroupDomainLocalOrUniversalOrGlobalSecurityGroup(groupDn, groupType);
            }

            // Only NoNesting reaches here, because every other mode returned at the first check.
            return ADHelper.UserGroupHelper.IsGroupUniversalOrGlobalSecurityGroup(groupDn, groupType);
        }

        /// <summary>
        /// Get netbios name and forest name that supposed to refer the same domain.
        /// </summary>
        /// <param name="domainName">FQDN of domain.</param>
        /// <param name="netBiosDomainName">Netbios name for the domain.</param>
        /// <param name="forestName">Forest FQDN.</param>
        private static void GetNetBiosDomainNameAndForestName(string domainName, out string netBiosDomainName, out string forestName)
        {
            // Both outputs stay null when no registered domain matches, so callers must handle
            // null for each.
            netBiosDomainName = null;
            forestName = null;

            // Matches the FQDN ordinal and case-insensitively, and takes only the first matching
            // domain if several share the FQDN.
            Tuple<string, string> netbiosDomainNameAndForestName = ADUtility.Environment.GetDomains(
                d => StringComparer.OrdinalIgnoreCase.Equals(domainName, d.Get(DomainFields.Fqdn, (string)null)))
                .Select(d => new Tuple<string, string>(d.Get(DomainFields.NetBiosName, (string)null), d.Get(DomainFields.ForestName, (string)null))).FirstOrDefault();

            if (netbiosDomainNameAndForestName != null)
            {
                netBiosDomainName = netbiosDomainNameAndForestName.Item1;
                forestName = netbiosDomainNameAndForestName.Item2;
            }
        }
        
        /// <summary>
        /// Dump the forest info in cache for diagnosing purpose.
        /// </summary>
        /// <param name="forestInfo">Information for the forest.</param>
        /// <returns>The forest info stored in data entity.</returns>
        private static DataEntity DumpForestCache(DataEntity forestInfo, CancellationToken token)
        {
            // Builds a diagnostic tree in three parts: cached forest fields, then live forest data
            // (mode, trusts, sites), then one dump per domain in the forest. Failures are written
            // into the tree rather than thrown.
            DataEntity dump = new DataEntity();

            // The same forest name drives both the live GetForest bind and the IsDomainInForest
            // filter for the domain section below.
            string forestName = forestInfo.Get(ForestFields.Name, (string)null);
            dump.Set("Name", forestName);
            dump.Set("SchemaNamingContext", forestInfo.Get(ForestFields.SchemaNamingContext, (string)null));
            dump.Set("ConfigurationNamingContext", forestInfo.Get(ForestFields.ConfigurationNamingContext, (string)null));
            dump.Set("IsCurrentForest", forestInfo.Get(ForestFields.IsCurrentForest, false).ToString());

            // Any failure in the live part ends it and is stored under "Exception". This includes
            // OperationCanceledException from the token checks. The domain section below still
            // runs afterwards.
            try
            {
                using (Forest forest = GetForest(forestName))
                {
                    dump.Set("Mode", forest.ForestMode);

                    List<DataEntity> allTrusts = new List<DataEntity>();
                    // The list is attached before it is filled, so trusts gathered before a
                    // failure stay in the dump.
                    dump.Set("Trusts", allTrusts);
                    foreach (TrustRelationshipInformation trust in forest.GetAllTrustRelationships())
                    {
                        DataEntity trustDump = new DataEntity();

                        trustDump.Set("Source", trust.SourceName);
                        trustDump.Set("Target", trust.TargetName);
                        trustDump.Set("Direction", trust.TrustDirection.ToString());
                        trustDump.Set("Type", trust.TrustType.ToString());

                        allTrusts.Add(trustDump);

                        token.ThrowIfCancellationRequested();
                    }

                    List<DataEntity> allSites = new List<DataEntity>();
                    dump.Set("Sites", allSites);
                    foreach (ActiveDirectorySite site in forest.Sites)
                    {
                        // Each site object is disposed after it is dumped, and so is each server,
                        // subnet and link inside it.
                        using (site)
                        {
                            // A failure inside one site is stored under "SitesException" and
                            // enumeration moves on to the next site. A later failing site
                            // overwrites the earlier message.
                            try
                            {
                                DataEntity siteDump = new DataEntity();
                                // The site entry is added before its fields, so a partly filled
                                // entry remains visible when a later step throws.
                                allSites.Add(siteDump);

                                siteDump.Set("Name", site.Name);
                                siteDump.Set("Options", site.Options.ToString());

                                List<DataEntity> bridgeheadServersDump = new List<DataEntity>();
                                siteDump.Set("BridgeheadServers", bridgeheadServersDump);
                                foreach (DirectoryServer server in site.BridgeheadServers)
                                {
                                    using (server)
                                    {
                                        DataEntity serverDump = new DataEntity();
                                        serverDump.Set("Name", server.Name);
                                        serverDump.Set("IP", server.IPAddress);
                                        bridgeheadServersDump.Add(serverDump);
                                    }
                                }

                                List<DataEntity> serversDump = new List<DataEntity>();
                                siteDump.Set("Servers", serversDump);
                                foreach (DirectoryServer server in site.Servers)
                                {
                                    using (server)
                                    {
                                        DataEntity serverDump = new DataEntity();
                                        serversDump.Add(serverDump);
                                        serverDump.Set("Name", server.Name);
                                        serverDump.Set("IP", server.IPAddress);
                                    }
                                }

                                List<DataEntity> subnetsDump = new List<DataEntity>();
                                siteDump.Set("Subnets", subnetsDump);
                                foreach (ActiveDirectorySubnet subnet in site.Subnets)
                                {
                                    using (subnet)
                                    {
                                        DataEntity subnetDump = new DataEntity();
                                        subnetsDump.Add(subnetDump);
                                        subnetDump.Set("Name", subnet.Name);
                                        subnetDump.Set("Location", subnet.Location);
                                        subnetDump.Set("Site", subnet.Site.Name);
                                    }
                                }

                                List<DataEntity> linksDump = new List<DataEntity>();
                                siteDump.Set("Links", linksDump);
                                foreach (ActiveDirectorySiteLink link in site.SiteLinks)
                                {
                                    using (link)
                                    {
                                        DataEntity linkDump = new DataEntity();
                                        linksDump.Add(linkDump);
                                        linkDump.Set("Name", link.Name);
                                        linkDump.Set("Cost", link.Cost);
                                        linkDump.Set("ReplicationInterval", link.ReplicationInterval.ToString());
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                dump.Set("SitesException", e.ToString());
                            }

                            // This check sits outside the per-site try, so cancellation skips the
                            // "SitesException" handler and ends all site enumeration via the outer
                            // catch.
                            token.ThrowIfCancellationRequested();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                dump.Set("Exception", e.ToString());
            }

            // the client of the worker does not care the exception
            // but we still record it here for diagnosing purpose.
            List<DataEntity> allDomains = new List<DataEntity>();
            dump.Set("Domains", allDomains);
            // The domain list comes from ADUtility.Environment, not from the live forest, so it is
            // produced even when the live bind failed.
            foreach (DataEntity domainInfo in ADUtility.Environment.GetDomains(
                d => IsDomainInForest(d, forestName)))
            {
                DataEntity domainDump = DumpDomainInfo(domainInfo, token);
                allDomains.Add(domainDump);

                // Cancellation does not stop this loop. Each iteration after it sets "Exception"
                // to the cancellation text, replacing any earlier exception message.
                if (token.IsCancellationRequested)
                {
                    dump.Set("Exception", "Operation cancelled.");
                }
            }

            return dump;
        }

        /// <summary>
        /// Dumps cached domain fields, then live mode and trusts read through one reachable DC,
        /// then a dump for every DC registered for the domain.
        /// </summary>
        private static DataEntity DumpDomainInfo(DataEntity domainInfo, CancellationToken token)
        {
            DataEntity result = new DataEntity();

            SecurityIdentifier domainSid = domainInfo.Get(DomainFields.Sid, (SecurityIdentifier)null);
            string fqdn = domainInfo.Get(DomainFields.Fqdn, (string)null);
            result.Set("Name", fqdn);
            result.Set("NetBiosName", domainInfo.Get(DomainFields.NetBiosName, (string)null));
            // A missing SID is stored as null instead of calling ToString on it.
            result.Set("SecurityIdentifier", domainSid != null ? domainSid.ToString() : null);
            // A missing GUID is reported as the all-zero Guid string.
            result.Set("Guid", domainInfo.Get(DomainFields.Guid, Guid.Empty).ToString());
            result.Set("ForeignSecurityPrincipalsContainerDN", domainInfo.Get(DomainFields.ForeignSecurityPrincipalsContainerDN, (string)null));
            result.Set("NamingContext", domainInfo.Get(DomainFields.NamingContext, (string)null));
            result.Set("IsCurrentDomain", domainInfo.Get(DomainFields.IsCurrentDomain, false).ToString());
            result.Set("IsCurrentForest", domainInfo.Get(DomainFields.IsCurrentForest, false).ToString());

            try
            {
                // ThrowOnNoDC makes an all-DCs-failed outcome throw
                // DomainControllerNotFoundException. The catch below then records it, so this
                // method itself does not throw for that case.
                UseDomainController(
                    dcInfo => IsDomainControllerInDomain(dcInfo, fqdn),
                    DCSelectionOption.ThrowOnNoDC,
                    server =>
                    {
                        // Binds to the specific server chosen by UseDomainController rather than
                        // letting the domain name resolve to any DC.
                        using (Domain domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.DirectoryServer, server)))
                        {
                            result.Set("Mode", domain.DomainMode.ToString());

                            List<DataEntity> allTrusts = new List<DataEntity>();
                            result.Set("Trusts", allTrusts);
                            foreach (TrustRelationshipInformation trust in domain.GetAllTrustRelationships())
                            {
                                DataEntity trustDump = new DataEntity();
                                allTrusts.Add(trustDump);

                                trustDump.Set("Source", trust.SourceName);
                                trustDump.Set("Target", trust.TargetName);
                                trustDump.Set("Direction", trust.TrustDirection.ToString());
                                trustDump.Set("Type", trust.TrustType.ToString());

                                // OperationCanceledException is not a
                                // DomainControllerFailureException. UseDomainController therefore
                                // neither marks the DC offline nor tries another one, and the
                                // exception lands in the catch below.
                                token.ThrowIfCancellationRequested();
                            }
                        }
                    });
            }
            catch (Exception e)
            {
                result.Set("Exception", e.ToString());
            }

            List<DataEntity> allDCs = new List<DataEntity>();
            result.Set("Controllers", allDCs);
            // The DC list is read from ADUtility.Environment whether or not the live query above
            // succeeded.
            foreach (DataEntity dcInfo in ADUtility.Environment.GetDomainControllers(
                c => IsDomainControllerInDomain(c, fqdn)))
            {
                DataEntity dcDump = DumpDomainControllerInfo(dcInfo, token);
                allDCs.Add(dcDump);

                if (token.IsCancellationRequested)
                {
                    result.Set("Exception", "Operation cancelled.");
                }
            }

            return result;
        }

        /// <summary>
        /// Records cached DC fields first, then binds to the DC by name. On success the live values
        /// replace "GC" (as a bool rather than a string) and "Site". On failure the cached values
        /// stay and the error is stored.
        /// </summary>
        private static DataEntity DumpDomainControllerInfo(DataEntity dcInfo, CancellationToken token)
        {
            DataEntity result = new DataEntity();

            string name = dcInfo.Get(DomainControllerFields.Name, (string)null);
            result.Set("Name", name);
            result.Set("GC", dcInfo.Get(DomainControllerFields.IsGC, false).ToString());
            result.Set("Site", dcInfo.Get(DomainControllerFields.SiteName, (string)null));
            // DCs without a recorded level are reported as DS_BEHAVIOR_WIN2000.
            result.Set("FunctionalityLevel", dcInfo.Get(DomainControllerFields.FunctionalityLevel, DomainControllerFunctionalLevel.DS_BEHAVIOR_WIN2000));
            result.Set("IsCurrentForest", dcInfo.Get(DomainControllerFields.IsCurrentForest, false).ToString());
            result.Set("IsOnline", dcInfo.Get(DomainControllerFields.IsOnline, false).ToString());
            result.Set("IsReadOnly", dcInfo.Get(DomainControllerFields.IsReadOnly, false).ToString());
            // A DC with no recorded connection shows DateTime.MinValue as text.
            result.Set("LastConnected", dcInfo.Get(DomainControllerFields.LastConnected, DateTime.MinValue).ToString());

            try
            {
                // Uses the DC's own name, so this bind does not go through UseDomainController and
                // does not change the DC's online or offline marking.
                using (DomainController dc = DomainController.GetDomainController(
                    new DirectoryContext(DirectoryContextType.DirectoryServer, name)))
                {
                    result.Set("IP", dc.IPAddress);
                    result.Set("OS", dc.OSVersion);
                    result.Set("CurrentTime", dc.CurrentTime);
                    result.Set("GC", dc.IsGlobalCatalog());
                    result.Set("Site", dc.SiteName);
                    // Roles is a non-generic collection, so it is cast before DumpToString
                    // flattens it to one string.
                    result.Set("Roles", dc.Roles.Cast<ActiveDirectoryRole>().DumpToString());
                }
            }
            catch (Exception e)
            {
                result.Set("Exception", e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns the cached value for the key. On a miss it calls valueFactory synchronously and
        /// stores the result with the given ttl. If the factory throws, nothing is added. ttl only
        /// applies when an entry is created here. Every caller must use the same T for a given key:
        /// the `as` cast yields null for a different type, and reading .Value then throws
        /// NullReferenceException.
        /// </summary>
        private static T GetCachedValue<T>(CacheKey cacheKey, TimeSpan ttl, Func<T> valueFactory)
        {
            IKeyedObjectCacheEntry entry;
            if (!m_cache.TryGetValue(cacheKey, out entry))
            {
                // cache not found, create new cache entry
                entry = new GenericKeyedObjectCacheEntry<T>(valueFactory(), ttl);

                // add the cache entry and mark as new
                m_cache.Add(cacheKey, entry, true);
            }

            // cast to the desired generic type and return the value
            return (entry as GenericKeyedObjectCacheEntry<T>).Value;
        }

        /// <summary>
        /// Same miss-then-create logic as the overload above, but in m_domainCache. The key pairs
        /// the domain name with the per-domain cache key, so one DomainCacheKey can hold a
        /// different value for each domain.
        /// </summary>
        private static T GetCachedValue<T>(string domainName, DomainCacheKey cacheKey, TimeSpan ttl, Func<T> valueFactory)
        {
            InternalDomainCacheKey internalCacheKey = new InternalDomainCacheKey()
            {
                DomainName = domainName,
                CacheKey = cacheKey
            };

            IKeyedObjectCacheEntry entry;
            if (!m_domainCache.TryGetValue(internalCacheKey, out entry))
            {
                // cache not found, create new cache entry
                entry = new GenericKeyedObjectCacheEntry<T>(valueFactory(), ttl);

                // add the cache entry and mark as new
                m_domainCache.Add(internalCacheKey, entry, true);
            }

            // cast to the desired generic type and return the value
            return (entry as GenericKeyedObjectCacheEntry<T>).Value;
        }

        /// <summary>
        /// Any failure of the native check is logged as a warning and treated as not joined, so
        /// callers see false rather than an exception.
        /// </summary>
        private static bool CheckDomainJoined()
        {
            try
            {
                return Interop.DomainJoinedCheck();
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Cannot check AD integration. AD related features will be disabled: {0}", e);
            }

            return false;
        }

        /// <summary>
        /// SingleOrDefault means two domains flagged as current throw InvalidOperationException.
        /// None flagged throws DomainControllerNotFoundException.
        /// </summary>
        private static DataEntity GetCurrentDomain()
        {
            DataEntity currentDomain = ADUtility.Environment.GetDomains(
                domainInfo => domainInfo.Get(DomainFields.IsCurrentDomain, false)).SingleOrDefault();

            if (currentDomain == null)
            {
                throw new DomainControllerNotFoundException("No domain is registered as current domain");
            }

            return currentDomain;
        }

        /// <summary>
        /// The comparison is case-insensitive, and a duplicate FQDN throws
        /// InvalidOperationException from SingleOrDefault. A missing domain throws
        /// DomainControllerNotFoundException even though it is a domain, not a DC, that is absent.
        /// </summary>
        private static DataEntity GetDomainByFqdn(string fqdn)
        {
            DataEntity domain = ADUtility.Environment.GetDomains(domainInfo =>
            {
                string domainFqdn = domainInfo.Get(DomainFields.Fqdn, (string)null);
                return String.Equals(fqdn, domainFqdn, StringComparison.OrdinalIgnoreCase);
            }).SingleOrDefault();

            if (domain == null)
            {
                throw new DomainControllerNotFoundException("Domain controller not found with FQDN " + fqdn);
            }

            return domain;
        }

        /// <summary>
        /// Turns a null lookup result into DomainControllerNotFoundException, so callers never
        /// receive null.
        /// </summary>
        private static DataEntity GetDomain(string domainName)
        {
            DataEntity domain = ADUtility.Environment.GetDomain(domainName);

            if (domain == null)
            {
                throw new DomainControllerNotFoundException("Domain not found with name " + domainName);
            }

            return domain;
        }

        /// <summary>
        /// Turns a null lookup result into DomainControllerNotFoundException, so callers never
        /// receive null.
        /// </summary>
        private static DataEntity GetDomainController(string serverName)
        {
            DataEntity domainController = ADUtility.Environment.GetDomainController(serverName);

            if (domainController == null)
            {
                throw new DomainControllerNotFoundException("Domain controller not found with name " + serverName);
            }

            return domainController;
        }

        /// <summary>
        /// Creates a PrincipalContext bound to one DC of the domain, trying preferredServer first
        /// if it is among that domain's available DCs. The context is captured from the closure.
        /// ThrowOnNoDC guarantees it is non-null on return. The caller owns the context and must
        /// dispose it.
        /// </summary>
        private static PrincipalContext GetPrincipalContext(DataEntity domainInfo, string preferredServer)
        {
            string domainFqdn = domainInfo.Get(DomainFields.Fqdn, (string)null);
            string domainNamingContext = domainInfo.Get(DomainFields.NamingContext, (string)null);
            PrincipalContext context = null;
            UseDomainController(
                dcInfo => IsDomainControllerInDomain(dcInfo, domainFqdn),
                dcInfo => IsDomainController(dcInfo, preferredServer),
                DCSelectionOption.ThrowOnNoDC,
                server =>
                {
                    try
                    {
                        // ServerBind tells the context that server is a specific host name.
                        // Negotiate, Signing and Sealing request authenticated, signed and
                        // encrypted traffic.
                        context = new PrincipalContext(ContextType.Domain, server, domainNamingContext,
                            Negotiate | Signing | Sealing | ServerBind);
                    }
                    catch (PrincipalServerDownException e)
                    {
                        // Converting the server-down error makes UseDomainController mark this DC
                        // offline and move on to the next one.
                        throw new DomainControllerFailureException("Failed to create principal context from " + server, e);
                    }
                });

            return context;
        }

        /// <summary>
        /// Ensure the specified object can be properly accessed.
        /// </summary>
        private static void ValidateDirectoryEntry(DirectoryEntry entry)
        {
            // RefreshCache forces the actual bind and attribute load, so an unreachable server or
            // bad path fails here as a COMException rather than at the caller's first use.
            entry.RefreshCache();
            // only available after first use
            string path = entry.Path;

            s_logger.VerboseDebugFormat("Object validated, path: {0}", path);
        }

        /// <summary>
        /// Returns a validated subtree searcher that the caller owns. On any failure the finally
        /// block disposes both the searcher and its root entry, so nothing leaks to the caller.
        /// </summary>
        private static DirectorySearcher BindDirectorySearcherFromDomainController(string path)
        {
            bool retVal = false;

            DirectoryEntry rootEntry = null;
            DirectorySearcher searcher = null;
            try
            {
                rootEntry = ADUtility.NewDirectoryEntry(path);
                searcher = ADUtility.GetDirectorySearcher(rootEntry);

                // try a quick search to validate the domain controller
                searcher.SearchScope = SearchScope.Base;
                searcher.FindOne();

                s_logger.DebugFormat("Searcher created and validated, path: {0}", path);
                // Restores Subtree after the base-scope probe, so callers receive a searcher that
                // searches the whole tree under the root.
                searcher.SearchScope = SearchScope.Subtree;
                // Set just before returning so the finally block knows the objects were handed to
                // the caller and must not be disposed.
                retVal = true;

                return searcher;
            }
            catch (COMException e)
            {
                // Only server-down errors become DomainControllerFailureException, which
                // UseDomainController treats as "try the next DC". Other COM errors are logged and
                // rethrown unchanged. In the message, x2 prints ErrorCode in hex padded to at
                // least two digits, for example 255 as "0xff".
                if (ADUtility.IsServerDown(e))
                {
                    throw new DomainControllerFailureException(
                        String.Format("Failed binding to {0} (0x{1:x2}).", path, e.ErrorCode), e);
                }

                s_logger.WarnFormat("Failed binding to {0}: {1}", path, e);
                throw;
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Failed binding to {0}: {1}", path, e);
                throw;
            }
            finally
            {
                if (!retVal)
                {
                    if (searcher != null)
                    {
                        searcher.Dispose();
                        searcher = null;
                    }

                    if (rootEntry != null)
                    {
                        rootEntry.Dispose();
                        rootEntry = null;
                    }
                }
            }
        }

        private static DirectoryEntry BindDirectoryEntryFromDomainController(
            string path)
        {
            // Binds with null credentials passed on to ADUtility.NewDirectoryEntry.
            return BindDirectoryEntryFromDomainController(path, null, null);
        }

        /// <summary>
        /// Returns an entry that has already been bound and validated. Server-down failures become
        /// DomainControllerFailureException and other failures are logged and rethrown.
        /// </summary>
        private static DirectoryEntry BindDirectoryEntryFromDomainController(string path, string username, string password)
        {
            DirectoryEntry entry = ADUtility.NewDirectoryEntry(path, username, password);

            try
            {
                ValidateDirectoryEntry(entry);
            }
            catch (COMException e)
            {
                if (ADUtility.IsServerDown(e))
                {
                    throw new DomainControllerFailureException(
                        String.Format("Failed binding to {0} (0x{1:x2}).", path, e.ErrorCode), e);
                }

                s_logger.WarnFormat("Failed binding to {0}: {1}", path, e);
                throw;
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Failed binding to {0}: {1}", path, e);
                throw;
            }

            return entry;
        }

        public static Forest GetForestFromDomainController(string server)
        {
            try
            {
                // The caller owns the returned Forest and must dispose it. Only the two AD
                // exception types below are converted, and any other exception passes through
                // unchanged.
                return Forest.GetForest(new DirectoryContext(DirectoryContextType.DirectoryServer, server));
            }
            catch (ActiveDirectoryObjectNotFoundException e)
            {
                throw new DomainControllerFailureException("Failed to find current forest.", e);
            }
            catch (ActiveDirectoryOperationException e)
            {
                throw new DomainControllerFailureException("Failed to bind to current forest.", e);
            }
        }

        /// <summary>
        /// Pick a domain controller based on the predicate and option.
        /// Then Pass the selected domain controller to the specified action.
        /// </summary>
        private static void UseDomainController(Func<DataEntity, bool> predicate, DCSelectionOption option, Action<string> action)
        {
            // Same selection and retry loop with no preferred DC.
            UseDomainController(predicate, null, option, action);
        }

        /// <summary>
        /// Pick a domain controller based on the predicate and option.
        /// Then Pass the selected domain controller to the specified action.
        /// </summary>
        /// <param name="predicate">The default predicate to select domain controllers</param>
        /// <param name="isPreferredDC">The predicate to select the preferred domain controller.
        /// Note that it will only succeed if it's in the result set of the default predicate.</param>
        private static void UseDomainController(Func<DataEntity, bool> predicate, Func<DataEntity, bool> isPreferredDC, DCSelectionOption option, Action<string> action)
        {
            // Collects the inner exceptions of DCs that failed, so the final
            // DomainControllerNotFoundException can carry every underlying cause.
            List<Exception> exceptions = new List<Exception>();
            bool isSucceed = false;

            // DCs are tried in the order GetAvailableDomainControllers yields them.
            foreach (DataEntity controllerInfo in ADUtility.Environment.GetAvailableDomainControllers(predicate, isPreferredDC))
            {
                string server = controllerInfo.Get(DomainControllerFields.Name, (string)null);
                // Entries without a name cannot be connected to and are skipped without being
                // marked offline.
                if (server == null)
                {
                    continue;
                }

                try
                {
                    s_logger.DebugFormat("UseDomainController: using {0}", server);
                    // On success the DC is marked online and the loop stops. For example, with DCs
                    // A, B and C, where A throws DomainControllerFailureException and B succeeds:
                    // A is marked offline, B online, and C is never tried.
                    action(server);
                    ADUtility.Environment.MarkDomainControllerOnline(controllerInfo);
                    s_logger.VerboseDebugFormat("UseDomainController: Succeed on {0}", server);
                    isSucceed = true;
                    break;
                }
                catch (DomainControllerFailureException e)
                {
                    s_logger.WarnFormat("UseDomainController: Failed connecting to domain controller {0}: {1}", server, e);
                    ADUtility.Environment.MarkDomainControllerOffline(controllerInfo);

                    // A failure without an inner exception is logged and marked offline but adds
                    // nothing to the list.
                    if (e.InnerException != null)
                    {
                        exceptions.Add(e.InnerException);
                    }
                }
            }

            // Also true when no DC was available at all. Without ThrowOnNoDC the method returns
            // silently, and callers relying on values captured in the action still see their
            // initial values.
            if (!isSucceed)
            {
                s_logger.DebugFormat("UseDomainController: Failed on all DCs");
                if (option.HasFlag(DCSelectionOption.ThrowOnNoDC))
                {
                    throw new DomainControllerNotFoundException(exceptions);
                }
            }
        }

        /// <summary>
        /// Pick a domain controller from the domain using predicate and option.
        /// Then bind to the object whose DN is specified by path.
        /// Pass the directory entry constructed to the specified action.
        /// </summary>
        private static void UseDirectoryEntry(Func<DataEntity, bool> predicate, DCSelectionOption option, string objectName, Action<DirectoryEntry> action)
        {
            UseDirectoryEntry(predicate, null, option, objectName, action);
        }

        /// <summary>
        /// Pick a domain controller from the domain using predicate and option.
        /// Then bind to the object whose DN is specified by path.
        /// Pass the directory entry constructed to the specified action.
        /// </summary>
        /// <param name="isPreferredDC">The predicate to select the preferred domain controller.
        /// Note that it will only succeed if it's in the result set of the default predicate.</param>
        private static void UseDirectoryEntry(Func<DataEntity, bool> predicate, Func<DataEntity, bool> isPreferredDC, DCSelectionOption option, string objectName, Action<DirectoryEntry> action)
        {
            // Runs the action against a validated DirectoryEntry on the first DC that binds
            // successfully. Bind failures that count as server-down move on to the next DC.
            UseDomainController(predicate, isPreferredDC, option, server =>
            {
                string path = "LDAP://" + server;
                if (!string.IsNullOrEmpty(objectName))
                {
                    path += "/" + ADUtility.EscapeForLdapPath(objectName);
                }

                // The entry is disposed as soon as the action returns, so the action must not keep
                // a reference to it.
                using (DirectoryEntry rootEntry = BindDirectoryEntryFromDomainController(path))
                {
                    action(rootEntry);
                }
            });
        }

        /// <summary>
        /// Pick a domain controller based on the predicate and option.
        /// Run search from the root of the domain.
        /// Pass the search results to the specified action.
        /// </summary>
        private static IEnumerable<SearchResult> SearchFromDomainController(SearchProtocol protocol, Func<DataEntity, bool> predicate,
            DCSelectionOption option, Action<DirectorySearcher> setSearcher)
        {
            // The empty search root DN together with no preferred DC selects the domain root on
            // whichever DC is chosen.
            return SearchFromDomainController(protocol, predicate, null, option, "", setSearcher);
        }

        /// <summary>
        /// Pick a domain controller based on the predicate and option.
        /// Run search on the object whose DN is specified by searchRootDN.
        /// Pass the search results to the specified action.
        /// </summary>
        private static IEnumerable<SearchResult> SearchFromDomainController(SearchProtocol protocol, Func<DataEntity, bool> predicate,
            DCSelectionOption option, string searchRootDN, Action<DirectorySearcher> setSearcher)
        {
            // Same as the overload below with no preferred DC.
            return SearchFromDomainController(protocol, predicate, null, option, searchRootDN, setSearcher);
        }

        /// <summary>
        /// Pick a domain controller based on the predicate and option.
        /// Run search on the object whose DN is specified by searchRootDN.
        /// Pass the search results to the specified action.
        /// </summary>
        /// <param name="predicate">The default predicate to select domain controllers</param>
        /// <param name="isPreferredDC">The predicate to select the preferred domain controller.
        /// Note that it will only succeed if it's in the result set of the default predicate.</param>
        private static IEnumerable<SearchResult> SearchFromDomainController(SearchProtocol protocol, Func<DataEntity, bool> predicate, Func<DataEntity, bool> isPreferredDC,
            DCSelectionOption option, string searchRootDN, Action<DirectorySearcher> setSearcher)
        {
            // Forwards every argument unchanged and passes null as the final argument.
            return SearchFromDomainController(protocol, predicate, isPreferredDC, option, searchRootDN, setSearcher, null);
        }
    }
}
