/*
 * Turns a discovery bucket into a lazy stream of system entities. FindAll picks an AD or port-scan
 * searcher from the bucket's DiscoveryType and initializes it with the bucket and a logger that
 * writes into the supplied log list. It then yields each system the searcher returns, adding a
 * lowercase canonical name when a domain name is present. SetAddresses is a separate static helper
 * that records a system's IPv4 addresses.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Server.Common;
using Zalmevik.Server.Common.Discovery;
using Zalmevik.Server.Interface;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using LoggingLevel = Zalmevik.Garratia.LoggingLevel;
using System;
using System.Collections.Generic;

namespace Zalmevik.Server.Discovery
{
    public class SystemSearcher
    {
        public SystemSearcher(DiscoveryBucket bucket, List<LogEntry> logEntries)
        {
            // A bucket with no Options gets Debug-level logging.
            LoggingLevel level = (bucket.Options?.Get(DiscoveryOption.VerboseLoggingEnabled, false) ?? false) ? LoggingLevel.Verbose : LoggingLevel.Debug;
            m_logger = new Logger("SystemSearcher", level, logEntries);
            m_bucket = bucket;
        }

        #region public methods

        /// <summary>
        /// This is an iterator: nothing below runs, not even the DiscoveryType check, until the
        /// caller starts enumerating. An unknown type therefore throws on the first MoveNext rather
        /// than here.
        /// </summary>
        public IEnumerable<DataEntity> FindAll()
        {
            DebugFormat("FindAll: starting");

            ISystemSearcher searcher;

            switch (m_bucket.DiscoveryType)
            {
                case "AD":
                    searcher = new AdSearcher();
                    break;

                case "PortScan":
                    searcher = new PortSearcher();
                    break;

                default:
                    throw new Exception($"Invalid source: '{FormatUtils.NoneIfNull(m_bucket.DiscoveryType)}'");
            }

            searcher.Initialize(m_bucket, m_logger);

            while (true)
            {
                DataEntity data = null;
                // Any exception from the searcher or from normalizing ends the enumeration after a
                // warning, so the caller sees a shorter result instead of an error.
                try
                {
                    data = searcher.Next();
                    if (data == null)
                    {
                        DebugFormat("nextSystem: no more systems");
                        break;
                    }

                    // normalize the domain name
                    string domainName = data.Get(ComputerFields.DomainName);
                    if (!string.IsNullOrEmpty(domainName))
                    {
                        data.Set(ComputerFields.CanonicalName,
                                new DistinguishedName(domainName).ToCanonicalName().ToLowerInvariant());
                    }

                    DebugFormat("nextSystem: returning system {0}", new EntityDumper(data, new string[] { "Password" }));
                }
                catch (Exception e)
                {
                    WarnFormat("A problem occurred while searching for systems: {0}", e.Message);
                    DebugFormat("FindAll: connectorNextSystem threw exception: {0}", e);
                    break;
                }

                // Kept outside the try because C# does not allow yield return inside a try block
                // that has a catch clause.
                yield return data;
            }
        }

        /// <summary>
        /// Set the supplied IP addresses on the system record.
        /// </summary>
        /// <param name="system">the system to set addresses on</param>
        /// <param name="addresses">the list of IP addresses to add</param>
        public static void SetAddresses(DataEntity system, IList<string> addresses, Logger logger)
        {
            if (addresses == null || addresses.Count == 0)
            {
                logger.DebugFormat("No network addresses available");
                return;
            }

            // Converted IPv4 values collect here, and the list is stored even if it ends up empty.
            var addressListAsLong = new List<long>();
            bool assignedPrimaryIP = false;
            foreach (var address in addresses)
            {
                try
                {
                    var ip = System.Net.IPAddress.Parse(address);
                    if (ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        logger.DebugFormat("Network address is not IPv4");
                        continue;
                    }

                    if (!assignedPrimaryIP)
                    {
                        assignedPrimaryIP = true;
                        system.Set(ComputerFields.NetworkAddress, address);
                    }

                    long ipToLong = NetworkUtils.IpAddressToLong(ip);
                    logger.DebugFormat("IPv4 address is {0} (0x{1:x} == {2})",
                            address, ipToLong, ipToLong);

                    addressListAsLong.Add(ipToLong);
                }
                catch (Exception e)
                {
                    // Unparsable strings are logged and skipped. If conversion throws after the
                    // primary was set, that address stays primary but is left out of the list.
                    logger.DebugFormat("Exception in setting network addresses: {0}", e);
                    continue;
                }
            }

            // Replaces any earlier list, and is reached only when at least one address string was
            // given.
            system.Set(ComputerFields.AllNetworkAddresses, addressListAsLong);
        }
        #endregion

        #region Debug helpers
        private void WarnFormat(string format, params object[] args)
        {
            m_logger.WarnFormat(format, args);
        }

        private void DebugFormat(string format, params object[] args)
        {
            m_logger.DebugFormat(format, args);
        }
        #endregion

        #region Internal variables

        private readonly DiscoveryBucket m_bucket;

        private readonly Logger m_logger;
        #endregion
    }
}
