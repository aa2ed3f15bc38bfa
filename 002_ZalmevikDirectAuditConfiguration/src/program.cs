/*
 * Builds a diagnostic report about the audit agent on this machine and sends it line by line to a
 * text writer, with each line also going to the verbose log. Main hosts DiagnosticsService under
 * the service control manager. RunDiag sets up logging and exception handlers, then, only when
 * running as the SYSTEM account, picks a writer and calls Run. Run reads agent settings, service
 * state, disk and network facts and the installations published in the directory; if the machine's
 * configured installation is found and in sync, it hands over to RunConnectingTest.
 * RunConnectingTest chooses the audit store this agent would use, lists the collectors serving it
 * and tries a secured connection to each distinct collector host through TryConnectToCollector.
 */
extern alias audit;
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Core.NamedPipe;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Vegas.Common;
using audit::Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;

namespace Zalmevik.DirectAudit.Configuration
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // ServiceBase.Run blocks until the hosted DiagnosticsService stops, so Main does
            // nothing else.
            ServiceBase.Run(new ServiceBase[] { new DiagnosticsService() });
        }

        /// <summary>
        /// Public entry that wires up logging and then runs the report. The mail slot listener is
        /// added to Log before the logging level is set, so every message from the rest of the run
        /// reaches it. Only three exception types are caught here; anything else leaves this
        /// method.
        /// </summary>
        public static void RunDiag(string[] args)
        {
            try
            {
                Application.ThreadException += Application_ThreadException;
                AppDomain.CurrentDomain.UnhandledException += (CurrentDomain_UnhandledException);
                MailSlotTraceListener trace = new MailSlotTraceListener("Agent diagnostics", "ZALMEVIK_DIRECTAUDIT_AGENT");
                Log.Listeners.Add(trace);
                Log.LoggingLevel = AgentSettings.LoggingLevel;
                // The only key read from the parsed arguments is "debug", and only whether it is
                // present matters, not its value.
                Arguments arguments = new Arguments(args);
                // When the process is not running as the SYSTEM account, nothing is written and
                // nothing is logged; the method simply returns.
                if (WindowsIdentity.GetCurrent().IsSystem)
                {
                    if (arguments["debug"] == null)
                    {
                        // DiagnosticWriter opens its pipe connection in its constructor, before
                        // Run starts; it is not disposed here because Run closes it at the end of
                        // the report.
                        Run(new DiagnosticWriter());
                    }
                    else
                    {
                        // With a debug argument the report goes to GlobalDebugWriter instead, and
                        // the using block disposes it after Run has already closed it.
                        using (var writer = new GlobalDebugWriter())
                        {
                            Run(writer);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error("No permission to run agent diagnose:\n{0}", ex);
            }
            catch (NamedPipeIOException ex)
            {
                Log.Error(
                    "Communicate with collector configuration error: {0}",
                    ex);
            }
            catch (System.TimeoutException ex)
            {
                Log.Error("Connect to name pipe server time out :{0}", ex);
            }
        }

        /// <summary>
        /// Logs exceptions raised on Windows Forms threads; an event carrying a null exception is
        /// ignored.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                Log.Error("Application Thread Exception :{0}", e.Exception);
            }
        }

        /// <summary>
        /// ExceptionObject can be any object, so only values that are Exception instances are
        /// logged and others are dropped.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Log.Error("Unhandle exception :{0}", ex);
            }
        }

        /// <summary>
        /// Every report line passes through here, so the writer output and the verbose log carry
        /// the same text. The writer gets the line first, so if the writer throws, that line never
        /// reaches the log.
        /// </summary>
        private static void LogMsgAndWrite(TextWriter textWriter, string msg)
        {
            textWriter.WriteLine(msg);
            Log.Verbose("{0}", msg);
        }

        /// <summary>
        /// Writes the report in a fixed order: service status and agent settings, offline storage
        /// and disk, network and domain, the directory's installations with their audit databases,
        /// and finally the connection test. The provider is connected to the machine's domain first
        /// because the forest, catalog, installation and collector lookups below all use it. The
        /// writer is closed at the end, so it cannot be reused after Run returns.
        /// </summary>
        private static void Run(TextWriter textWriter)
        {
            // The Diagnose instance supplies service status and is disposed when the report ends.
            // Disk, network, site and trust helpers are static members of the same class.
            using (var diagnose = new Diagnose(DiagnoseType.Diagnose))
            {
                Provider provider = new Provider();
                provider.Connect(SystemInfo.GetDomainName());
                // The local installation id and the group policy id are read once and reused
                // twice: first to label the current installation, and later to build the
                // InstallationInfo for the connection test. currentSettingInstallation is null
                // when neither id resolves to an installation.
                Guid localstoreid = AgentSettings.InstallationId;
                string gpInstallingId = AgentSettings.SecuredInstallation;
                Installation currentSettingInstallation = Installation.GetConfiguredInstallation(localstoreid, gpInstallingId);
                LogMsgAndWrite(
                    textWriter,
                    string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_CONNECTION_STATUS, diagnose.CurrentServiceStatus));
                // Agent state, ports, current installation, store and collector are reported only
                // when the service can be reached. The offline storage, disk and directory
                // sections that follow run in either case.
                if (diagnose.CanConnectToService)
                {
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(Resources.DIAGNOSE_AGENT_STATUS, AgentSettings.CurrentState.EnumToString()));
                    // Any process with this name counts; the line says running when at least one
                    // is found and does not show how many.
                    Process[] draProcesses = Process.GetProcessesByName(AgentSettings.DZAgentProcessName);
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(
                            Resources.DIAGNOSE_DZAGENT_STAUS,
                            (draProcesses.Length == 0)
                                ? Resources.DIAGNOSE_NOTRUNNING
                                : Resources.DIAGNOSE_RUNNING));
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(
                            Resources.DIAGNOSE_AGENT_PORT_WASH_MODULE,
                            AgentSettings.CurrentWashPort));
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(
                            Resources.DIAGNOSE_AGENT_PORT_AUDIT_TRAIL_MODULE,
                            AgentSettings.CurrentPort));

                    // There are three outcomes. With no group policy id and an empty local id, the
                    // agent is reported as not configured. If an id is set and an installation was
                    // resolved, its name is shown with a group policy or locally configured marker
                    // taken from CurrentInstallationSecured. If an id is set but nothing resolved,
                    // it is reported as not found.
                    if (string.IsNullOrEmpty(gpInstallingId) && localstoreid == Guid.Empty)
                    {
                        LogMsgAndWrite(
                            textWriter,
                            string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_CURRENT_INSTALLATION, Resources.DIAGNOSE_NOT_CONFIGURED));
                    }
                    else if (currentSettingInstallation != null)
                    {
                        if (AgentSettings.CurrentInstallationSecured)
                        {
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_CURRENT_INSTALLATION, AgentSettings.CurrentInstallation + " " + Resources.DIAGNOSE_INSTALLATION_GP));
                        }
                        else
                        {
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_CURRENT_INSTALLATION, AgentSettings.CurrentInstallation + " " + Resources.DIAGNOSE_INSTALLATION_LOCALLY_CONFIGURED));
                        }
                    }
                    else
                    {
                        LogMsgAndWrite(
                            textWriter,
                            string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_CURRENT_INSTALLATION, Resources.DIAGNOSE_NOT_FOUND));
                    }

                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_CURRENT_COLLECTOR_DATABASE, AgentSettings.CurrentAuditStore));
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_CURRENT_COLLECTOR, AgentSettings.CurrentCollector));
                }

                LogMsgAndWrite(
                    textWriter,
                    string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_OFFLINE_DATABASE_SIZE, Diagnose.OffLineStorageSize));
                LogMsgAndWrite(
                    textWriter,
                    Resources.DIAGNOSE_AGENT_GET_OFFLINE_DBINFO);
                // The cluster value and the drive information are both read for the drive that
                // holds the spool directory.
                LogMsgAndWrite(
                    textWriter,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.DIAGNOSE_SIZE_ON_DISK,
                        Diagnose.GetDriverClusterValue(AgentSettings.SpoolDir)));
                LogMsgAndWrite(
                    textWriter,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.DIAGNOSE_DISK_INFO,
                        Diagnose.GetDriverInfo(AgentSettings.SpoolDir)));
                // An extra warning line appears only when the drive is over the free space
                // threshold; otherwise nothing is written for it.
                if (Diagnose.DriveOverFreeSpaceThreshold)
                {
                    LogMsgAndWrite(
                        textWriter,
                        Resources.DIAGNOSE_OVER_DISK_THRESHOLD);
                }

                LogMsgAndWrite(
                    textWriter,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.DIAGNOSE_MACHINE_IP,
                        Diagnose.CurrentMachineIP));
                LogMsgAndWrite(
                    textWriter,
                    string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_MACHINE_JOINTO, Diagnose.CurrentDomain));

                LogMsgAndWrite(
                    textWriter,
                    string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_FOREST, provider.Forest.ToString()));
                LogMsgAndWrite(
                    textWriter,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.DIAGNOSE_CURRENT_DC,
                        provider.Forest.ServerHostName));
                LogMsgAndWrite(
                    textWriter,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.DIAGNOSE_IS_GC_AVAILABLE,
                        provider.GlobalCatalogAvailable));
                // The global catalog name is requested only when the provider reports that one is
                // available.
                if (provider.GlobalCatalogAvailable)
                {
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.DIAGNOSE_CURRENT_GC,
                            provider.Forest.DefaultGlobalCatalog));
                }

                // Check the site the current machine is at.
                AdSite machineSite = AdSite.GetCurrent();
                // A machine with no site still gets this line, with an empty value.
                LogMsgAndWrite(
                    textWriter,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.DIAGNOSE_MACHINE_IN_SITE,
                        machineSite == null ? string.Empty : machineSite.ToString()));

                LogMsgAndWrite(
                    textWriter,
                    Resources.DIAGNOSE_INSTALLATION_TITLE);
                // Each installation returned by the directory is looked up again by its Id to find
                // every object carrying that Id. Example: if two directory objects share one
                // installation Id, the list has two entries, the name gets the multiple location
                // suffix, and the inner loop prints both objects with their locations, GUIDs, ids
                // and audit databases.
                foreach (Installation inst in provider.FindInstallations())
                {
                    List<Installation> instInstallations = new List<Installation>(
                        provider.FindInstallations(inst.Id));
                    string displayName = inst.Name;
                    if (instInstallations.Count > 1)
                    {
                        displayName = string.Format(
                            CultureInfo.CurrentCulture,
                            "{0} ({1})",
                            displayName,
                            Resources.DIAGNOSE_MULTIPLE_LOCATION);
                    }

                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_INSTALLATION_NAME, displayName));
                    foreach (var subinst in instInstallations)
                    {
                        LogMsgAndWrite(
                            textWriter,
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Resources.DIAGNOSE_AD_OBJECT,
                                subinst.Location));
                        LogMsgAndWrite(
                            textWriter,
                            string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_OBJECT_GUID, subinst.ObjectGuid.ToString()));
                        LogMsgAndWrite(
                            textWriter,
                            string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_INSTALLATION_ID, subinst.Id.ToString()));
                        LogMsgAndWrite(
                            textWriter,
                            Resources.DIAGNOSE_COLLECTOR_DATABASES_TITLE);
                        // For each audit database of each object, the report prints its sites,
                        // subnets, system type affinity, trusted agents and trusted collectors,
                        // then its server, database name and additional connection parameters.
                        foreach (var audit in subinst.AuditDatabases)
                        {
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_COLLECTOR_DATABASE_NAME, audit.Name));
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(CultureInfo.CurrentCulture,
                                Resources.DIAGNOSE_COLLECTOR_SITES,
                                Diagnose.CombineSites(audit.ADSites)));
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(CultureInfo.CurrentCulture,
                                Resources.DIAGNOSE_COLLECTOR_SUBNETS,
                                Diagnose.CombineSites(audit.Subnets)));
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(CultureInfo.CurrentCulture,
                                Resources.DIAGNOSE_SYSTEMTYPEAFFINITY,
                                DisplayString.Get(audit.SystemTypeAffinity)));
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(CultureInfo.CurrentCulture,
                                Resources.DIAGNOSE_TRUSTEDAGENTS,
                                Diagnose.CombineTrustedComputer(audit.TrustedAgents)));
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(CultureInfo.CurrentCulture,
                                Resources.DIAGNOSE_TRUSTEDCOLLECTOR,
                                Diagnose.CombineTrustedComputer(audit.TrustedCollectors)));

                            LogMsgAndWrite(
                                textWriter,
                                Resources.DIAGNOSE_COLLECTOR_DATABASE_TITLE);
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Resources.DIAGNOSE_AGENT_DATASOURCE,
                                    audit.ServerName));
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Resources.DIAGNOSE_AGENT_INITIAL_CATALOG,
                                    audit.DatabaseName));
                            // A null or empty parameter string is replaced by fixed text, so this
                            // line is never blank.
                            LogMsgAndWrite(
                                textWriter,
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Resources.DIAGNOSE_AGENT_ADDITIONAL_CONNECTION_PARAMETERS,
                                    !string.IsNullOrEmpty(audit.AdditionalConnectionParameters) ? audit.AdditionalConnectionParameters : "Additional Connection Parameters=<none>"));
                        }
                    }
                }

                // The configuration type is chosen again from the two ids, and the group policy id
                // takes precedence over the local id. If neither id is set, configInstallationInfo
                // stays null and the type text stays empty.
                if (currentSettingInstallation != null)
                {
                    string configInstallationType = string.Empty;
                    InstallationInfo configInstallationInfo = null;
                    if (!string.IsNullOrEmpty(gpInstallingId))
                    {
                        configInstallationType = Resources.DIAGNOSE_INSTALLATION_GP;
                        // The group policy id is a string wrapped in AdGuid, while the local id is
                        // a Guid passed in its string form; both become the InstallationInfo that
                        // RunConnectingTest uses to list instances.
                        configInstallationInfo = new InstallationInfo(new AdGuid(gpInstallingId));
                    }
                    else if (localstoreid != Guid.Empty)
                    {
                        configInstallationType = Resources.DIAGNOSE_INSTALLATION_LOCALLY_CONFIGURED;
                        configInstallationInfo = new InstallationInfo(localstoreid.ToString());
                    }

                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_MACHINE_INSTALLATION, currentSettingInstallation.Name + " " + configInstallationType));

                    // Only run the connection test if the current installation is in sync
                    if (Diagnose.CheckInstallationInSyncByInstallationId(provider, currentSettingInstallation.Id))
                    {
                        RunConnectingTest(provider, configInstallationInfo, textWriter);
                    }
                    else
                    {
                        // When the installation is out of sync, the connection test is skipped
                        // entirely, so no store, collector or connection lines appear.
                        LogMsgAndWrite(
                            textWriter,
                            Resources.DIAGNOSE_INSTALLATION_PUBLICATION_PROBLEM);
                    }

                }
                else
                {
                    LogMsgAndWrite(
                        textWriter,
                        Resources.DIAGNOSE_MACHINE_INSTALLATION_NOT_FOUND);
                }

                // A blank line separates the done message from the body of the report.
                LogMsgAndWrite(textWriter, string.Empty);
                LogMsgAndWrite(
                    textWriter,
                    Resources.DIAGNOSE_DONE);
                // For DiagnosticWriter this ends the pipe connection; nothing may be written to
                // textWriter after this point.
                textWriter.Close();
            }
        }

        /// <summary>
        /// Returns text describing one connection attempt and does not throw. It returns the
        /// success text when the secured handshake completes; otherwise it fills the error format
        /// with the exception message. Example: a refused connection returns the error resource
        /// with the socket's message in its first placeholder.
        /// </summary>
        private static string TryConnectToCollector(
            string host,
            int portNumber,
            string servicePrincipalName,
            string protocolVersion)
        {
            string connectTestMessage = Resources.DIAGNOSE_TEST_CONNECT_ERROR;
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(host, portNumber);
                NetworkStream baseStream = client.GetStream();
                // The read timeout comes from agent settings. A collector that accepts the socket
                // but never answers therefore makes the handshake throw after that time, instead
                // of blocking.
                baseStream.ReadTimeout =
                    (int)AgentSettings.ReadTimeout.TotalMilliseconds;
                SecureStream stream = new SecureStream(baseStream, null, null);
                Version protocolVersionDetail = null;
                // An empty version leaves protocolVersionDetail null, and TryParse also leaves it
                // null for text it cannot parse, so in both cases only the base options are used.
                if (!string.IsNullOrEmpty(protocolVersion))
                {
                    Version.TryParse(protocolVersion, out protocolVersionDetail);
                }

                SecureStream.Options options =
                    SecureStream.Options.Encrypted |
                    SecureStream.Options.Signed |
                    SecureStream.Options.EnableProtocolV2;
                // TCP encryption is added only for collectors at protocol 3.6 or later. Example:
                // "3.6" and "4.0" add it, but "3.5.9" does not. Version compares component by
                // component, so "3.10" counts as later than 3.6.
                if (protocolVersionDetail != null &&
                    protocolVersionDetail >=
                    new Version(3, 6))
                {
                    options |= SecureStream.Options.TcpEncryption;
                }

                stream.AuthenticateAsClient(servicePrincipalName, options);
                connectTestMessage = Resources.DIAGNOSE_TEST_CONNECT_SUCCESS;
            }
            catch (Exception ex)
            {
                connectTestMessage = string.Format(
                    CultureInfo.CurrentCulture,
                    connectTestMessage,
                    ex.Message);
            }

            // The client is closed only while it is still connected.
            if (client.Connected)
            {
                client.Close();
            }

            return connectTestMessage;
        }

        /// <summary>
        /// Picks the audit store this agent would use and explains how it was chosen. It then
        /// checks whether the agent is trusted by that store, lists the collectors serving it and
        /// tries a connection to each distinct collector host.
        /// </summary>
        private static void RunConnectingTest(Provider provider, InstallationInfo installInfo, TextWriter textWriter)
        {
            // Use the following order:
            // 1. Looking for the configured store on GP
            // 2. Looking for the locally configured store
            // 3. find the default database
            Instance instance = null;
            Instance defaultStore;
            bool keepOrder;
            bool webRestriction = false;
            bool storeRestriction = false;
            // GetInstances returns the candidate stores. Through out parameters it also gives a
            // default store and the keepOrder flag, which later selects the subnet message.
            var instances = installInfo.GetInstances(out defaultStore, out keepOrder, false);
            // The preferred store names are consulted only when there is more than one candidate;
            // with one or none, the default store is used directly. The group policy preference
            // wins over the local one, and names are matched case-insensitively. Example: with
            // stores A and B, group policy preferring "b" and local preferring "A", B is chosen
            // and reported as group policy configured.
            if (instances.Count > 1)
            {
                if (!string.IsNullOrEmpty(AgentSettings.PreferredAuditStoreGP))
                {
                    instance = instances.Find(i => string.Equals(i.Name, AgentSettings.PreferredAuditStoreGP, StringComparison.OrdinalIgnoreCase));
                    webRestriction = instance != null;
                }

                if (instance == null && !string.IsNullOrEmpty(AgentSettings.PreferredAuditStore))
                {
                    instance = instances.Find(i => string.Equals(i.Name, AgentSettings.PreferredAuditStore, StringComparison.OrdinalIgnoreCase));
                    storeRestriction = instance != null;
                }
            }

            // If no preference matched, the default store is used. It may itself be null, which
            // leads to the no database found message.
            if (instance == null)
            {
                instance = defaultStore;
            }

            if (instance != null)
            {
                // The message explains the choice in this order: group policy preference, then
                // local preference, then a subnet match when keepOrder is set. Otherwise it
                // reports a site-based choice that names the current site, or says any site when
                // there is none.
                if (webRestriction)
                {
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_DATABASE_GP, instance.Name));
                }
                else if (storeRestriction)
                {
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_DATABASE_LOCALLY_CONFIGRED, instance.Name));
                }
                else if (keepOrder)
                {
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_COLLECTOR_DATABASE_FOUND_BY_SUBNET, instance.Name));
                }
                else
                {
                    var site = AdSite.GetCurrent();
                    if (site != null)
                    {
                        LogMsgAndWrite(
                            textWriter,
                            string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_COLLECTOR_DATABASE_FOUND_BY_SITE, instance.Name, site));
                    }
                    else
                    {
                        LogMsgAndWrite(
                            textWriter,
                            string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_COLLECTOR_DATABASE_FOUND_ANY_SITES, instance.Name));
                    }
                }

                // The agent's own computer object is checked against the store's trusted agents. A
                // missing object or an untrusted agent is reported, but the collector listing and
                // connection attempts still follow.
                DirectoryObject agentObject = provider.ComputerObject;
                if (agentObject == null)
                {
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_NOT_FOUND));
                }
                else if (!Diagnose.IsTrustedMachine(provider, instance.TrustedAgents, agentObject))
                {
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_AGENT_NOT_TRUSTED, agentObject.CanonicalName));
                }

                LogMsgAndWrite(
                    textWriter,
                    string.Format(CultureInfo.CurrentCulture, Resources.DIAGNOSE_COLLECTOR_SERVICING_DATABASE, instance.Name));
                Dictionary<string, Collector> hostToCollector =
                    new Dictionary<string, Collector>();
                // The store's Guid string is parsed into a Guid to find its collectors. Every
                // collector is printed, but the dictionary keeps only the first one seen for each
                // host name. A host with several collectors is therefore tried once, with that
                // first collector's port, principal name and protocol version. Host names are
                // compared with the default case-sensitive string comparer.
                foreach (Collector collector in provider.FindCollectors(new Guid(instance.Guid)))
                {
                    string hostname = collector.HostName;
                    // Trust is judged on the parent of the collector's directory object, checked
                    // against the store's trusted servers; an empty marker means trusted.
                    string isTrusted = Diagnose.IsTrustedMachine(
                        provider,
                        instance.TrustedServers,
                        collector.DirectoryObject.Parent) ? string.Empty : Resources.DIAGNOSE_COLLECTOR_UNTRUSTED;

                    LogMsgAndWrite(
                        textWriter,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.DIAGNOSE_COLLECTOR_NAME,
                            hostname,
                            isTrusted));
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.DIAGNOSE_COLLECTOR_PORT_INFO,
                            collector.PortNumber));
                    LogMsgAndWrite(
                        textWriter,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.DIAGNOSE_COLLECTOR_HOST_INFO,
                            collector.PrincipalName));
                    if (!hostToCollector.ContainsKey(hostname))
                    {
                        hostToCollector.Add(hostname, collector);
                    }
                }

                if (hostToCollector.Count > 0)
                {
                    LogMsgAndWrite(
                        textWriter,
                        Resources.DIAGNOSE_ATTEMPTING_TO_CONNECT);
                    foreach (var host in hostToCollector.Keys)
                    {
                        Collector collectorInfo = hostToCollector[host];
                        // Trust is worked out again for each host, so the attempt line carries the
                        // same marker as the listing above.
                        string isTrusted = Diagnose.IsTrustedMachine(
                            provider,
                            instance.TrustedServers,
                            collectorInfo.DirectoryObject.Parent) ? string.Empty : Resources.DIAGNOSE_COLLECTOR_UNTRUSTED;
                        // TryConnectToCollector runs while the format arguments are evaluated.
                        // Each host's attempt therefore finishes before its line is written, one
                        // host at a time.
                        LogMsgAndWrite(
                            textWriter,
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Resources.DIAGNOSE_ATTEMPTING_TO_CONNECT_INFO,
                                host,
                                isTrusted,
                                collectorInfo.PortNumber,
                                TryConnectToCollector(
                                    host,
                                    collectorInfo.PortNumber,
                                    collectorInfo.PrincipalName,
                                    collectorInfo.ProtocolVersion)));
                    }
                }
                else
                {
                    // When no collectors serve the chosen store, a single not found line is
                    // written and no connection is attempted.
                    LogMsgAndWrite(
                        textWriter,
                        Resources.DIAGNOSE_COLLECTOR_NOD_FOUND);
                    return;
                }
            }
            else
            {
                LogMsgAndWrite(
                    textWriter,
                    Resources.DIAGNOSE_NO_COLLECTOR_DATABASE_FOUND);
            }
        }

        /// <summary>
        /// Sends report text over a client named pipe whose name comes from a resource string. The
        /// connection is opened in the constructor and released by Close.
        /// </summary>
        public class DiagnosticWriter : TextWriter
        {
            private readonly ClientPipeConnection m_client =
                new ClientPipeConnection(
                    Resources.DIAGNOSE_PIPE_NAME_AGENT);

            public DiagnosticWriter()
            {
                m_client.Connect();
            }

            /// <summary>
            /// Each call sends the full 4096-byte buffer, with the UTF-8 bytes of value at the
            /// start and zeros after them.
            /// </summary>
            public override void Write(string value)
            {
                byte[] pipeBuffer = new byte[4096];
                Encoding.UTF8.GetBytes(value, 0, value.Length, pipeBuffer, 0);
                m_client.WriteBytes(pipeBuffer);
            }

            /// <summary>
            /// Lines end with a single newline character rather than Environment.NewLine, and each
            /// line is sent as one pipe write.
            /// </summary>
            public override void WriteLine(string value)
            {
                Write(value + "\n");
            }

            public override void WriteLine()
            {
                Write("\n");
            }

            /// <summary>
            /// Reported as UTF-8, which matches the bytes that Write produces.
            /// </summary>
            public override System.Text.Encoding Encoding
            {
                get
                {
                    return Encoding.UTF8;
                }
            }

            /// <summary>
            /// Close releases the pipe connection; Run calls it once, at the end of the report.
            /// </summary>
            public override void Close()
            {
                m_client.Close();
            }
        }
    }
}
