namespace Zalmevik.Cloud.Core
{
    using Zalmevik.Garratia;
    using Zalmevik.Garratia.DirectoryServices;
    using Zalmevik.Dravonex.Core;
    using Zalmevik.Dravonex.Data;
    using Zalmevik.Dravonex.Rpc;
    using Zalmevik.Cloud.Core;
    using Zalmevik.Cloud.Core.Interfaces;
    using Zalmevik.Cloud.Core.ProxyLib;
    using Zalmevik.Cloud.Core.ProxyLib.Properties;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.DirectoryServices;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceProcess;

    public static class InternalProxyClient
    {
        /// <summary>
        /// Adproxy service name
        /// </summary>
        public const string PROXY_SERVICE_NAME = "adproxy";

        /// <summary>
        /// Proxy Locator Attribute on proxy computer.
        /// </summary>
        private const string PROXY_LOCATOR_ATTR = "zalmevik.mobile.proxyUri";

        /// <summary>
        /// The proxy service connection point name.
        /// </summary>
        /// <remarks>
        /// set PROXY_CONTAINER_ATTR = true to mark a computer as a mobile proxy
        /// </remarks>
        private const string PROXY_CONTAINER_ATTR = "zalmevik.mobile.proxyScp";

        /// <summary>
        /// Proxy System ID Attribute on proxy SCP.
        /// <remarks>
        /// Use this to look up proxy machines
        /// </remarks>
        /// </summary>
        private const string PROXY_CONTAINER_SYSID_ATTR = "zalmevik.mobile.proxySysId";

        /// <summary>
        /// Proxy SPN Attribute on proxy SCP.
        /// <remarks>
        /// Use this to look up proxy machines
        /// </remarks>
        /// </summary>
        private const string PROXY_CONTAINER_PROXY_SPN_ATTR = "zalmevik.mobile.proxySPN";

        /// <summary>
        /// Runs an action against a specified channel
        /// <remarks>
        /// This method attempts to open a channel for each <see cref="ProxyInfo"/>, stopping after the first successful result based on a specified action.
        /// </remarks>
        /// </summary>
        /// <typeparam name="T">The type of service channel to execute the action against.</typeparam>
        /// <param name="impersonatedUser">The impersonated user identity string.</param>
        /// <param name="proxyInfos">An enumerable collection of <see cref="ProxyInfo"/> objects to used to create channels.</param>
        /// <param name="actionFunc">The action to execute using the specified channel.</param>
        /// <returns>The result of the action executed against the channel.</returns>
        private static AuthorizedActionResult RunChannelAction<T>(string impersonatedUser, IEnumerable<ProxyInfo> proxyInfos, Func<T, AuthorizedActionResult> actionFunc) where T : class, IPingable
        {
            // proxyInfos is usually a lazy iterator, so each proxy is discovered from the
            // directory only when the loop reaches it. Directory exceptions can therefore surface
            // from inside this loop.
            foreach (ProxyInfo proxyInfo in proxyInfos)
            {
                try
                {
                    AuthorizedActionResult result = null;
                    // Use Net.TCP to run the action
                    WcfClient.SecureTcpRpcWithServicePrincipalName<T>(impersonatedUser, proxyInfo.Uri, proxyInfo.Spn, channel =>
                    {
                        // The result is captured through the closure because the RPC helper
                        // returns nothing. It stays null if the channel callback never runs.
                        result = actionFunc(channel);
                    });

                    // A null result means the action never ran or returned nothing. Both a null
                    // result and a non-success code fall through to the handler, which may throw.
                    // If it does not throw, the loop moves on to the next proxy.
                    if (result != null && result.Code == AuthorizedActionResult.ResultCode.Success)
                    {
                        // The call was successful, return its result.
                        return result;
                    }

                    // The action was not successful, let the handler report the result code.
                    ProxyExceptionHandler.HandleAuthorizedActionResult(result == null ? AuthorizedActionResult.ResultCode.UnknownFailure : result.Code);
                }
                catch (ProxyClientException)
                {
                    // ProxyClientException should always be thrown as the error is a legitimate error.
                    throw;
                }
                catch (Exception ex)
                {
                    // Every failure is logged, including ones that are swallowed so the next proxy
                    // can be tried.
                    Log.Warning("Failed to connect to address {0} with spn {1} and impersonated user {2}.\nDetails: {3}", proxyInfo.Uri, proxyInfo.Spn ?? "null", impersonatedUser ?? "null", ex);

                    /*
                     * Only measure if we should re-throw the exception for endpointnotfound exceptions. We want users to see this error if they have
                     * an incorrectly registered SCP proxy record, and it's the last proxy in the list. For example, a user that enters their hostname
                     * incorrectly.
                    */
                    bool isexceptionUnexpected = IsExceptionUnexpected(ex, proxyInfos, proxyInfo);
                    if (isexceptionUnexpected)
                    {
                        // The handler turns the raw failure into the exception surfaced to
                        // callers. The loop ends here and later proxies are not tried.
                        throw ProxyExceptionHandler.GetException(ex);
                    }
                }
            }

            // Reaching this place means have tried all proxies but still not connected to any of them.
            // We throw a more friendly error message to user.
            throw new ProxyNotFoundException(ProxyLib.Properties.Resources.ERROR_PROXY_INVALID);
        }

        /// <summary>
        /// Determines if the exception is of an unexpected type.
        /// </summary>
        /// <param name="ex">The exception to check against.</param>
        /// <param name="proxyInfos">The enumerable list of <see cref="ProxyInfo"/> objects.</param>
        /// <param name="proxyInfo">The <see cref="ProxyInfo"/> object specifying the address we are attempting to communicate with.</param>
        /// <returns>True if the exception is unexpected; otherwise, False.</returns>
        private static bool IsExceptionUnexpected(Exception ex, IEnumerable<ProxyInfo> proxyInfos, ProxyInfo proxyInfo)
        {
            // Wierd logic to handle certain exception inheritance...
            EndpointNotFoundException endpointNotFoundException = ex as EndpointNotFoundException ?? (ex.InnerException != null ? ex.InnerException as EndpointNotFoundException : null);

            // Check whether we should swallow endpointnotfound exceptions.
            bool isEndpointNotFoundException = endpointNotFoundException != null;
            // ProxyInfo has no Equals override, so this is a reference comparison. It holds only
            // because the same enumeration yields the same objects on each pass. GetProxyUris is
            // an iterator, though, so Count() and LastOrDefault() each re-run the directory query
            // and create new ProxyInfo instances.
            bool isLastProxy = proxyInfos.Count() != 0 && proxyInfos.LastOrDefault().Equals(proxyInfo);
            // An endpoint-not-found failure is swallowed so the loop can try the next proxy. Any
            // other exception, or a failure on the last proxy, is treated as unexpected and
            // rethrown to the caller.
            if (isEndpointNotFoundException && !isLastProxy)
            {
                Log.Warning("Failed to connect to address {0} with spn {1}.\nDetails: {2}", proxyInfo.Uri, proxyInfo.Spn ?? "null", endpointNotFoundException);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes an action against the first proxy using a corresponding service interfacce
        /// <remarks>
        /// This method attempts to open a proxy url defined on the proxy client grid using a service interface. 
        /// It then runs the input action with the channel as a parameter.
        /// </remarks>
        /// </summary>
        /// <typeparam name="T">The type of proxy interface to use.</typeparam>
        /// <param name="proxyid">The proxy system id string.</param>
        /// <param name="action">The action to excute with a connection to the CLP channel interface.</param>
        /// <param name="localProxy">Specifies whether to bypass ADProxy connection and use a local connection.</param>
        /// <returns>The <see cref="AuthorizedActionResult"/> corresponding to the action executed.</returns>
        public static AuthorizedActionResult ExecuteCall<T>(string proxyid, Func<T, AuthorizedActionResult> action, bool localProxy) where T : class, IPingable
        {
            return ExecuteCall<T>(proxyid, action, impersonate: null, localProxy: localProxy);
        }
        public static AuthorizedActionResult ExecuteCall<T>(string proxyid, Func<T, AuthorizedActionResult> action) where T : class, IPingable
        {
            return ExecuteCall<T>(proxyid, action, impersonate: null, localProxy: false);
        }

        /// <summary>
        /// Executes an action against the first proxy using a corresponding service interfacce
        /// </summary>
        /// <typeparam name="T">The type of proxy interface to use.</typeparam>
        /// <param name="proxyid">The proxy system id string.</param>
        /// <param name="impersonate">The <see cref="WindowsIdentity"/> to impersonate when running the channel action.</param>
        /// <param name="action">The action to excute with a connection to the CLP channel interface.</param>
        /// <returns>The <see cref="AuthorizedActionResult"/> corresponding to the action executed.</returns>
        public static AuthorizedActionResult ExecuteCall<T>(string proxyid, Func<T, AuthorizedActionResult> action, WindowsIdentity impersonate) where T : class, IPingable
        {
            return ExecuteCall<T>(proxyid, action, impersonate, localProxy: false);
        }

        /// <summary>
        /// Executes an action against the first proxy using a corresponding service interfacce.
        /// <remarks>
        /// This method attempts to open a proxy url defined on the proxy client grid using a service interface. 
        /// It then runs the input action with the channel as a parameter.
        /// </remarks>
        /// </summary>
        /// <typeparam name="T">The type of proxy interface to use.</typeparam>
        /// <param name="proxyid">The proxy system id string.</param>
        /// <param name="impersonate">The <see cref="WindowsIdentity"/> to impersonate when running the channel action.</param>
        /// <param name="action">The action to excute with a connection to the CLP channel interface.</param>
        /// <param name="localProxy">Specifies whether to bypass ADProxy connection and use a local connection.</param>
        /// <returns>The <see cref="AuthorizedActionResult"/> corresponding to the action executed.</returns>
        private static AuthorizedActionResult ExecuteCall<T>(string proxyid, Func<T, AuthorizedActionResult> action, WindowsIdentity impersonate, bool localProxy) where T : class, IPingable
        {
            WindowsImpersonationContext impersonationContext = null;

            // Only the lazy sequence is built here. The directory query runs later, inside
            // RunChannelAction, after impersonation has started, so the lookup happens under the
            // impersonated identity.
            IEnumerable<ProxyInfo> proxyuri = localProxy ? GetLocalProxyUri(proxyid) : GetProxyUris(proxyid);

            string impersonatedUser = null;
            if (impersonate != null)
            {
                // Impersonate the given identity while running the channel action.
                impersonationContext = impersonate.Impersonate();
                // The identity string has the form "sid|name", with placeholders when either part
                // is missing. It is used only for logging.
                impersonatedUser = $"{(impersonate.User == null ? "<no_sid_>" : impersonate.User.ToString())}|{impersonate.Name ?? "<no_name_>"}";
            }
            try
            {
                // Control always leaves through a return or a throw. RunChannelAction never
                // completes normally without a result.
                return RunChannelAction<T>(impersonatedUser, proxyuri, action);
            }
            finally
            {
                // Impersonation is undone even when RunChannelAction throws, so the thread never
                // keeps the impersonated token.
                if (impersonationContext != null)
                {
                    impersonationContext.Undo();
                    impersonationContext.Dispose();
                }
            }
        }

        public static void test(string proxyid)
        {
            ExecuteCall<IPingable>(proxyid, channel =>
            {
                return new AuthorizedActionResult();
            });
        }

        static string GetInternalProxyUri()
        {
            string thisfqdn = GetFqdn();
            // The URI points at this machine's own proxy port over net.tcp.
            return $"net.tcp://{thisfqdn}:{ProxyLib.Settings.InternalProxyPort}/OnPremRpc";
        }

        /// <summary>
        /// Get the Fully Qualified Domain Name (FQDN) from the system.
        /// </summary>
        /// <returns>Fully Qualified Domain Name (FQDN).</returns>
        public static string GetFqdn()
        {
            // Using DomainName allows us to sort out localhost vs deal with the fact that it may already be a fully qualified host name vs having it as a separate domain name.
            string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();
            // This check avoids appending the domain twice. For example, a host name of "srv1"
            // with domain "corp.local" gives "srv1.corp.local", while "srv1.corp.local" is kept
            // unchanged. Contains is a substring test, not a suffix test.
            return hostName.Contains(domain) ? hostName : $"{hostName}.{domain}";
        }

        /// <summary>
        /// Gets the system ids for the available proxies.
        /// </summary>
        /// <returns>An array of system ids.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Swallowing this error in query is ok")]
        public static IEnumerable<string> GetAvailableSystemIds()
        {
            List<string> systemIds = new List<string>();

            // The trailing "*" in the filter below matches any system id after the prefix.
            string scpSysIdValue = string.Format("{0}:", PROXY_CONTAINER_SYSID_ATTR);
            string scpContainerValue = string.Format("{0}:true", PROXY_CONTAINER_ATTR);
            
            bool proxyServiceExists = false;
            foreach (SearchResult searchResult in ADHelper.SearchForMultiple(
                    $"(&(objectCategory=serviceConnectionPoint)(keywords={scpContainerValue})(keywords={scpSysIdValue}*))", new[] { "distinguishedName", "keywords" }))
            {
                Log.Verbose("Get proxy system ID from scp: {0}", searchResult.Path);

                // Each SCP contributes at most one system id, the first one not already collected,
                // compared case-insensitively. Duplicates across SCPs are therefore dropped.
                string systemId = ReadMultiCrammedIdentity(searchResult, "keywords", PROXY_CONTAINER_SYSID_ATTR).Where(e => !systemIds.Contains(e, StringComparer.OrdinalIgnoreCase)).FirstOrDefault();
                if (systemId != null)
                {
                    systemIds.Add(systemId);
                }
                proxyServiceExists = true;
            }

            // Two different errors are raised. One means no proxy SCP exists at all. The other
            // means SCPs exist but none carried a new system id.
            if (!proxyServiceExists)
            {
                throw new ProxyScpNotFoundException(ProxyLib.Properties.Resources.ERROR_PROXY_SCP_NOT_FOUND);
            }

            if (systemIds.Count == 0)
            {
                throw new ProxyNotFoundException();
            }

            return systemIds;
        }

        /// <summary>
        /// Get the URI which running on local machine.
        /// </summary>
        /// <returns>The local proxy URI, or null if the proxy service is not running.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Swallowing this error in query is ok")]
        private static string GetLocalProxyUri()
        {
            string localUri = null;
            try
            {
                // The service's existence is checked first, because constructing a
                // ServiceController for a missing service throws when its Status is read.
                if (ServiceController.GetServices().Any(s => s.ServiceName == PROXY_SERVICE_NAME))
                {
                    using (ServiceController controller = new ServiceController(PROXY_SERVICE_NAME))
                    {
                        if (controller.Status == ServiceControllerStatus.Running)
                        {
                            localUri = GetInternalProxyUri();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure to query services is treated as "no local proxy", and null is
                // returned.
                Log.Warning("Failed to enumerate services when trying to get InternalProxyUri");
            }

            return localUri;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Swallowing this error in query is ok")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This is specified on call.")]
        private static IEnumerable<string> GetProxyUrisFromScp(SearchResult result)
        {
            try
            {
                Log.Verbose("Get proxy URI from scp: {0}", result.Path);
                return ReadMultiCrammedIdentity(result, "keywords", PROXY_LOCATOR_ATTR);
            }
            catch (Exception e)
            {
                Log.Warning("Failed to get proxy URI: {0}", e);
                // A malformed SCP contributes no URIs instead of aborting the whole proxy search.
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Gets the local proxy URI to make an internal RPC request to the proxy.
        /// </summary>
        /// <param name="systemId">The proxy system id.</param> 
        /// <returns>The URI for the bound proxy.</returns>
        public static IEnumerable<ProxyInfo> GetLocalProxyUri(string systemId)
        {
            return GetProxyUris(systemId, localProxy: true);
        }

        /// <summary>
        /// Gets the proxy URI list.
        /// </summary>
        /// <param name="systemId">The proxy system id.</param>
        /// <returns>An enumerable of proxy URI's in the proxy grid.</returns>
        public static IEnumerable<ProxyInfo> GetProxyUris(string systemId)
        {
            return GetProxyUris(systemId, localProxy: false);
        }

        /// <summary>
        /// Gets a list of proxy uri's using SCP lookup.
        /// </summary>
        /// <param name="systemId">The proxy system id for the system being managed.</param>
        /// <param name="localProxy">Specifies if the proxy uri should be local or remote.</param>
        /// <returns>An enumerable collection of string URI items.</returns>
        /// <exception cref="ProxyScpNotFoundException">No proxy service connection point was found.</exception>
        private static IEnumerable<ProxyInfo> GetProxyUris(string systemId, bool localProxy)
        {
            var localScp = new List<string>();
            var remoteScps = new List<ProxyInfo>();

            // LocalProxy case and OnPrem Agent failover case for cloud deployment.
            bool isLocalOnly = !ADHelper.IsADIntegrated || localProxy;
            string scpSysIdValue = $"{PROXY_CONTAINER_SYSID_ATTR}:{systemId}";
            string scpContainerValue = $"{PROXY_CONTAINER_ATTR}:true";

            // try to get the local proxy first
            if (StringComparer.OrdinalIgnoreCase.Equals(ProxyLib.Settings.ProxyId, systemId))
            {
                var internalUri = GetLocalProxyUri();
                if (internalUri != null)
                {
                    // The local URI is remembered so that the same endpoint, if it is also
                    // registered in an SCP, is not tried a second time.
                    localScp.Add(internalUri);
                    yield return ProxyInfo.Create(internalUri, null);
                }
            }

            if (isLocalOnly)
            {
                // yield break ends the iterator before any directory query is made.
                yield break;
            }

            bool proxyServiceExists = false;
            string currentSite = GetCurrentSite();
            string filter = $"(&(objectCategory=serviceConnectionPoint)(keywords={scpContainerValue})(keywords={scpSysIdValue}))";
            foreach (SearchResult searchResult in ADHelper.SearchForMultiple(filter, new[] { "distinguishedName" }))
            {
                try
                {
                    // Check whether the computer is disabled or not.
                    UserAccountControl uac = (UserAccountControl) searchResult.GetDirectoryEntry().Parent.Properties["userAccountControl"].Value;
                    // A disabled computer account is skipped. Because of the continue, a
                    // disabled-only result set still leaves proxyServiceExists false.
                    if ((uac & UserAccountControl.ADS_UF_ACCOUNTDISABLE) == UserAccountControl.ADS_UF_ACCOUNTDISABLE)
                    {
                        // Skip if the computer is disabled.
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // Log the exception but not report the failure. We still continue with this proxy.
                    Log.Verbose("Failed to get computer's UserAccountControl property. Exception: {0}", ex);
                }

                var scpProxySPN = ReadMultiCrammedIdentity(searchResult, "keywords", PROXY_CONTAINER_PROXY_SPN_ATTR).FirstOrDefault();

                // Get the proxy uri from SCP.
                var scpUris = GetProxyUrisFromScp(searchResult).Where(u => !localScp.Contains(u));

                // A proxy in the current site is yielded straight away, in directory order.
                // Proxies in other sites are held back until every SCP has been seen.
                if (GetSitesFromURIs(scpUris).Contains(currentSite))
                {
                    foreach (var uri in scpUris)
                    {
                        yield return ProxyInfo.Create(uri, scpProxySPN);
                    }
                }
                else
                {
                    // Save remote scps in case we don't find the target site proxy.
                    remoteScps.AddRange(scpUris.Select(uri => ProxyInfo.Create(uri, scpProxySPN)));
                }
                proxyServiceExists = true;
            }

            // This throw happens only after any same-site proxies have already been yielded and
            // possibly tried.
            if (!proxyServiceExists)
            {
                throw new ProxyScpNotFoundException(ProxyLib.Properties.Resources.ERROR_PROXY_SCP_NOT_FOUND);
            }

            foreach (var remoteScp in remoteScps)
            {
                yield return remoteScp;
            }
        }

        /// <summary>
        /// Gets sites from a list of URIs.
        /// </summary>
        /// <param name="uris">The enumerable list of URI's to extract sites from.</param>
        /// <returns>A list of site names.</returns>
        private static List<string> GetSitesFromURIs(IEnumerable<string> uris)
        {
            // Unparseable URIs and hosts whose site lookup fails are dropped. One bad entry
            // therefore only removes itself from site matching.
            return uris.Select(uri =>
            {
                try
                {
                    return new Uri(uri).Host;
                }
                catch (Exception ex)
                {
                    Log.Verbose("Failed to parse hostname for {0}. Exception: {1}", uri, ex);
                    return null;
                }
            }).Where(hostname => hostname != null).Distinct().SelectMany(hostname =>
            {
                 try
                 {
                    return GetSites(hostname) ?? Enumerable.Empty<string>();
                 }
                 catch (Exception ex)
                 {
                    Log.Verbose("Failed to get site infomation for {0}. Exception: {1}", hostname, ex);
                    return Enumerable.Empty<string>();
                 }
            }).Distinct().ToList();
        }

        /// <summary>
        /// Gets a list of all of the computer SIDs part of the proxy grid
        /// </summary>
        /// <param name="systemId">system id for a proxy grid</param>
        /// <returns>A list of computer SIDs part of the system</returns>
        public static List<string> GetComputerSids(string systemId)
        {
            // One SID string is returned per computer SCP found. Failed entries are omitted.
            return GetProxiesFromScp(systemId).ConvertAll(proxy => proxy.MachineSid);
        }

        /// <summary>
        /// Gets a list of all of the proxies part of the proxy grid
        /// </summary>
        /// <param name="systemId">system id for a proxy grid</param>
        /// <returns>A list of all serialized proxy from the scp system</returns>
        public static List<SerializedProxy> GetProxiesFromScp(string systemId)
        {
            var proxies = new List<SerializedProxy>();
            // A null or empty id returns an empty list without querying the directory.
            if (string.IsNullOrEmpty(systemId))
            {
                return proxies;
            }

            string scpContainerValue = $"{PROXY_CONTAINER_ATTR}:true";
            string scpSysIdValue = $"{PROXY_CONTAINER_SYSID_ATTR}:{systemId}";

            foreach (SearchResult searchResult in ADHelper.SearchForMultiple($"(&(objectCategory=serviceConnectionPoint)(keywords={scpContainerValue})(keywords={scpSysIdValue}))", new[] { "distinguishedName" }))
            {
                try
                {
                    DirectoryEntry parentObject = searchResult.GetDirectoryEntry().Parent;
                    // Only SCPs whose parent is a computer object are used.
                    if (parentObject.Properties["objectClass"].Contains("computer"))
                    {
                        // objectSid is read as binary and converted to the string SID form.
                        SecurityIdentifier computerSid = new SecurityIdentifier((byte[])parentObject.Properties["objectSid"][0], 0);
                        string computerName = (string)parentObject.Properties["cn"][0];
                        proxies.Add(new SerializedProxy(computerName, computerSid.ToString()));
                    }
                }
                catch (COMException e)
                {
                    Log.Verbose("Failed to get scp at {0}. Exception: {1}", searchResult.Path, e);
                }
            }

            return proxies;
        }

        /// <summary>
        /// Reads from a three-pipe cram.
        /// </summary>
        /// <param name="adComputer">The object on which to perform the cramp.</param>
        /// <param name="attributeName">The name of the attribute holding the crammed values.</param>
        /// <param name="crammedAttributeName">The name of the crammed value to read.</param>
        /// <returns>The uncrammed data.</returns>
        private static List<string> ReadMultiCrammedIdentity(SearchResult adComputer, string attributeName, string crammedAttributeName)
        {
            List<string> uncrammedResults = new List<string>();

            if (adComputer.Properties.Contains(attributeName))
            {
                List<string> resultList = new List<string>();
                // If you only have one value, you will get a string instead of a full object.            
                if (adComputer.Properties[attributeName].Count < 2)
                {
                    string value = (string)adComputer.Properties[attributeName][0];
                    if (value != null)
                    {
                        resultList.Add(value);
                    }
                }
                else
                {
                    ResultPropertyValueCollection keywords = adComputer.Properties[attributeName];
                    resultList.AddRange(keywords.OfType<string>());
                }

                string keywordSearchValue = $"{crammedAttributeName}:";
                foreach (var resultString in resultList)
                {
                    if (resultString.StartsWith(keywordSearchValue))
                    {
                        // Replace strips every occurrence of the prefix, not just the leading one.
                        uncrammedResults.Add(resultString.Replace(keywordSearchValue, string.Empty).Trim());
                    }
                }
            }

            return uncrammedResults;
        }

        /// <summary>
        /// Gets the current AD site.
        /// </summary>
        /// <returns>Returns the Active Directory site name.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2004:RemoveCallsToGCKeepAlive", Justification = "IS strategic and the values are marshalled.")]
        public static string GetCurrentSite()
        {
            string currentSite = null;
            IntPtr siteNamePtr = IntPtr.Zero;

            try
            {
                // Get site name.
                if (NativeMethods.DsGetSiteName(null, out siteNamePtr) == 0)
                {
                    currentSite = Marshal.PtrToStringAuto(siteNamePtr);
                }
            }
            finally
            {
                if (siteNamePtr != IntPtr.Zero)
                {
                    // Buffers from the Ds* functions must be released with NetApiBufferFree, never
                    // with Marshal.FreeHGlobal.
                    NativeMethods.NetApiBufferFree(siteNamePtr);
                }
            }

            return currentSite;
        }

        /// <summary>
        /// Gets the sites for a particular host name.
        /// </summary>
        /// <param name="hostname">The host name string for which to search for sites.</param>
        /// <returns>The list of site name strings associated with the hostname.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2004:RemoveCallsToGCKeepAlive", Justification = "This is necessary due to strangeness with how this is called.")]
        private static List<string> GetSites(string hostname)
        {
            var hostEntry = Dns.GetHostEntry(hostname);
            // A null return here is turned into an empty sequence by the caller.
            if (hostEntry.AddressList.Length == 0)
            {
                return null;
            }

            List<string> list = new List<string>();
            List<WinsockSockAddr> winsockAddrs = new List<WinsockSockAddr>();

            IntPtr ptrDci = IntPtr.Zero;
            IntPtr siteNamesPtr = IntPtr.Zero;

            try
            {
                // Store all of the addresses.
                winsockAddrs.AddRange(hostEntry.AddressList.Select(addr => new WinsockSockAddr(addr)));

                var SocketAddresses = winsockAddrs.Select(s => s.GetSockAddr()).ToArray<NativeMethods.SocketAddress>();

                // Get domain name.
                if (NativeMethods.DsGetDcName(null, null, IntPtr.Zero, null, 0, out ptrDci) != 0)
                {
                    return list;
                }

                NativeMethods.DomainControllerInfo dsDci = (NativeMethods.DomainControllerInfo)Marshal.PtrToStructure(ptrDci, typeof(NativeMethods.DomainControllerInfo));
                if (NativeMethods.DsAddressToSiteNames(dsDci.m_domainControllerName, SocketAddresses.Length, SocketAddresses, out siteNamesPtr) == 0)
                {
                    // The native result is an array of string pointers, one per input address.
                    // Null entries are addresses that have no site and are skipped.
                    list.AddRange(SocketAddresses
                        .Select((t, i) => new IntPtr(siteNamesPtr.ToInt64() + IntPtr.Size * i))
                        .Select(ptr => Marshal.ReadIntPtr(ptr))
                        .Where(ptr => ptr != IntPtr.Zero).Select(ptr => Marshal.PtrToStringAuto(ptr)));
                }
            }
            finally
            {
                if (ptrDci != IntPtr.Zero)
                {
                    NativeMethods.NetApiBufferFree(ptrDci);
                }

                // The pinned addresses must stay allocated until DsAddressToSiteNames has
                // returned, so they are freed only here.
                winsockAddrs.ForEach(s => s.Close());

                if (siteNamesPtr != IntPtr.Zero)
                {
                    NativeMethods.NetApiBufferFree(siteNamesPtr);
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the Environment Info
        /// </summary>
        /// <returns>An <see cref="EnvironmentInfo"/> instance.</returns>
        public static EnvironmentInfo GetEnvironmentInfo()
        {
            EnvironmentInfo environmentInfo = null;
            try
            {
                // The last argument is localProxy: true, so only this machine's proxy is
                // contacted. Any failure is logged, and null is returned.
                ExecuteCall<IDsInternalProxy>(Settings.ProxyId, channel =>
                {
                    EnvironmentInfoResult reply = channel.GetEnvironmentInfo();
                    // The environment info is captured from inside the channel callback.
                    environmentInfo = reply.EnvironmentInfo;
                    return reply;
                }, true);
            }
            catch (Exception e)
            {
                Log.Warning("Failed to call connector to GetEnvironmentInfo: {0}", e);
            }

            return environmentInfo;
        }

        /// <summary>
        /// The win sock sock addr.  
        /// </summary>
        private class WinsockSockAddr
        {
            /// <summary>
            /// The internetwork address family constant
            /// </summary>
            private const short AF_INET = 2;

            /// <summary>
            /// The IP v6 address family constant
            /// </summary>
            private const short AF_INET6 = 23;

            /// <summary>
            /// The pinned structure raw address object.
            /// </summary>
            private object m_addr;

            /// <summary>
            /// The address pin object.
            /// </summary>
            private GCHandle m_pinAddr;

            /// <summary>
            /// The pinned socket address pointer
            /// </summary>
            private IntPtr m_pinnedSockAddr;

            /// <summary>
            /// The ip address size.
            /// </summary>
            private readonly int m_size;

            /// <summary>
            /// Initializes a new instance of the <see cref="WinsockSockAddr"/> class.
            /// </summary>
            /// <param name="source">The source IP address to marshal to native form.</param>
            /// <exception cref="System.ArgumentException">The address family is neither IPv4 nor IPv6.</exception>
            public WinsockSockAddr(IPAddress source)
            {
                this.m_pinnedSockAddr = IntPtr.Zero;

                if (source.AddressFamily == AddressFamily.InterNetwork)
                {
                    NativeMethods.SockAddrIn addrIn4;
                    byte[] byteAddress = source.GetAddressBytes();
                    addrIn4.m_family = AF_INET;
                    // Port 0 is used because only the address matters for site resolution.
                    addrIn4.m_port = IPAddress.HostToNetworkOrder((short)0);
                    addrIn4.m_addr0 = byteAddress[0];
                    addrIn4.m_addr1 = byteAddress[1];
                    addrIn4.m_addr2 = byteAddress[2];
                    addrIn4.m_addr3 = byteAddress[3];
                    addrIn4.m_nothing = 0;
                    this.m_addr = addrIn4;
                    // The struct is boxed into m_addr so that the pinned handle refers to a single
                    // heap copy.
                    this.m_size = Marshal.SizeOf(addrIn4);
                }
                else if (source.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    NativeMethods.SockAddrIn6 addrIn6;
                    byte[] byteAddress = source.GetAddressBytes();
                    addrIn6.m_family = AF_INET6;
                    addrIn6.m_port = IPAddress.HostToNetworkOrder((short)0);
                    addrIn6.m_flowInfo = 0;
                    addrIn6.m_addr0 = byteAddress[0];
                    addrIn6.m_addr1 = byteAddress[1];
                    addrIn6.m_addr2 = byteAddress[2];
                    addrIn6.m_addr3 = byteAddress[3];
                    addrIn6.m_addr4 = byteAddress[4];
                    addrIn6.m_addr5 = byteAddress[5];
                    addrIn6.m_addr6 = byteAddress[6];
                    addrIn6.m_addr7 = byteAddress[7];
                    addrIn6.m_addr8 = byteAddress[8];
                    addrIn6.m_addr9 = byteAddress[9];
                    addrIn6.m_addr10 = byteAddress[10];
                    addrIn6.m_addr11 = byteAddress[11];
                    addrIn6.m_addr12 = byteAddress[12];
                    addrIn6.m_addr13 = byteAddress[13];
                    addrIn6.m_addr14 = byteAddress[14];
                    addrIn6.m_addr15 = byteAddress[15];
                    addrIn6.m_scopeID = (int)source.ScopeId;
                    this.m_addr = addrIn6;
                    this.m_size = Marshal.SizeOf(addrIn6);
                }
                else
                {
                    // Potential future proofing.
                    throw new ArgumentException();
                }

                // Pinning keeps the boxed struct from moving while native code holds its address.
                this.m_pinAddr = GCHandle.Alloc(this.m_addr, GCHandleType.Pinned);
                this.m_pinnedSockAddr = this.m_pinAddr.AddrOfPinnedObject();
            }

            /// <summary>
            /// Closes the pinned resource for a pinned IP object
            /// </summary>
            public void Close()
            {
                // Close is idempotent, so the finalizer calling it again after an explicit Close
                // is harmless.
                if (m_pinAddr.IsAllocated)
                {
                    m_pinAddr.Free();
                }

                this.m_addr = null;
                this.m_pinnedSockAddr = IntPtr.Zero;
            }

            /// <summary>
            /// Finalizer. Ensures that the pinned handle does not leak.
            /// </summary>
            ~WinsockSockAddr()
            {
                Close();
            }

            /// <summary>
            /// Gets the managed socket native data structure.
            /// </summary>
            /// <returns>The native socket object</returns>
            public NativeMethods.SocketAddress GetSockAddr()
            {
                return new NativeMethods.SocketAddress()
                {
                    m_sockAddr = m_pinnedSockAddr,
                    m_sockAddrLength = m_size
                };
            }
        }

        /// <summary>
        /// Defines native interface methods.
        /// </summary>
        private static class NativeMethods
        {
            #region Native Structures
            /// <summary>
            /// A domain controller info record.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct DomainControllerInfo
            {
                public string m_domainControllerName;
                public string m_domainControllerAddress;
                public uint m_domainControllerAddressType;
                public Guid m_domainGuid;
                public string m_domainName;
                public string m_dnsForestName;
                public uint m_flags;
                public string m_dcSiteName;
                public string m_clientSiteName;
            }

            /// <summary>
            /// An IP version 4 socket.
            /// </summary>
            public struct SockAddrIn
            {
                /// <summary>
                /// The field sizes and order must match the native layout expected by
                /// DsAddressToSiteNames.
                /// </summary>
                public Int32 m_family;
                public Int32 m_port;
                public byte m_addr0;
                public byte m_addr1;
                public byte m_addr2;
                public byte m_addr3;
                public Int32 m_nothing;
            }

            /// <summary>
            /// An IP version 6 socket.
            /// </summary>
            public struct SockAddrIn6
            {
                public Int32 m_family;
                public Int32 m_port;
                public Int32 m_flowInfo;
                public byte m_addr0;
                public byte m_addr1;
                public byte m_addr2;
                public byte m_addr3;
                public byte m_addr4;
                public byte m_addr5;
                public byte m_addr6;
                public byte m_addr7;
                public byte m_addr8;
                public byte m_addr9;
                public byte m_addr10;
                public byte m_addr11;
                public byte m_addr12;
                public byte m_addr13;
                public byte m_addr14;
                public byte m_addr15;
                public Int32 m_scopeID;
            }

            /// <summary>
            /// The managed socket address data structure.
            /// </summary>
            public struct SocketAddress
            {
                public IntPtr m_sockAddr;
                public Int32 m_sockAddrLength;
            }
            #endregion

            #region Native Functions

            /// <summary>
            /// Frees a buffer allocated by the network management functions.
            /// </summary>
            /// <param name="buffer">The pointer to the memory to free</param>
            /// <returns>A value indicating success or failure of the deallocation.</returns>
            [DllImport("netapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int NetApiBufferFree(IntPtr buffer);

            /// <summary>
            /// Gets the current domain controller.
            /// </summary>
            /// <param name="computerName">The name of the computer that checks the Domain controller. Optionally, The remote Name. Can be NULL.</param>
            /// <param name="domainName">The name of the domain whose controller should be found. Can be NULL.</param>
            /// <param name="domainGuid">The GUID of the domain to find. If this parameter is specified, the domain name parameter is ignored.</param>
            /// <param name="siteName">The name of the site in the specified domain on which to find a remote domain controller. If this parameter is NULL, the function returns the closest domain controller on any site.</param>
            /// <param name="flags">A set-bit map of DC_* constant flags that indicate what kind of domain controller is returned.</param>
            /// <param name="domainControllerInfo">The domain controller information as a native pointer.</param>
            /// <returns>A value representing success or failure of the call to get the domain controller.</returns>
            [DllImport("Netapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int DsGetDcName(
                string computerName,
                string domainName,
                IntPtr domainGuid,
                string siteName,
                int flags,
                out IntPtr domainControllerInfo);

            /// <summary>
            /// Gets the active directory site name.
            /// </summary>
            /// <param name="computerName">The optional computer whose site name should be resolved.</param>
            /// <param name="siteNameBuffer">The resulting native pointer to the data buffer.</param>
            /// <returns>The status indicating whether the call succeeded or failed.</returns>
            [DllImport("NetApi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int DsGetSiteName(
                string computerName,
                out IntPtr siteNameBuffer);

            /// <summary>
            /// Gets the site names for a set of socket addresses.
            /// </summary>
            /// <param name="computerName">  The DNS or NetBIOS name of the remote server on which the function is to execute. </param>
            /// <param name="entryCount">  The number of SOCKET_ADDRESS structures in socketAddresses </param>
            /// <param name="socketAddresses">  The addresses whose sites should be resolved. </param>
            /// <param name="siteNames"> A pointer to an array of names, one name for each SOCKADDR structure in socketAddresses.</param>
            /// <returns>The status indicating whether the call succeeded or failed. If the function succeeds, the return code is 0.</returns>
            [DllImport("netapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int DsAddressToSiteNames(
                string computerName,
                Int32 entryCount,
                SocketAddress[] socketAddresses,
                out IntPtr siteNames);
            #endregion
        }
    }
}
