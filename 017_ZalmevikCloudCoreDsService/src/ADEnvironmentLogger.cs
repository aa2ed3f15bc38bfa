/*
 * Writes a debug snapshot of the machine's Active Directory environment to the "ADEnvironmentInfo"
 * log. LogEnvironmentInfo first logs the computer's domain name, then checks the cancellation
 * token, then hands off to LogActiveDirectoryInfo. That method reads the cached topology from
 * ADTopologyFinder.CurrentEnvironmentInfo and walks forests, trusts, sites, links, domains and
 * controllers into one indented StringBuilder report, emitted as a single debug entry. Failures
 * are contained at several levels so that logging never escapes to the caller.
 */
using System;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Threading;
using System.Text;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// This class is responsible for logging AD environment information useful for debuging network issues.
    /// The information include, but not limited to: network adapter informatin, machine IP, public ip, AD forest/domain/site/DC information;
    /// Currently this class logs information for the following areas:
    ///   1. Active Directory forest/domain/site/DC discovery information
    /// </summary>
    internal class ADEnvironmentLogger
    {
        /// <summary>
        /// The logger name lets log4net configuration route or silence this diagnostic output on
        /// its own, apart from the service's other loggers.
        /// </summary>
        private static readonly ILog s_logger = LogManager.GetLogger("ADEnvironmentInfo");

        /// <summary>
        /// The token is checked only between the domain-name step and the Active Directory walk, so
        /// a cancellation after that check does not stop the report from being built.
        /// </summary>
        internal static void LogEnvironmentInfo(CancellationToken token)
        {
            try
            {
                // Wrapping the domain lookup means a failure there becomes a warning, and the
                // Active Directory report below still runs.
                LogIgnoreException(s_logger, (log) =>
                {
                    log.DebugFormat("Computer domain: {0}", IPGlobalProperties.GetIPGlobalProperties().DomainName);
                }, "computer domain");

                // A cancelled token throws OperationCanceledException here, which the catch below
                // records as an error rather than letting it reach the caller.
                token.ThrowIfCancellationRequested();
                
                LogActiveDirectoryInfo(s_logger, token);
            }
            catch (Exception e)
            {
                // This catches anything not already contained by LogIgnoreException or
                // LogActiveDirectoryInfo, such as the cancellation thrown above.
                s_logger.ErrorFormat("Error when logging environment information: {0}", e);
            }
        }

        #region Snapshooting Helpers

        /// <summary>
        /// Runs one logging action and turns any exception into a warning whose text names the
        /// step, e.g. "Failed to log computer domain".
        /// </summary>
        private static void LogIgnoreException(ILog logger, Action<ILog> logAction, string warningMessage)
        {
            try
            {
                logAction(logger);
            }
            catch (Exception e)
            {
                logger.Warn($"Failed to log {warningMessage}", e);
            }
        }

        /// <summary>
        /// Each indent level is two spaces, so indent 3 prefixes six spaces before the line.
        /// </summary>
        private static void Log(StringBuilder builder, int indent, string log)
        {
            builder.Append(new string(' ', indent * 2));
            builder.AppendLine(log);
        }

        /// <summary>
        /// Same layout as the plain overload, but the text is produced by String.Format from the
        /// format and its arguments first.
        /// </summary>
        private static void Log(StringBuilder builder, int indent, string format, params object[] args)
        {
            builder.Append(new string(' ', indent * 2));
            builder.AppendLine(String.Format(format, args));
        }

        #endregion 

        #region ActiveDirectory Logging

        /// <summary>
        /// Builds the whole report in memory and logs it once at the end, so the lines of one
        /// snapshot stay together in the log.
        /// </summary>
        private static void LogActiveDirectoryInfo(ILog logger, CancellationToken token)
        {
            int indent = 0;
            StringBuilder builder = new StringBuilder();

            Log(builder, indent, "Active Directory Information:");
            Log(builder, indent, "================");

            // If discovery has not yet filled the cache, this value is null and only the header, a
            // notice and the footer are logged.
            EnvironmentInfo currentEnvironmentInfo = ADTopologyFinder.CurrentEnvironmentInfo;
            if (currentEnvironmentInfo == null)
            {
                Log(builder, indent, "EnvironmentInfo not available yet.");
            }
            else
            {
                // A failure partway through the walk records only the exception message, but every
                // line built before it is still logged.
                try
                {
                    Log(builder, indent, "Current forest: {0}", currentEnvironmentInfo.CurrentForest);
                    Log(builder, indent, "Current domain: {0}", currentEnvironmentInfo.CurrentDomain);
                    Log(builder, indent, "Current site: {0}", currentEnvironmentInfo.CurrentSite);
                    Log(builder, indent, "Time spent for discovery: {0} ms", currentEnvironmentInfo.MsSpentForDiscovery);
                    Log(builder, indent, "Forests:");
                    // Each nested list raises indent before its items and lowers it after, so
                    // every increment here is matched by a decrement before the next sibling
                    // heading.
                    indent++;

                    foreach (ForestInfo forest in currentEnvironmentInfo.Forests)
                    {
                        Log(builder, indent, "Forest name: {0}", forest.Name);
                        Log(builder, indent, "Forest mode: {0}", forest.ForestMode);

                        List<TrustInfo> forestTrusts = forest.ForestTrusts;
                        Log(builder, indent, "Trusts:");
                        indent++;
                        foreach (TrustInfo trust in forestTrusts)
                        {
                            Log(builder, indent, "Trust: {0} <-> {1}, {2}, {3}", trust.SourceName, trust.TargetName, trust.TrustDirection, trust.TrustType);
                        }
                        indent--;

                        Log(builder, indent, "Sites:");
                        indent++;
                        foreach (SiteInfo site in forest.Sites)
                        {
                            Log(builder, indent, "Site Name: {0}", site.Name);
                            Log(builder, indent, "Options: {0}", site.Options);

                            Log(builder, indent, "BridgeheadServers:");
                            indent++;
                            foreach (BridgeheadServerInfo bridgeheadServer in site.BridgeheadServers)
                            {
                                Log(builder, indent, "BridgeheadServer: {0}, {1}", bridgeheadServer.Name, bridgeheadServer.IPAddress);
                            }
                            indent--;

                            Log(builder, indent, "Servers:");
                            indent++;
                            foreach (ServerInfo server in site.Servers)
                            {
                                Log(builder, indent, "Name: {0} SiteName: {1} IP: {2}", server.Name, server.SiteName, server.IPAddress);
                            }
                            indent--;

                            Log(builder, indent, "Subnets:");
                            indent++;
                            foreach (SubnetInfo subnet in site.Subnets)
                            {
                                Log(builder, indent, "Name: {0} Location: {1} SiteName: {2}", subnet.Name, subnet.Location, subnet.SiteName);
                            }
                            indent--;

                            // The link names are joined with commas, e.g. "LinkA,LinkB".
                            Log(builder, indent, "Link Names: {0}", string.Join(",", site.LinkNames));
                            // An empty line separates one site's block from the next.
                            Log(builder, indent, string.Empty);
                        }
                        indent--;

                        Log(builder, indent, "Links:");
                        indent++;
                        foreach (LinkInfo link in forest.Links)
                        {
                            Log(builder, indent, "Name: {0}", link.Name);
                            Log(builder, indent, "Cost: {0}", link.Cost);
                            Log(builder, indent, "ReplicationInterval: {0}", link.ReplicationInterval);
                            Log(builder, indent, "Site Names: {0}", string.Join(",", link.SiteNames));
                            Log(builder, indent, string.Empty);
                        }
                        indent--;

                        Log(builder, indent, "Domains:");
                        indent++;
                        foreach (DomainInfo domain in forest.Domains)
                        {
                            // The suffix shows the WhiteListed flag: "(A)" when it is true and
                            // "(NA)" when it is false.
                            Log(builder, indent, "Name: {0}{1} Mode: {2} Parent: {3}", domain.Name, domain.WhiteListed ? "(A)" : "(NA)", domain.DomainMode, domain.Parent);

                            Log(builder, indent, "Controllers:");
                            indent++;
                            foreach (ControllerInfo controller in domain.Controllers)
                            {
                                // The same "(A)" or "(NA)" convention marks whether each
                                // controller is whitelisted.
                                Log(builder, indent, "Name: {0}{1} IP: {2} OS: {3} CurrentTime: {4} GC: {5} Site: {6} Roles: {7}",
                                    controller.Name, controller.WhiteListed ? "(A)" : "(NA)", controller.IPAddress, controller.OSVersion,
                                    controller.CurrentTime, controller.GC, controller.SiteName, controller.Roles);
                            }
                            indent--;
                            Log(builder, indent, string.Empty);
                        }
                        indent--;
                    }
                }
                catch (Exception e)
                {
                    // The message is written at whatever depth the walk had reached, so it appears
                    // next to the entry that failed.
                    Log(builder, indent, e.Message);
                }
            }
            // The footer is written on both the null and the populated paths, so every snapshot is
            // framed by the same separators.
            Log(builder, indent, "================");
            logger.DebugFormat(builder.ToString());
        }
        
        private static string GetIPAddressLogString(ILog logger)
        {
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
                StringBuilder builder = new StringBuilder();
                foreach (IPAddress ip in hostEntry.AddressList)
                {
                    builder.AppendFormat("{0}, ", ip);
                }

                return builder.ToString().TrimEnd(' ', ',');
            }
            catch (Exception e)
            {
                logger.Error("Unable to read IP addresses", e);
                return string.Empty;
            }
        }
        #endregion 
    }
}
