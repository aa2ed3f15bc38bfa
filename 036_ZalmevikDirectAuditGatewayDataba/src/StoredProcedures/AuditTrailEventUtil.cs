/*
 * Picks the audit store for the local server and returns its active database id, with 0 meaning
 * none was found. The store is chosen first by the longest subnet prefix that contains one of the
 * host's IPv4 addresses. Only if no subnet matches are Enterprise entries compared with the site
 * and forest from GetAuditServerSite, which reads SiteInformationGet and falls back to the
 * Netlogon registry value. Subnet turns address/bits entries into 32-bit masks. Failures surface
 * as System.Exception with the cause's message appended.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.Win32;
using System.Net;
using System.Net.Sockets;
#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditTrailEventUtil
    {
        private const string SITE_REGISTRY_KEY_PATH = @"SYSTEM\CurrentControlSet\Services\Netlogon\Parameters";
        /// <summary>
        /// This character separates site from forest, as in SiteA@ForestB, both in the
        /// SiteInformationGet output and in Enterprise store entries.
        /// </summary>
        private const char SEPARATOR = '@';

        /// <summary>
        /// The database row is used when SiteInformationGet reports exactly one row and the name
        /// has at most one separator. Otherwise the site is read from the registry and the forest
        /// stays empty.
        /// </summary>
        public static void GetAuditServerSite(out string site, out string forest)
        {
            //get site from local database
            site = string.Empty;
            forest = string.Empty;
            try
            {
                SiteInformationGet.Output output = SiteInformationGet.ExecuteNonQuery
                     (SiteInformationGet.OpenContextConnection, new SiteInformationGet.Input());
                if (output.Count == 1)
                {
                    string[] fields = output.SiteAndForest.Split(SEPARATOR);
                    // Split always yields at least one element. SiteA@ForestB gives two fields and
                    // SiteA gives one, while a@b@c gives three and falls through to the registry.
                    if (fields.Length == 2)
                    {
                        site = fields[0];
                        forest = fields[1];
                        return;
                    }
                    else if (fields.Length == 1)
                    {
                        site = fields[0];
                        forest = string.Empty;
                        return;
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                throw new System.Exception(string.Format("Cannot get site information from Audit Server database: {0}", e.Message));
            }
            catch (System.Exception e)
            {
                throw new System.Exception(string.Format("Cannot get site information: {0}", e.Message));
            }

            //get site information from local registry
            try
            {
                using (RegistryKey netlogonKey = Registry.LocalMachine.OpenSubKey(SITE_REGISTRY_KEY_PATH))
                {
                    // A missing DynamicSiteName value yields an empty site through the ??
                    // fallback.
                    site = (string)(netlogonKey.GetValue("DynamicSiteName") ?? string.Empty);
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(string.Format("Cannot get site information from registry: {0}", e.Message));
            }
        }


        /// <summary>
        /// Returns the ActiveDatabaseId of the first AuditStoreListV3 row whose Id equals the store
        /// chosen by GetAssociatedAuditStore, or 0 if no row does.
        /// </summary>
        public static int GetAssociatedAuditStoreDatabase()
        {
            int databaseId = 0;

            //find active database for this audit server
            try
            {
                IEnumerable<AuditStoreListV3.Output> auditStoreOutput = AuditStoreListV3.Execute
                    (AuditStoreListV3.OpenContextConnection, new AuditStoreListV3.Input());
                int auditStoreId = GetAssociatedAuditStore();
                foreach (var item in auditStoreOutput)
                {
                    if (item.Id == auditStoreId)
                    {
                        databaseId = item.ActiveDatabaseId;
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(string.Format("Cannot get active store database ID for audit server: {0}", e.Message));
            }
            return databaseId;
        }

        public static int GetAssociatedAuditStore()
        {
            int bestHostMask = 0;
            IPAddress bestMatchingIp = null;
            int bestStoreId = 0;
            bool storeMatched = false;

            //find associated store based on audit server address
            try
            {
                // An empty host name resolves the local computer's addresses; IPv6 ones are
                // skipped because Subnet handles only IPv4.
                IPAddress[] addresses = Dns.GetHostAddresses(string.Empty);
                IEnumerable<AuditStoreSiteGetAll.Output> auditStoreOutput = AuditStoreSiteGetAll.Execute
                    (AuditStoreSiteGetAll.OpenContextConnection, new AuditStoreSiteGetAll.Input());
                foreach (IPAddress address in addresses)
                {
                    if (address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }
                    foreach (var item in auditStoreOutput)
                    {
                        //find subnet match
                        if (item.Type != SiteType.IpAddress)
                        {
                            // The first row that is not an IpAddress row ends the scan, so only
                            // subnet rows listed before any other type are considered, and the
                            // order of the results matters.
                            break;
                        }
                        // A malformed subnet name throws, and the catch below then aborts the
                        // whole search instead of skipping that row.
                        Subnet subnet = new Subnet(item.Name);
                        int mask = subnet.Contains(address);
                        //keep track of highest subnet match
                        if (mask > bestHostMask)
                        {
                            bestHostMask = mask;
                            bestMatchingIp = address;
                            bestStoreId = item.AuditStoreId;
                            storeMatched = true;
                        }
                    }
                }

                //find enterprise match
                if (!storeMatched)
                {
                    string site;
                    string forest;
                    GetAuditServerSite(out site, out forest);
                    foreach (var item in auditStoreOutput)
                    {
                        // With no known site, the first Enterprise row wins. Otherwise a row
                        // qualifies if its site part is empty or equals the server's site,
                        // ignoring case. Its forest part then decides: an exact forest match ends
                        // the scan, and so does an empty forest part when the server has no
                        // forest. A partial match is kept only while nothing else has matched.
                        if (item.Type == SiteType.Enterprise)
                        {
                            //unconstrained match (at least this one)
                            if (site == string.Empty)
                            {
                                bestStoreId = item.AuditStoreId;
                                storeMatched = true;
                                break;
                            }
                            //site/forest match
                            string[] fields = item.Name.Split(SEPARATOR);
                            // A name without a separator is padded with an empty forest; names
                            // with three or more parts fail the next check and are ignored.
                            if (fields.Length == 1)
                            {
                                fields = new string[] { fields[0], string.Empty };
                            }
                            if (fields.Length <= 2)
                            {
                                // Take site S1 and forest F1. S1 is kept as a fallback, a later
                                // @F1 matches any site with forest F1 and replaces it, and S1@F2
                                // is skipped.
                                if (string.IsNullOrEmpty(fields[0]) ||
                                    fields[0].Equals(site, StringComparison.OrdinalIgnoreCase))
                                {
                                    //specific match if we have any
                                    if (forest == string.Empty)
                                    {
                                        // When the name has no separator, fields[1] is empty, so
                                        // the entry is treated as a site-only match.
                                        if (string.IsNullOrEmpty(fields[1]))
                                        {
                                            bestStoreId = item.AuditStoreId;
                                            storeMatched = true;
                                            break;
                                        }
                                        else
                                        {
                                            if (!storeMatched)
                                            {
                                                bestStoreId = item.AuditStoreId;
                                                storeMatched = true;
                                            }
                                        }
                                    }
                                    else if (string.IsNullOrEmpty(fields[1]))
                                    {
                                        if (!storeMatched)
                                        {
                                            bestStoreId = item.AuditStoreId;
                                            storeMatched = true;
                                        }
                                    }
                                    else if (fields[1].Equals(forest, StringComparison.OrdinalIgnoreCase))
                                    {
                                        bestStoreId = item.AuditStoreId;
                                        storeMatched = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions from the site lookup or subnet parsing arrive already wrapped, so the
                // final message nests each layer's text.
                throw new System.Exception(string.Format("Cannot get active store ID for audit server: {0}", e.Message));
            }

            return bestStoreId;
        }

        private class Subnet
        {
            private IPAddress m_networkIp;
            private long m_network;
            private int m_bitsMasked;
            private long m_mask;

            public static long GetIp(IPAddress address)
            {
                if (address.AddressFamily != AddressFamily.InterNetwork)
                {
                    throw new ArgumentException(string.Format("IP address of type {0} is not supported", address.AddressFamily));
                }

                //Assume that the bytes are in network order
                long ip = 0;
                foreach (byte b in address.GetAddressBytes())
                {
                    ip = (ip << 8) | b;
                }
                return ip;
            }

            /// <summary>
            /// Expects address/bits with bits from 0 to 32; every parse failure is rethrown as one
            /// exception naming the string.
            /// </summary>
            public Subnet(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Subnet string may not be null or empty", "name");
                }

                try
                {
                    string[] networkInfo = name.Split('/');
                    if (networkInfo.Length != 2)
                    {
                        throw new ArgumentException(string.Empty);
                    }

                    IPAddress ip = IPAddress.Parse(networkInfo[0]);
                    int bits = int.Parse(networkInfo[1]);
                    if (bits < 0 || bits > 32)
                    {
                        throw new ArgumentException("Bits masked out of range", "bitsMasked");

                    }
                    m_networkIp = ip;
                    m_bitsMasked = bits;
                    m_mask = 0;
                    // Each pass shifts right and sets bit 31, so /24 gives 0xFFFFFF00 and /0
                    // leaves 0.
                    for (int i = 0; i < m_bitsMasked; i++)
                    {
                        m_mask >>= 1;
                        m_mask |= 0x80000000;
                    }
                    m_network = GetIp(ip) & m_mask;
                }
                catch (System.Exception e)
                {
                    throw new System.Exception(string.Format("Badly formed subnet.  Expected {0} to be in form nn.nn.nn.nn/m {1}", name, e.Message));
                }
            }

            /// <summary>
            /// Returns the prefix length on a match and 0 otherwise, so callers can compare
            /// specificity directly. A /0 network matches every address but still reports 0.
            /// </summary>
            public int Contains(IPAddress address)
            {
                if ((GetIp(address) & m_mask) == m_network)
                {
                    return m_bitsMasked;
                }
                return 0;
            }
        }
    }
}
