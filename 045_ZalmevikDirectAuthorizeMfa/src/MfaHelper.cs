/*
 * Finds connector objects published in Active Directory and turns them into Connector instances
 * for the agent. A search filter built from branded keyword strings, with the zalmevik or jalnetra
 * prefix chosen by GetConnectorType, selects Scp objects named "proxy" that have HTTPS, IWA and
 * web proxy enabled, optionally narrowed to one tenant by id or URL. Each match is read by
 * GetConnector, dropped by CheckConnectorValid if it has no tenant Uri, and may then be rejected
 * as a group when the connectors span more than one tenant. The public entry points differ only in
 * how the forest is opened, whether the tenant check applies and whether errors are rethrown or
 * turned into null.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class MfaHelper
    {
        /// <summary>
        /// Each key holds {0} for the branding prefix, so one format serves both brands; e.g. with
        /// Jalnetra "{0}.core.cloudurl" becomes "jalnetra.core.cloudurl".
        /// </summary>
        private const string URL_KEY = "{0}.core.cloudurl";
        private const string TENANT_ID_KEY = "{0}.mobile.proxySysId";
        private const string IWA_ENABLE_KEY = "{0}.core.iwa.enabled";
        private const string IWA_HOSTNAME_KEY = "{0}.core.iwa.hostname";
        private const string IWA_PORT_KEY = "{0}.core.iwa.httpport";
        private const string IWA_SECURE_PORT_KEY = "{0}.core.iwa.httpsport";
        private const string IWA_HTTPS_KEY = "{0}.core.iwa.usehttps";
        private const string PROXY_KEY = "{0}.core.webproxy";
        private const string PROXY_ENABLE_KEY = "{0}.core.webproxyenabled";
        private const string SITE_KEY = "{0}.mobile.proxysite";
        /// <summary>
        /// Separates host from port in the web proxy value and in the FQDN read from the proxy URI.
        /// </summary>
        private const string FQDN_END = ":";

        /// <summary>
        /// Both values are matched case-insensitively against AgentSettings.ConnectorBranding and
        /// substituted for {0} in every keyword lookup and filter.
        /// </summary>
        private const string KEY_PREFIX_ZALMEVIK = "zalmevik";
        private const string KEY_PREFIX_JALNETRA = "jalnetra";

        /// <summary>
        /// Rejects null connectors, which GetConnector returns when reading fails before
        /// construction, and connectors without a tenant Uri, which is the case when the cloud URL
        /// keyword is missing, empty or fails to parse.
        /// </summary>
        private static bool CheckConnectorValid(Connector conn)
        {
            if (conn == null)
                return false;

            if (conn.Tenant == null)
                return false;

            return true;
        }

        /// <summary>
        /// Runs the filter against the forest, converts each hit with the supplied factory and
        /// keeps only valid connectors, so the result is never null but may be empty.
        /// </summary>
        private static List<Connector> GetConnectors(SearchFilter filter, ConnectorType connectorType, ADForest forest, Func<DirectoryObject, ConnectorType, Connector> getConnector)
        {
            var connectors = new List<Connector>();

            foreach (var obj in forest.Find(filter, true, Zalmevik.Garratia.DirectoryServices.AttributeType.Keywords))
            {
                Connector connector = getConnector(obj, connectorType);
                if (CheckConnectorValid(connector))
                {
                    connectors.Add(connector);
                }
            }

            return connectors;
        }

        /// <summary>
        /// Connector type based on if agent machine is zone-joined. 
        /// Com/PAM/teh-zoneless agent could be jalnetra based but not zoned at time of installation
        /// </summary>
        public static ConnectorType GetConnectorType()
        {
            // A missing computer SCP in the agent settings is what marks the machine as zoneless.
            return GetConnectorType(AgentSettings.ComputerScp == null);
        }

        /// <summary>
        /// Connector type based on isZoneless and branding from setting
        /// </summary>
        public static ConnectorType GetConnectorType(bool isZoneless)
        {
            Log.Verbose("Get connector type, isZoneless: {0}", isZoneless);
            ConnectorType type = ConnectorType.Zalmevik;

            // Zoned agents are always Zalmevik. For zoneless agents an empty or unknown branding
            // also falls back to Zalmevik.
            if (isZoneless)
            {
                String brand = AgentSettings.ConnectorBranding;

                if (!String.IsNullOrEmpty(brand))
                {
                    if (brand.Equals(KEY_PREFIX_ZALMEVIK, StringComparison.OrdinalIgnoreCase))
                    {
                        type = ConnectorType.Zalmevik;
                    }
                    else if (brand.Equals(KEY_PREFIX_JALNETRA, StringComparison.OrdinalIgnoreCase))
                    {
                        type = ConnectorType.Jalnetra;
                    }
                    else
                    {
                        Log.Warning("Invalid connector branding: {0}. Setting is ignored.", brand);
                    }
                }
            }

            Log.Verbose("Get connector type: {0}", type);
            return type;
        }

        /// <summary>
        /// Lists the distinct tenants that advertise connectors in the forest; there is no tenant
        /// filter, and the mixed-tenant check is off so every tenant is reported.
        /// </summary>
        public static List<TenantInfo> GetTenant(ConnectorType connectorType, string server = null)
        {
            using (var forest = ADForest.CreateInstance(server))
            {
                forest.Connect();
                // No tenant is passed, so the search is narrowed only if
                // AgentSettings.TenantUrlOveride is set; errors are swallowed and surface as a
                // null list.
                var connectors = LoadConnectors(null, connectorType, (filter, type, getConnector) => { return GetConnectors(filter, type, forest, getConnector); }, false, false);
                // Distinct works here because anonymous types compare by the values of all their
                // properties, so two connectors of the same tenant collapse into one entry.
                var tenants = connectors?.Select(c => new { c.TenantId, c.Tenant })?.Distinct().ToList();
                if (tenants != null)
                {
                    var tenantInfos = new List<TenantInfo>();
                    foreach (var tenant in tenants)
                    {
                        tenantInfos.Add(new TenantInfo
                        {
                            Id = tenant.TenantId,
                            Url = tenant.Tenant
                        });
                    }
                    return tenantInfos;
                }
                // Reached only when the connector search failed and returned null; an empty result
                // yields an empty list instead.
                return null;
            }
        }

        /// <summary>
        /// Uses a forest the caller has already opened and does not dispose it, and unlike
        /// GetTenant it rethrows search errors.
        /// </summary>
        public static List<Connector> LoadAllConnectors(ADForest forest, ConnectorType connectorType)
        {
            return LoadConnectors(null, connectorType,
                (filter, type, getConnector) =>
                {
                    return GetConnectors(filter, type, forest, getConnector);
                },
                false, true);
        }
        /// <summary>
        /// Load all connectors pushed by the tenant at all site in the same forest
        /// </summary>
        /// <param name="tenant">Tenant info</param>
        /// <param name="connectorType">Connector type</param>
        /// <param name="server">LDAP server, can be null</param>
        /// <param name="throwException">Should throw exception if any error occurs or not</param>
        /// <returns>Connector list</returns>
        public static List<Connector> LoadConnectors(Tenant tenant, ConnectorType connectorType, string server = null, bool throwException = false)
        {
            // Two catch levels are involved: the inner LoadConnectors logs and rethrows only when
            // throwException is set, so this handler mainly sees failures in creating or
            // connecting the forest.
            try
            {
                using (var forest = ADForest.CreateInstance(server))
                {
                    forest.Connect();

                    return LoadConnectors(tenant, connectorType, (filter, type, getConnector) => { return GetConnectors(filter, type, forest, getConnector); }, true, throwException);
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to find connectors in forest {0}: {1}", Utilities.NoneIfNullOrEmpty(server), e);

                if (throwException)
                    throw;
            }

            // Null means failure with throwException false; a mixed-tenant result from the inner
            // call is also returned as null.
            return null;
        }

        /// <summary>
        /// Load connectors and wrap each in a connector status
        /// </summary>
        /// <param name="tenant">Tenant info</param>
        /// <param name="connectorType">Connector type</param>
        /// <param name="server">LDAP server, can be null</param>
        /// <param name="throwException">Should throw exception if any error occurs or not</param>
        /// <returns>Connector status list</returns>
        public static List<ConnectorStatus> LoadConnectorStatus(Tenant tenant, ConnectorType connectorType, string server = null, bool throwException = false)
        {
            // A null result from LoadConnectors, whether from an error or mixed tenants, becomes
            // an empty list here, so callers cannot tell that case from no connectors found.
            var connectors = LoadConnectors(tenant, connectorType, server, throwException);
            var list = new List<ConnectorStatus>();
            if (connectors != null)
            {
                foreach (var conn in connectors)
                {
                    // Each status wraps a Clone of the connector rather than the loaded instance.
                    list.Add(new ConnectorStatus((Connector)conn.Clone()));
                }
            }

            return list;
        }

        /// <summary>
        /// Load all connectors pushed by the tenant at all site in the same forest
        /// </summary>
        /// <param name="tenant">Tenant info</param>
        /// <param name="connectorType">Connector type</param>
        /// <param name="getConnectors">The function to get connectors from forest.</param>
        /// <param name="throwException">Should throw exception if any error occurs or not</param>
        /// <returns>Connector list</returns>        
        public static List<Connector> LoadConnectors(Tenant tenant, ConnectorType connectorType, 
            Func<SearchFilter, ConnectorType, Func<DirectoryObject, ConnectorType, Connector>, List<Connector>> getConnectors, 
            bool throwException = false)
        {
            //filterTenant is true here. No connectors are returned if they belong to different tenants.
            return LoadConnectors(tenant, connectorType, getConnectors, true, throwException);
        }

        /// <summary>
        /// The keyword format takes the branding prefix as {0}, e.g. "{0}.core.iwa.enabled:True"
        /// becomes "jalnetra.core.iwa.enabled:True".
        /// </summary>
        private static SearchFilter GetConnectorKeywordFilter(string valueFormat, ConnectorType connectorType)
        {
            // Any type other than Jalnetra falls back to the zalmevik prefix.
            string keywordPrefixValue = connectorType == ConnectorType.Jalnetra ? KEY_PREFIX_JALNETRA : KEY_PREFIX_ZALMEVIK;
            return SearchFilter.Contains(
                Zalmevik.Garratia.DirectoryServices.AttributeType.Keywords,
                Zalmevik.Garratia.SafeFormat.Format(valueFormat, keywordPrefixValue));
        }

        private static List<Connector> LoadConnectors(Tenant tenant, ConnectorType connectorType,
            Func<SearchFilter, ConnectorType, Func<DirectoryObject, ConnectorType, Connector>, List<Connector>> getConnectors,
            bool filterTenant,
            bool throwException)
        {
            IDirectoryObjectCollection colSCP = null;
            try
            {
                string url = !string.IsNullOrEmpty(AgentSettings.TenantUrlOveride) ? AgentSettings.TenantUrlOveride :
                             (tenant != null && tenant.Url != null ? $"{ tenant.Url.Scheme }{Uri.SchemeDelimiter }{tenant.Url.Host}:{tenant.Url.Port}/" : null);
                // An empty id means the id clause below is skipped and the URL, if any, is used
                // instead.
                string id = tenant != null ? tenant.Id : string.Empty;

                // Each enabled flag is formatted twice: first into "{0}.core.iwa.usehttps:True",
                // then the prefix fills {0}, giving e.g. "zalmevik.core.iwa.usehttps:True" as the
                // keyword to match.
                SearchFilter filter = SearchFilter.And(
                                                        SearchFilter.IsClass(Zalmevik.Garratia.DirectoryServices.ClassType.Scp),
                                                        SearchFilter.EqualityMatch(Zalmevik.Garratia.DirectoryServices.AttributeType.CommonName, "proxy"),
                                                        GetConnectorKeywordFilter(Zalmevik.Garratia.SafeFormat.Format("{0}:True", IWA_HTTPS_KEY), connectorType),
                                                        GetConnectorKeywordFilter(Zalmevik.Garratia.SafeFormat.Format("{0}:True", IWA_ENABLE_KEY), connectorType),
                                                        GetConnectorKeywordFilter(Zalmevik.Garratia.SafeFormat.Format("{0}:True", PROXY_ENABLE_KEY), connectorType)
                                                        );

                // Tenant id takes priority over URL; with neither, every matching connector in the
                // forest is returned.
                if (!string.IsNullOrEmpty(id))
                {
                    filter = SearchFilter.And(
                                                filter,
                                                GetConnectorKeywordFilter(Zalmevik.Garratia.SafeFormat.Format("{0}:{1}", TENANT_ID_KEY, id), connectorType)
                                              );
                }
                else if (!string.IsNullOrEmpty(url))
                {
                    filter = SearchFilter.And(
                                                filter,
                                                GetConnectorKeywordFilter(Zalmevik.Garratia.SafeFormat.Format("{0}:{1}", URL_KEY, url), connectorType)
                                            );
                }

                // GetConnector is passed as the factory, so each hit is read and starts its own
                // resolve before this call returns.
                var connectors = getConnectors(filter, connectorType, GetConnector);
                // Comes after GetConnector has called BeginResolve on every connector, and hands
                // them over with the configured DNS timeout.
                ConnectorHelper.DnsResolveWaitAll(connectors, AgentSettings.DNSResovleTimeout);

                // With filterTenant set, the whole result is rejected unless every connector
                // carries the first connector's TenantId, compared case-insensitively; e.g. ids
                // "A1" and "a1" pass, "A1" and "B2" give null.
                if (filterTenant && connectors != null && connectors.Count() > 0)
                {
                    var tenantId = connectors.First().TenantId;
                    if (connectors.All(x => x.TenantId.Equals(tenantId, StringComparison.OrdinalIgnoreCase)))
                    {
                        return connectors;
                    }
                    return null;
                }
                else
                {
                    return connectors;
                }
            }
            catch (Exception e)
            {
                // Errors are logged at verbose level and, unless throwException is set, end in the
                // null return below.
                Log.Verbose("Failed to find connectors in local forest: {0}", e);

                if (throwException)
                    throw;
            }
            finally
            {
                if (colSCP != null)
                {
                    foreach (var scp in colSCP)
                    {
                        if (scp != null)
                            scp.Dispose();
                    }
                    colSCP.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the filter builder this uses String.Format, filling only {0} with the branding
        /// prefix, then reads that keyword's value from the object's Keywords attribute.
        /// </summary>
        private static string GetConnectorKeywordValue(DirectoryObject obj, string keywordForamt, ConnectorType connectorType)
        {
            string keywordPrefixValue = connectorType == ConnectorType.Jalnetra ? KEY_PREFIX_JALNETRA : KEY_PREFIX_ZALMEVIK;
            return AuthorizationStore.GetKeywordValue(obj, Zalmevik.Garratia.DirectoryServices.AttributeType.Keywords, String.Format(keywordForamt, keywordPrefixValue));
        }

        /// <summary>
        /// A connector that throws part-way is still returned with whatever fields were set before
        /// the failure; a bad cloud URL makes new Uri throw before Tenant is set, so
        /// CheckConnectorValid later drops it.
        /// </summary>
        private static Connector GetConnector(DirectoryObject obj, ConnectorType connectorType)
        {
            Connector conn = null;
            try
            {
                string tenantFqdn = GetConnectorFqdn(obj, connectorType);

                conn = new Connector(obj.ObjectGuid);

                string url = GetConnectorKeywordValue(obj, URL_KEY, connectorType);
                conn.Tenant = String.IsNullOrEmpty(url) ? null : new Uri(url);

                conn.TenantId = GetConnectorKeywordValue(obj, TENANT_ID_KEY, connectorType);

                // The search filter only matches objects whose IWA, HTTPS and web proxy keywords
                // are True, so these flags are set without reading them.
                conn.IsIwaEnabled = true;


                //Use the connector FQDN if found, otherwise the IWA host name keyword
                conn.IwaHostName = !String.IsNullOrEmpty(tenantFqdn) ? tenantFqdn : GetConnectorKeywordValue(obj, IWA_HOSTNAME_KEY, connectorType);

                // A missing or non-numeric port leaves the field at 0 because TryParse writes 0 on
                // failure.
                UInt32.TryParse(GetConnectorKeywordValue(obj, IWA_PORT_KEY, connectorType), out conn.Port);
                UInt32.TryParse(GetConnectorKeywordValue(obj, IWA_SECURE_PORT_KEY, connectorType), out conn.SecurePort);
                conn.IsHttpsEnabled = true;

                string proxy = GetConnectorKeywordValue(obj, PROXY_KEY, connectorType);
                int defautlPort = 8080;
                if (!String.IsNullOrEmpty(proxy))
                {
                    // The proxy port is taken only when the value splits into exactly two
                    // non-empty parts and the second is an integer; "host:3128" gives 3128, while
                    // "host" or "host:abc" keeps 8080.
                    string[] arrayString = proxy.Split(new string[] { FQDN_END }, StringSplitOptions.RemoveEmptyEntries);

                    if (arrayString.Length == 2)
                    {
                        int parsePort;
                        if (int.TryParse(arrayString[1], out parsePort))
                        {
                            defautlPort = parsePort;
                        }
                    }
                }
                // With a known FQDN the proxy becomes FQDN plus port, e.g. "node.corp:3128";
                // otherwise the raw keyword value is used, which may be null or empty.
                conn.WebProxy = !String.IsNullOrEmpty(tenantFqdn) ? string.Format("{0}{1}{2}", tenantFqdn, FQDN_END, defautlPort) : proxy;

                conn.IsProxyEnable = true;

                conn.Site = GetConnectorKeywordValue(obj, SITE_KEY, connectorType);

                // Resolution is started here and awaited later by DnsResolveWaitAll in
                // LoadConnectors.
                conn.BeginResolve();
            }
            catch (Exception e)
            {
                Log.Error("Failed to load connector at {0} : {1}", obj.DN, e);
            }
            return conn;
        }

        /// <summary>
        /// Get connector FQDN
        /// 1. From dnsHostName attribute of parent
        /// 2. From mobile.proxyUri
        /// </summary>
        private static string GetConnectorFqdn(DirectoryObject scp, ConnectorType connectorType)
        {
            string fqdn = null;
            // The parent, the connector's computer object, is disposed when this block ends; its
            // dnsHostName is used as stored, without lower-casing.
            using (DirectoryObject parent = scp.Parent)
            {
                if (parent != null && parent.Properties.ContainsKey(Zalmevik.Garratia.DirectoryServices.AttributeType.DnsHostName))
                {
                    fqdn = (string)parent.Properties[Zalmevik.Garratia.DirectoryServices.AttributeType.DnsHostName];
                    Log.Verbose("Get connector fqdn from dnsHostName: {0}", fqdn);
                }
                else
                {
                    Log.Error("Missing connector computer object: {0}", scp.DN);
                }
            }

            if (String.IsNullOrEmpty(fqdn))
            {
                // Fallback when the parent is missing or has no dnsHostName.
                string uri = GetConnectorKeywordValue(scp, "{0}.mobile.proxyUri", connectorType);

                if (!String.IsNullOrEmpty(uri))
                {
                    string tempFqdn = String.Empty;
                    string[] arrayString = uri.Split(new string[] { "://" }, StringSplitOptions.None);

                    if (arrayString.Length == 1)
                    {
                        tempFqdn = arrayString[0];
                    }
                    else if (arrayString.Length > 1)
                    {
                        tempFqdn = arrayString[1];
                    }

                    int portIndex = tempFqdn.IndexOf(FQDN_END);

                    // A colon at index 0 is not treated as a port separator, so the text is kept
                    // whole; otherwise "Node.Corp:8443" is cut to "Node.Corp" and lowered to
                    // "node.corp".
                    if (portIndex > 0)
                    {
                        tempFqdn = tempFqdn.Substring(0, portIndex);
                    }

                    //Always lower case FQDN
                    fqdn = tempFqdn.ToLower();
                    Log.Verbose("Get connector fqdn from mobile proxy uri: {0}", fqdn);
                }
            }

            // Null when neither source gives a value, in which case GetConnector uses the IWA host
            // name keyword and the raw proxy value.
            return fqdn;
        }
    }
}
