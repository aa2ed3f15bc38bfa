/*
 * Works out which audit store, and which of its databases, serves the machine this code runs on.
 * GetAssociatedAuditStore first compares each local IPv4 address with the subnet entries from
 * AuditStoreSiteGetAll and keeps the longest matching prefix. Only when no subnet matches does it
 * fall back to the site entries, using the site and forest from GetAuditServerSite.
 * GetAssociatedAuditStoreDatabase then maps the chosen store id to that store's active database id
 * through AuditStoreListV3, and a result of 0 means nothing matched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;

using Microsoft.Win32;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

using Tables = Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Utility functions to simplify common operations for Audit Trail (AT) 
    /// </summary>
    public class AuditTrailEventUtil
    {
        /// <summary>
        /// Holds one IPv4 subnet in the nn.nn.nn.nn/m form as a network number and a 32-bit mask,
        /// both kept in a long so the top bit stays positive.
        /// </summary>
        private class Subnet
        {
            IPAddress m_networkIp;
            long m_network;
            int m_bitsMasked;
            long m_mask;

            public static long GetIp(IPAddress address)
            {
                if (address.AddressFamily != AddressFamily.InterNetwork)
                {
                    throw new ArgumentException(string.Format("IP address of type {0} is not supported", address.AddressFamily));
                }

                long ip = 0;
                foreach (byte b in address.GetAddressBytes())
                {
                    ip = (ip << 8) | b;
                }

                return ip;
            }

            public Subnet(string name)
            {
                if (String.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Subnet string may not be null or empty", "name");
                }

                try
                {
                    // Exactly one slash is required. The exceptions thrown inside this try only
                    // supply a message, since the catch below rewraps every failure, parse errors
                    // included, as a plain Exception naming the input.
                    string[] parts = name.Split('/');
                    if (parts.Length != 2)
                    {
                        throw new ArgumentException(String.Empty);
                    }

                    IPAddress networkIp = IPAddress.Parse(parts[0]);
                    int bitsMasked = int.Parse(parts[1]);
                    if (bitsMasked < 0 || bitsMasked > 32)
                    {
                        throw new ArgumentException("Bits masked out of range", "bitsMasked");
                    }

                    m_networkIp = networkIp;
                    m_bitsMasked = bitsMasked;
                    m_mask = 0;
                    // Each pass shifts the mask right and sets bit 31, leaving the top m bits set.
                    // For example, /24 gives 0xFFFFFF00 and /0 gives 0.
                    for (int i = 0; i < m_bitsMasked; i++)
                    {
                        m_mask >>= 1;
                        m_mask |= 0x80000000;
                    }

                    m_network = GetIp(networkIp) & m_mask;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Badly formed subnet.  Expected {0} to be in form nn.nn.nn.nn/m {1}", name, ex.Message));
                }
            }

            /// <summary>
            /// Returns the prefix length on a match and 0 otherwise, so callers can prefer longer
            /// prefixes. A /0 entry matches every address yet returns 0, the same as no match.
            /// </summary>
            public int Contains(IPAddress address)
            {
                if ((GetIp(address) & m_mask) == m_network)
                {
                    return m_bitsMasked;
                }
                else
                {
                    return 0;
                }
            }
        }

        private const string SITE_REGISTRY_KEY_PATH = @"SYSTEM\CurrentControlSet\Services\Netlogon\Parameters";
        /// <summary>
        /// Separates the site from the forest in site@forest strings, both in the database value
        /// and in the audit store site names.
        /// </summary>
        private const char SEPARATOR = '@';

        /// <summary>
        /// Takes the site and forest from SiteInformationGet when it returns exactly one row whose
        /// value splits into one or two parts, and a value with no separator gives an empty forest.
        /// Any other database result falls through to the registry, which supplies only the site.
        /// </summary>
        public static void GetAuditServerSite(out string site, out string forest)
        {
            site = string.Empty;
            forest = string.Empty;

            try
            {
                SiteInformationGet.Output output = SiteInformationGet.ExecuteNonQuery("context connection=true", new SiteInformationGet.Input());
                if (output.Count == 1)
                {
                    string[] siteAndDomain = output.SiteAndForest.Split(SEPARATOR);
                    if (siteAndDomain.Length == 2)
                    {
                        site = siteAndDomain[0];
                        forest = siteAndDomain[1];
                        return;
                    }
                    else if (siteAndDomain.Length == 1)
                    {
                        site = siteAndDomain[0];
                        forest = string.Empty;
                        return;
                    }
                }
            }
            catch (SqlException ex)
            {
                // Errors from the database step and the registry step are rethrown as a plain
                // Exception carrying only the original message, so callers cannot catch them as
                // SqlException.
                throw new Exception(string.Format("Cannot get site information from Audit Server database: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Cannot get site information: {0}", ex.Message));
            }

            //If we are here, the database held no usable site information, so read it from the registry.
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SITE_REGISTRY_KEY_PATH))
                {
                    // A missing DynamicSiteName value yields an empty site, and
                    // GetAssociatedAuditStore answers an empty site with the first site entry.
                    site = (string)(key.GetValue("DynamicSiteName") ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Cannot get site information from registry: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Looks up the store chosen by GetAssociatedAuditStore among the stores from
        /// AuditStoreListV3 and returns its ActiveDatabaseId. It returns 0 when no listed store has
        /// that id.
        /// </summary>
        public static int GetAssociatedAuditStoreDatabase()
        {
            int storeDatabaseId = 0;
            try
            {
                IEnumerable<AuditStoreListV3.Output> audit_stores = AuditStoreListV3.Execute("context connection=true", new AuditStoreListV3.Input());

                int associatedStoreId = GetAssociatedAuditStore();
                foreach (var audit_store in audit_stores)
                {
                    if (audit_store.Id == associatedStoreId)
                    {
                        storeDatabaseId = audit_store.ActiveDatabaseId;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Cannot get active store database ID for audit server: {0}", ex.Message)); ;
            }
            return storeDatabaseId;
        }

        public static int GetAssociatedAuditStore()
        {
            int storeId = 0;
            try
            {
                IPAddress bestIpAddress = null;
                int bestNetLength = 0;
                int bestStoreId = 0;
                bool foundMatch = false;

                // An empty host name makes Dns.GetHostAddresses return the local host's addresses,
                // and only the IPv4 ones are compared below.
                IPAddress[] addresses = Dns.GetHostAddresses(string.Empty);
                IEnumerable<AuditStoreSiteGetAll.Output> auditStoreSites = AuditStoreSiteGetAll.Execute("context connection=true", new AuditStoreSiteGetAll.Input());
                foreach (IPAddress address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        foreach (AuditStoreSiteGetAll.Output auditStoreSite in auditStoreSites)
                        {
                            // Because the query renders subnets before site it means that we can break out of the following check
                            // when the first site entry is encountered because no further entries will be subnets.
                            if (auditStoreSite.Type != 1)
                            {
                                break;
                            }

                            Subnet subnet = new Subnet(auditStoreSite.Name);
                            int netLength = subnet.Contains(address);
                            if (netLength > bestNetLength)
                            {
                                bestNetLength = netLength;
                                bestIpAddress = address;
                                bestStoreId = auditStoreSite.AuditStoreId;
                                foundMatch = true;
                            }
                        }
                    }
                }

                if (!foundMatch)
                {
                    //Didn't find a specific subnet that contained this IP, try using AD site
                    string thisComputerSite, thisComputerForest;
                    // Site entries of Type 0 are then compared with this server's own site and
                    // forest. A match that ends with break is final, while one without break only
                    // holds until a better entry appears.
                    GetAuditServerSite(out thisComputerSite, out thisComputerForest);

                    foreach (AuditStoreSiteGetAll.Output auditStoreSite in auditStoreSites)
                    {
                        if (auditStoreSite.Type == 0)
                        {
                            if (thisComputerSite == string.Empty)
                            {
                                // Audit Server is joined to workgroup, use first audit store
                                bestStoreId = auditStoreSite.AuditStoreId;
                                foundMatch = true;
                                break;
                            }
                            else
                            {

                                string[] siteAndForest = auditStoreSite.Name.Split(SEPARATOR);
                                // Names with more than one separator are skipped. An empty site
                                // part matches every site, and a missing forest part counts as an
                                // empty forest.
                                if (siteAndForest.Length <= 2)
                                {
                                    string storeForest = siteAndForest.Length == 2 ? siteAndForest[1] : string.Empty;
                                    if (String.IsNullOrEmpty(siteAndForest[0]) || siteAndForest[0].Equals(thisComputerSite, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // When this server has no forest, a store with no forest
                                        // is taken at once. The first site match that has a forest
                                        // is kept only until such a store turns up, so with
                                        // entries S@F then S, the store of S is returned.
                                        if (thisComputerForest == string.Empty)
                                        {
                                            if (String.IsNullOrEmpty(storeForest))
                                            {
                                                bestStoreId = auditStoreSite.AuditStoreId;
                                                foundMatch = true;
                                                break;
                                            }
                                            else if (!foundMatch)
                                            {
                                                bestStoreId = auditStoreSite.AuditStoreId;
                                                foundMatch = true;
                                            }
                                        }
                                        else
                                        {
                                            // When this server has a forest, a store with the same
                                            // forest, compared without case, is taken at once. A
                                            // store with no forest is kept as a fallback only if
                                            // nothing matched earlier, and a store with a
                                            // different forest is ignored.
                                            if (String.IsNullOrEmpty(storeForest))
                                            {
                                                if (!foundMatch)
                                                {
                                                    bestStoreId = auditStoreSite.AuditStoreId;
                                                    foundMatch = true;
                                                }
                                            }
                                            else if (storeForest.Equals(thisComputerForest, StringComparison.OrdinalIgnoreCase))
                                            {
                                                bestStoreId = auditStoreSite.AuditStoreId;
                                                foundMatch = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // bestStoreId stays 0 when neither subnets nor sites matched, which
                // GetAssociatedAuditStoreDatabase turns into a database id of 0.
                storeId = bestStoreId;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Cannot get active store ID for audit server: {0}", ex.Message)); ;
            }
            return storeId;
        }

    }
}
