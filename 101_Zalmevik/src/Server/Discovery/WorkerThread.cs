/*
 * Performs one discovery worker's whole job inside its constructor, which blocks until the work
 * runs out. It repeatedly takes the next address from the PortSearcher and probes it with a
 * ConnectorDiscoveryJint built from the script and options. It then reorders the address list of
 * any system found and passes the outcome back through AddResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Interface;
using log4net;

namespace Zalmevik.Server.Discovery
{
    public class WorkerThread
    {
        private readonly PortSearcher m_portSearcher;
        private readonly DataEntity m_options;
        private readonly int m_workerId;
        private readonly Logger m_logger;
        private readonly ConnectorDiscoveryJint m_jint;

        public WorkerThread(PortSearcher portSearcher, string script, DataEntity options, int workerId, Logger logger)
        {
            Contract.IsNotNull(portSearcher, "portSearcher");
            Contract.IsNotNullOrWhitespace(script, "script");
            Contract.IsNotNull(logger, "logger");
            m_portSearcher = portSearcher;
            m_options = options;
            m_workerId = workerId;
            m_logger = new Logger(string.Format("WorkerThread {0}", m_workerId), logger);
            DebugFormat("Starting");
            m_jint = new ConnectorDiscoveryJint(script, options, m_logger);
            // StartWorking loops until GetNextIpInfo returns null, so construction returns only
            // after every address has been handed out.
            StartWorking();
        }

        private void StartWorking()
        {
            while (true)
            {
                var stopwatch = Stopwatch.StartNew();

                var ipInfo = m_portSearcher.GetNextIpInfo();
                if (ipInfo == null)
                {
                    DebugFormat("Exiting -- no more work to do");
                    break;
                }

                DebugFormat("Working on {0}", ipInfo);
                try
                {
                    var systemInfo = MiniProbeSystem(ipInfo);
                    if (systemInfo == null)
                        DebugFormat("Processed {0} in {1}: No system found", ipInfo.IpAddress, stopwatch.Elapsed);
                    else
                        DebugFormat("Processed {0} ({1}) in {2}: {3}", ipInfo.IpAddress, systemInfo.Get<DataEntity>("System", null)?.Get("Name") ?? "<none>", stopwatch.Elapsed, new EntityDumper(systemInfo, "Password"));
                    // A null result is still added, so each address probed without an exception
                    // produces one queue entry.
                    m_portSearcher.AddResult(systemInfo);
                }
                catch (Exception e)
                {
                    // A failure on one address is logged and adds nothing, and the loop goes on to
                    // the next address.
                    DebugFormat("Unable to process {0}: {1}", ipInfo.IpAddress, e);
                }
            }
        }

        private DataEntity MiniProbeSystem(IpInfo ipInfo)
        {
            var ipAddress = NetworkUtils.LongToIpAddress(ipInfo.Ip);
            var ipAddressString = ipAddress.ToString();
            // A null from the script means no system, and it is returned unchanged.
            var systemInfo = m_jint.MiniProbeSystem(ipAddress, ipInfo.Credentials);
            if (systemInfo == null)
                return null;

            var entity = systemInfo.Get<DataEntity>("System");
            var list = systemInfo.Get<IEnumerable<object>>("IpAddressList", null);
            if (list != null)
            {
                var addresses = list.Cast<string>().Where(a => a != ipAddressString).ToList();
                addresses.Insert(0, ipAddressString);
                SystemSearcher.SetAddresses(entity, addresses, m_logger);
            }
            else
                SystemSearcher.SetAddresses(entity, new[] { ipAddressString }, m_logger);

            return systemInfo;
        }

        private void DebugFormat(string format, params object[] args)
        {
            m_logger.DebugFormat(format, args);
        }
    }
}
