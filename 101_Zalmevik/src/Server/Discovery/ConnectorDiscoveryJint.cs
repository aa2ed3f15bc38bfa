/*
 * Exposes host functions to a discovery script run in the Jint JavaScript engine, and offers two
 * entry points that call the script's miniProbeSystem and probeSystem functions with the probe
 * target, credentials and the shared options. The script calls back into the registered functions
 * to test TCP ports, resolve names, read remote registry values, open a shell, list services,
 * scheduled tasks, IIS application pools and accounts, and write log lines. Callbacks that take a
 * credential list go through DoWithCredentials, which tries each credential in turn and moves on
 * only after authentication-type failures. Failure handling differs by callback: some log and
 * rethrow into the script, some return null, and the collection readers return an empty list. The
 * port-check timeout is parsed once in the constructor and shared by both port callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Authentication;
using System.Threading;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Common;
using Zalmevik.Server.Common.Discovery;
using Microsoft.Win32;
using Zalmevik.Server.Discovery;
using Zalmevik.Server.Interface;
using Zalmevik.Server.ManagedClients;
using Zalmevik.Server.Windows;

namespace Zalmevik.Server.Discovery
{
    /// <summary>
    /// The script text and the statement limit from the service configuration go to DiscoveryJint.
    /// Everything this class adds is reached either from the two entry points or from script calls
    /// to the functions registered in SetFunctions.
    /// </summary>
    public class ConnectorDiscoveryJint : DiscoveryJint
    {
        // System account names
        // From http://msdn.microsoft.com/en-us/library/windows/desktop/ms681987(v=vs.85).aspx
        //
        // LOCAL_SYSTEM = NT AUTHORITY\SYSTEM = cannot access netowrk resources
        // NT AUTHORITY\LocalService = accesses network resources without credentials
        // NT AUTHORITY\NetworkService == accesses network resources using the user's credentials
        private static readonly HashSet<string> SYSTEM_ACCOUNT_NAMES = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {"LocalSystem",
            "NT AUTHORITY\\LocalService",
            "NT AUTHORITY\\NetworkService",
            "NT AUTHORITY\\NETWORK SERVICE",
            "NT AUTHORITY\\LOCAL SERVICE",
            "SYSTEM",
            "LOCAL SERVICE",
            "NETWORK SERVICE",
            "LocalService",
            "NetworkService",
            // Internet Information Server users that are indexed and built in
            "ApplicationPoolIdentity",
        };

        // We can determine if a service is running as a virtual service account if there is a prefix
        // https://docs.microsoft.com/en-us/windows/win32/services/service-user-accounts#virtual-service-accounts
        private const string VIRTUAL_SERVICE_ACCOUNTNAME_STARTSWITH = "NT SERVICE\\";

        /// <summary>
        /// Passed unchanged as the last argument to both script entry points, and read once in the
        /// constructor for the port-check timeout.
        /// </summary>
        private readonly DataEntity m_options;
        /// <summary>
        /// Serves as the wait for a single port in IsPortOpen and as the overall budget for all
        /// ports together in ArePortsOpen.
        /// </summary>
        private readonly TimeSpan m_portCheckTimeout;
        /// <summary>
        /// All debug output and the script's warn, info and trace calls go to this logger; the
        /// constructor rejects null.
        /// </summary>
        private readonly Logger m_logger;

        /// <summary>
        /// Requires a non-blank script, non-null options and logger, and an options entry for the
        /// port-check timeout in a form TimeSpan.Parse accepts, so "00:00:05" gives five seconds. A
        /// missing or malformed value throws before Initialize runs.
        /// </summary>
        public ConnectorDiscoveryJint(string script, DataEntity options, Logger logger)
            : base(script, Service.Config.DiscoveryJintMaxStatements)
        {
            Contract.IsNotNullOrWhitespace(script, "script");
            Contract.IsNotNull(options, "options");
            Contract.IsNotNull(logger, "logger");
            m_options = options;
            m_logger = logger;
            string portCheckTimeoutString = options.Get(DiscoveryOption.PortCheckTimeout);
            Contract.IsNotNull(portCheckTimeoutString, DiscoveryOption.PortCheckTimeout.ToString());
            m_portCheckTimeout = TimeSpan.Parse(portCheckTimeoutString);
            // Initialize is called last so the options, logger and timeout are already assigned
            // when it runs.
            Initialize();
        }


        //
        // Entry points into the script
        //
        public DataEntity MiniProbeSystem(IPAddress ipAddress, List<DataEntity> credentials)
        {
            // system = Discovery.miniProbeSystem(ipAddress, credentials, options)
            // system == NULL on error
            return CallFunction<DataEntity>("miniProbeSystem", ipAddress.ToString(), credentials, m_options);
        }

        /// <summary>
        /// Unlike the mini probe, which starts from a bare IP address string and a list of
        /// credentials, this passes an already-built system entity and one chosen credential; the
        /// shared options are appended in both cases.
        /// </summary>
        public DataEntity ProbeSystem(DataEntity system, DataEntity credential)
        {
            // system = Discovery.probeSystem(inputSystem, credential, options)
            // system == NULL on error
            return CallFunction<DataEntity>("probeSystem", system, credential, m_options);
        }


        //
        // Callable JavaScript functions
        //
        protected override void SetFunctions()
        {
            // The base registrations run first, then this class adds its own names to the same
            // engine.
            base.SetFunctions();

            // Each string is the name the script calls, and the delegate type fixes the parameter
            // types the engine converts arguments to. Most take and return JsInstance values so
            // structured data crosses through the ConvertToClr and ConvertToInstance helpers;
            // discoveryOpenShell alone is declared to return object and hands the shell wrapper to
            // the script as is.
            this.m_jint.SetFunction("discoveryIsPortOpen", new Func<string, string, Jint.Native.JsInstance>(discoveryIsPortOpen));
            this.m_jint.SetFunction("discoveryArePortsOpen", new Func<string, Jint.Native.JsInstance, Jint.Native.JsInstance, Jint.Native.JsInstance>(discoveryArePortsOpen));
            this.m_jint.SetFunction("discoveryGetHostEntry", new Func<string, Jint.Native.JsInstance>(discoveryGetHostEntry));
            this.m_jint.SetFunction("discoveryDoWithCredentials", new Func<Jint.Native.JsInstance, Jint.Native.JsInstance, string, Jint.Native.JsInstance, Jint.Native.JsInstance>(discoveryDoWithCredentials));
            this.m_jint.SetFunction("discoveryGetRegistryValue", new Func<Jint.Native.JsInstance, string, string, Jint.Native.JsInstance>(discoveryGetRegistryValue));
            this.m_jint.SetFunction("discoveryOpenShell", new Func<string, string, Jint.Native.JsInstance, object>(discoveryOpenShell));
            this.m_jint.SetFunction("discoveryGetTimeZoneId", new Func<Jint.Native.JsInstance, string, Jint.Native.JsInstance>(discoveryGetTimeZoneId));
            this.m_jint.SetFunction("discoveryGetAdObjectGuid", new Func<string, Jint.Native.JsInstance>(discoveryGetAdObjectGuid));
            this.m_jint.SetFunction("discoveryGetServices", new Func<Jint.Native.JsInstance, Jint.Native.JsInstance, Jint.Native.JsInstance>(discoveryGetServices));
            this.m_jint.SetFunction("discoveryGetScheduledTasks", new Func<Jint.Native.JsInstance, Jint.Native.JsInstance, Jint.Native.JsInstance>(discoveryGetScheduledTasks));
            this.m_jint.SetFunction("discoveryGetIISApplicationPools", new Func<Jint.Native.JsInstance, Jint.Native.JsInstance, Jint.Native.JsInstance>(discoveryGetIISApplicationPools));
            this.m_jint.SetFunction("discoveryIsSystemAccount", new Func<string, Jint.Native.JsInstance>(discoveryIsSystemAccount));
            this.m_jint.SetFunction("discoveryGetAccountInfo", new Func<Jint.Native.JsInstance, Jint.Native.JsInstance, Jint.Native.JsInstance, Jint.Native.JsInstance>(discoveryGetAccountInfo));
            this.m_jint.SetFunction("discoveryGetLocalAccounts", new Func<Jint.Native.JsInstance, Jint.Native.JsInstance, Jint.Native.JsInstance>(discoveryGetLocalAccounts));
            // These three give the script a way to write to the logger at warning, info and debug
            // level.
            this.m_jint.SetFunction("warn", new Action<string>(warn));
            this.m_jint.SetFunction("info", new Action<string>(info));
            this.m_jint.SetFunction("trace", new Action<string>(trace));
        }

        /// <summary>
        /// Resolves the host to one IPv4 address, parses the port as a decimal integer and makes a
        /// single connection attempt bounded by the port-check timeout. A null host, blank or
        /// non-numeric port, failed resolution or an IPv6 literal all throw, and the exception is
        /// logged and rethrown into the script rather than turned into false.
        /// </summary>
        private Jint.Native.JsInstance discoveryIsPortOpen(string hostNameOrAddress, string portString)
        {
            try
            {
                DebugFormat("discoveryIsPortOpen: hostNameOrAddress = {0}, port = {1}, timeout={2}", hostNameOrAddress ?? "<none>", portString ?? "<none>", m_portCheckTimeout);
                Contract.IsNotNull(hostNameOrAddress, "hostNameOrAddress");
                Contract.IsNotNullOrWhitespace(portString, "portString");
                IPAddress ipAddress = GetIpAddress(hostNameOrAddress);
                // A port string like "443" becomes 443, while "https" or "" throws here;
                // IsPortOpen then rejects zero or negative values.
                int port = Int32.Parse(portString);
                bool isOpen = IsPortOpen(ipAddress, port, m_portCheckTimeout);
                DebugFormat("discoveryIsPortOpen: port {0} on {1} is open: {2}", port, ipAddress, isOpen);
                return ConvertToInstance(isOpen);
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryIsPortOpen: caught exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Both lists arrive as script arrays and are converted to int lists. All ports are probed
        /// in parallel, and the result lists the ports that accepted a connection before the shared
        /// timeout ran out or before a port from the stop list answered. An empty port list or a
        /// null stop list fails the contracts and is rethrown to the script.
        /// </summary>
        private Jint.Native.JsInstance discoveryArePortsOpen(string hostNameOrAddress, Jint.Native.JsInstance portListInstance, Jint.Native.JsInstance portStopListInstance)
        {
            try
            {
                var portList = ConvertToClrStructList<int>(portListInstance);
                var portStopList = ConvertToClrStructList<int>(portStopListInstance);
                DebugFormat("discoveryArePortsOpen: hostNameOrAddress = {0}, portList = {1}, portStopList ={2}", hostNameOrAddress ?? "<none>", FormatUtils.ListToString(portList), FormatUtils.ListToString(portStopList));
                Contract.IsNotNull(hostNameOrAddress, "hostNameOrAddress");
                Contract.IsNotNull(portList, "portList");
                Contract.IsGreaterThan(portList.Count, 0, "portList");
                Contract.IsNotNull(portStopList, "portStopList");
                IPAddress ipAddress = GetIpAddress(hostNameOrAddress);
                List<int> openPorts = ArePortsOpen(ipAddress, portList, portStopList, m_portCheckTimeout);
                DebugFormat("discoveryArePortsOpen: open ports for {0}: {1}", ipAddress, FormatUtils.ListToString(openPorts));
                return ConvertToInstance(openPorts);
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryArePortsOpen: caught exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the resolved host name in the FQDN field plus the alias array and the address
        /// list as strings. Any failure, including an unknown name, is logged with only its message
        /// and gives the script null instead of an exception.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetHostEntry(string hostNameOrAddress)
        {
            try
            {
                DebugFormat("discoveryGetHostEntry: hostNameOrAddress = {0}", hostNameOrAddress ?? "<none>");
                Contract.IsNotNull(hostNameOrAddress, "hostNameOrAddress");
                IPHostEntry hostEntry = Dns.GetHostEntry(hostNameOrAddress);
                DataEntity entity = new DataEntity();
                entity.Set(ComputerFields.FQDN, hostEntry.HostName);
                entity.Set("Aliases", hostEntry.Aliases);
                // The addresses include every family the resolver returned, not only IPv4 as in
                // GetIpAddress.
                entity.Set("Addresses", hostEntry.AddressList.Select(s => s.ToString()).ToArray());
                DebugFormat("discoveryGetHostEntry: returning {0}", new EntityDumper(entity));
                return ConvertToInstance(entity);
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetHostEntry: caught exception: {0}", ex.Message);
                return new Jint.Native.JsNull();
            }
        }

        /// <summary>
        /// Lets the script run one of its own functions under each credential until one works. For
        /// each credential, in order, the named script function is called with the credential and
        /// the caller's argument object, and a null result counts as an authentication failure. The
        /// script receives an object with goodCredential and ret, or null when every credential
        /// failed or any other error occurred.
        /// </summary>
        private Jint.Native.JsInstance discoveryDoWithCredentials(Jint.Native.JsInstance credentialsInstance, Jint.Native.JsInstance existingSystemInstance, string functionName, Jint.Native.JsInstance argsInstance)
        {
            try
            {
                var credentials = ConvertToClrList<DataEntity>(credentialsInstance);
                var existingSystem = ConvertToClr<DataEntity>(existingSystemInstance);
                DebugFormat("discoveryDoWithCredentials: functionName = {0}", functionName ?? "<none>");
                DebugFormat("discoveryDoWithCredentials: credentials = {0}", new EntityListDumper(credentials, "Password"));
                DebugFormat("discoveryDoWithCredentials: existingSystem = {0}", new EntityDumper(existingSystem));
                // The lambda captures ret and overwrites it on every attempt; since
                // DoWithCredentials returns right after the first call that does not throw, it
                // ends up holding the successful call's result.
                Jint.Native.JsInstance ret = null;
                var goodCredential = DoWithCredentials(credentials,
                    (DataEntity credential) =>
                    {
                        object[] arguments = new object[] {ConvertToInstance(credential), argsInstance};
                        ret = ConvertToInstance(m_jint.CallFunction(functionName, arguments));
                        // The exception type matters: DoWithCredentials continues to the next
                        // credential only for authentication or access errors and aborts on
                        // anything else.
                        if (ret is Jint.Native.JsNull)
                        {
                            throw new AuthenticationException();
                        }
                    });

                // The property names of the anonymous object become the field names the script
                // reads.
                return ConvertToInstance(new { goodCredential, ret });
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryDoWithCredentials: caught exception: {0}", ex);
                return ConvertToInstance(null);
            }
        }

        /// <summary>
        /// Reads one string value from the HKLM hive of a remote machine, trying the given
        /// credentials in order. "HKLM\SOFTWARE\Vendor\Version" splits into hive "HKLM", key
        /// "SOFTWARE\Vendor" and value name "Version"; fewer than three segments or any other hive
        /// throws. A value that is missing or not a string gives null.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetRegistryValue(Jint.Native.JsInstance credentialsInstance, string hostNameOrAddress, string key)
        {
            try
            {
                var credentials = ConvertToClrList<DataEntity>(credentialsInstance);
                DebugFormat("discoveryGetRegistryValue: credentials = {0}", new EntityListDumper(credentials, "Password"));
                DebugFormat("discoveryGetRegistryValue: hostNameOrAddress = {0}, key = {1}", hostNameOrAddress ?? "<none>", key ?? "<none>");
                Contract.IsNotNullOrWhitespace(hostNameOrAddress, "hostNameOrAddress");
                Contract.IsNotNullOrWhitespace(key, "key");
                var parts = key.Split('\\');
                if (parts.Length < 3)
                    throw new Exception("Malformed key");
                string hiveName = parts[0];
                RegistryHive hive;
                if (hiveName == "HKEY_LOCAL_MACHINE" || hiveName == "HKLM")
                    hive = RegistryHive.LocalMachine;
                else
                    throw new Exception("Unsupported hive");
                // Copies every segment between the hive and the last one, so with four parts p
                // holds two entries that are joined back with backslashes.
                var p = new string[parts.Length - 2];
                Array.Copy(parts, 1, p, 0, parts.Length - 2);
                var keyName = String.Join(@"\", p);
                var valueName = parts[parts.Length-1];
                var valueNames = new string[] {valueName};
                string keyValue = null;

                var goodCredential = DoWithCredentials(credentials,
                    (DataEntity credential) =>
                    {
                        // A user name without a domain part gets ".\" prepended, so "admin" is
                        // sent as ".\admin".
                        string userName = GetWindowsUserName(credential.Get("UserName"));
                        string password = credential.Get("Password");
                        try
                        {
                            WinRegistryResult[] valueResults = WinRegistry.GetRegistryValues(userName, password, hostNameOrAddress, hive, keyName, valueNames, WinRegistryOptions.None, true);
                            // Only a result of kind String is kept; expandable strings, numbers
                            // and binary values leave keyValue null even when the read itself
                            // worked.
                            keyValue = (valueResults != null && valueResults.Length >= 1) && (valueResults[0] != null) && valueResults[0].ValueKind == RegistryValueKind.String ? (string)valueResults[0].Value : null;
                        }
                        catch (WinRegistryConnectionException ex)
                        {
                            // Every registry failure, whatever its cause, is rethrown as
                            // AuthenticationException so DoWithCredentials tries the next
                            // credential. After the last one the final exception reaches the outer
                            // catch and is rethrown to the script.
                            DebugFormat("discoveryGetRegistryValue: host not found or Remote Registry service is disabled");
                            throw new AuthenticationException();
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            DebugFormat("discoveryGetRegistryValue: authentication to remote registry failed");
                            throw new AuthenticationException();
                        }
                        catch (SecurityException ex)
                        {
                            DebugFormat("discoveryGetRegistryValue: insufficient permissions to access remote registry");
                            throw new AuthenticationException();
                        }
                        catch (Exception ex)
                        {
                            DebugFormat("discoveryGetRegistryValue: unable to access remote registry");
                            throw new AuthenticationException();
                        }
                    });
                // keyValue was set by the lambda during the credential attempt that did not throw.
                return ConvertToInstance(keyValue);
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetRegistryValue: caught exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Validates the credential, host and port and returns a new SshLow2Wrapper built from
        /// them, with its log output routed to DebugFormat. The user name is passed exactly as
        /// stored, without the ".\" prefixing the Windows callbacks apply. Errors, including a
        /// non-numeric port, are logged and rethrown.
        /// </summary>
        private object discoveryOpenShell(string hostNameOrAddress, string portString, Jint.Native.JsInstance credentialInstance)
        {
            try
            {

                var credential = ConvertToClr<DataEntity>(credentialInstance);
                DebugFormat("discoveryOpenShell: hostNameOrAddress = {0}, port = {1}, credential={2}", hostNameOrAddress ?? "<none>", portString ?? "<none>", new EntityDumper(credential, "Password"));
                Contract.IsNotNull(credential, "credential");
                Contract.IsNotNullOrWhitespace(hostNameOrAddress, "hostNameOrAddress");
                Contract.IsNotNullOrWhitespace(portString, "portString");
                int port = int.Parse(portString);
                string userName = credential.Get("UserName");
                string password = credential.Get("Password");
                return new SshLow2Wrapper(hostNameOrAddress, userName, password, port, (string s) => { DebugFormat("{0}", s); });
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryOpenShell: caught exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Reads TimeZoneKeyName and StandardName from the remote TimeZoneInformation key and
        /// returns the first one VerifyTimeZone accepts, trying TimeZoneKeyName first. Any failure,
        /// including a result array of the wrong length, is logged and gives the script null.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetTimeZoneId(Jint.Native.JsInstance credentialInstance, string hostNameOrAddress)
        {
            string timeZoneName = null;
            try
            {
                var credential = ConvertToClr<DataEntity>(credentialInstance);
                DebugFormat("discoveryGetTimeZoneId: credential = {0}", new EntityDumper(credential, "Password"));
                DebugFormat("discoveryGetTimeZoneId: hostNameOrAddress = {0}", hostNameOrAddress ?? "<none>");
                Contract.IsNotNull(credential, "credential");
                Contract.IsNotNullOrWhitespace(hostNameOrAddress, "hostNameOrAddress");

                var hive = RegistryHive.LocalMachine;
                var keyName = @"SYSTEM\CurrentControlSet\Control\TimeZoneInformation";
                var valueNames = new string[] {"TimeZoneKeyName", "StandardName"};
                string userName = GetWindowsUserName(credential.Get("UserName"));
                string password = credential.Get("Password");
                // Unlike discoveryGetRegistryValue, this uses a single credential with no fallback
                // to others.
                var regResults = WinRegistry.GetRegistryValues(userName, password, hostNameOrAddress, hive, keyName, valueNames, WinRegistryOptions.None, false);
                if (regResults == null || regResults.Length != 2)
                    throw new Exception("Can't get timezone registry values");
                // regResults is indexed in step with valueNames, so result i belongs to the value
                // name at the same index; null or non-string entries are skipped.
                for (int i = 0; i < valueNames.Length; i++)
                {
                    if (regResults[i] != null && regResults[i].ValueKind == RegistryValueKind.String)
                    {
                        // The format and value name combine into a log label such as "Remote
                        // Registry (TimeZoneKeyName)".
                        timeZoneName = VerifyTimeZone((string)regResults[i].Value, hostNameOrAddress, "Remote Registry ({0})", valueNames[i]);
                        if (timeZoneName != null)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetTimeZoneId: caught exception: {0}", ex);
            }
            return ConvertToInstance(timeZoneName);
        }

        /// <summary>
        /// Binds to the domain taken from the distinguished name, passing null for the user and
        /// password, reads the objectGUID attribute as bytes and returns it in the standard
        /// hyphenated text form. Any failure, including a blank DN, is logged and gives null.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetAdObjectGuid(string objectDn)
        {
            string adObjectGuid = null;
            try
            {
                DebugFormat("discoveryGetAdObjectGuid: objectDn = {0}", objectDn ?? "<none>");
                Contract.IsNotNullOrWhitespace(objectDn, "objectDn");
                using (ADContext context = new ADContext(ADContext.GetDomainName(objectDn), null, null))
                {
                    // Guid's byte-array constructor requires exactly 16 bytes and throws
                    // otherwise, which lands in the catch.
                    Guid guid = new Guid(context.GetValue<byte[]>(objectDn, "objectGUID"));
                    adObjectGuid = guid.ToString();
                }
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetAdObjectGuid: caught exception: {0}", ex);
            }
            return ConvertToInstance(adObjectGuid);
        }

        /// <summary>
        /// Lists the Windows services on the system's FQDN with one credential and turns each into
        /// a subscription entity tied to the system's row key. Any failure, access denied included,
        /// is logged with its message and the script receives an empty list, so an error and a
        /// machine with no services look the same to the script.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetServices(Jint.Native.JsInstance credentialInstance, Jint.Native.JsInstance systemInstance)
        {
            var services = new List<DataEntity>();
            try
            {
                var credential = ConvertToClr<DataEntity>(credentialInstance);
                var system = ConvertToClr<DataEntity>(systemInstance);
                DebugFormat("discoveryGetServices: credential = {0}", new EntityDumper(credential, "Password"));
                DebugFormat("discoveryGetServices: system = {0}", new EntityDumper(system));
                Contract.IsNotNull(credential, "credential");
                Contract.IsNotNull(system, "system");
                string userName = GetWindowsUserName(credential.Get("UserName"));
                string password = credential.Get("Password");
                List<DataEntity> discoveredServices;
                try
                {
                    discoveredServices = ManagedClients.WinService.GetWindowsServices(userName, password, system.Get(ComputerFields.FQDN), true);
                }
                catch (InvalidOperationException ex)
                {
                    var innerEx = ex.InnerException as Win32Exception;
                    if (innerEx != null)
                    {
                        DebugFormat("discoveryGetServices: win32 HRESULT: {0:x}", innerEx.HResult);
                        // Native code 5 is the one this method reports as "Access denied"; it is
                        // rewrapped as AuthenticationException, while other failures are rethrown
                        // unchanged. Both still end in the outer catch.
                        if (innerEx.NativeErrorCode == 5)
                        {
                            throw new AuthenticationException("Access denied", ex);
                        }
                    }
                    throw;
                }
                foreach (DataEntity entity in discoveredServices)
                {
                    // Each entity gets the service name as SubKey, DontPublish false, the scan
                    // time in UTC, and a "runas" field carrying the account the service reports.
                    DataEntity service = new DataEntity();
                    service.Set(SubscriptionFields.DontPublish, false);
                    service.Set(SubscriptionFields.ComputerID, system.RowKey);
                    service.Set(SubscriptionFields.SubKey, entity.Get("ServiceName"));
                    service.Set(SubscriptionFields.DisplayName, entity.Get("DisplayName"));
                    service.Set(SubscriptionFields.SubType, SubscriptionType.WindowsService);
                    service.Set(SubscriptionFields.LastScanDate, DateTime.UtcNow);
                    service.Set("runas", entity.Get("runas"));
                    services.Add(service);
                }
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetServices: caught exception: {0}", ex.Message);
            }
            return ConvertToInstance(services);
        }

        /// <summary>
        /// Same shape as discoveryGetServices for scheduled tasks, except the user name is split
        /// into user and domain parts instead of being prefixed, and only tasks with group,
        /// password, service-account or S4U logon types are requested. The inner handlers only add
        /// a log line suited to the error kind and rethrow; the outer catch turns every failure
        /// into an empty list.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetScheduledTasks(Jint.Native.JsInstance credentialInstance, Jint.Native.JsInstance systemInstance)
        {
            var tasks = new List<DataEntity>();
            try
            {
                var credential = ConvertToClr<DataEntity>(credentialInstance);
                var system = ConvertToClr<DataEntity>(systemInstance);
                DebugFormat("discoveryGetScheduledTasks: credential = {0}", new EntityDumper(credential, "Password"));
                DebugFormat("discoveryGetScheduledTasks: system = {0}", new EntityDumper(system));
                Contract.IsNotNull(credential, "credential");
                Contract.IsNotNull(system, "system");
                string userName = credential.Get("UserName");
                string password = credential.Get("Password");
                List<WindowsScheduledTask> discoveredTasks = null;
                var hostname = system.Get(ComputerFields.FQDN);
                try
                {
                    string domainName;
                    //Need to set username and domain name
                    GetWindowsUserNameAndDomain(ref userName, out domainName);
                    var taskLogonTypes = WindowsScheduledTaskLogonType.Group | WindowsScheduledTaskLogonType.Password | WindowsScheduledTaskLogonType.ServiceAccount | WindowsScheduledTaskLogonType.S4U;
                    discoveredTasks = WindowsScheduledTaskHelper.GetScheduledTasks(userName, password, hostname, domainName, taskLogonTypes);
                }
                catch (ConnectorOperationException ex)
                {
                    if (ex.InnerException is AdminAuthenticationException)
                    {
                        DebugFormat("Access denied when discovering scheduled tasks for {0} using {1}", hostname, userName);
                    }
                    else
                    {
                        DebugFormat("Unknown connector error occurred when discovering scheduled tasks for {0}. {1}", hostname, ex.InnerException);
                    }
                    throw;
                }
                catch (COMException ex)
                {
                    // One specific COM error code gets its own "rejected" log line; all other COM
                    // errors log their message.
                    if (ex.ErrorCode == -2147024846)
                    {
                        DebugFormat("Request was rejected while discovering scheduled tasks for {0}", hostname);
                    }
                    else
                    {
                        DebugFormat("Unknown error occurred when discovering scheduled tasks for {0}. {1}", hostname, ex.Message);
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    DebugFormat("Access denied when discovering scheduled tasks for {0} as {1}. {2}", hostname, userName, ex.Message);
                    throw;
                }

                // The task path becomes SubKey and the task's user id becomes "runas".
                foreach (var entity in discoveredTasks)
                {
                    DataEntity task = new DataEntity();
                    task.Set(SubscriptionFields.SubType, SubscriptionType.ScheduledTask);
                    task.Set(SubscriptionFields.DontPublish, false);
                    task.Set(SubscriptionFields.ComputerID, system.RowKey);
                    task.Set(SubscriptionFields.SubKey, entity.Path);
                    task.Set(SubscriptionFields.DisplayName, entity.DisplayName);
                    task.Set(SubscriptionFields.LastScanDate, DateTime.UtcNow);
                    task.Set("runas", entity.UserId);
                    tasks.Add(task);
                }
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetScheduledTasks: caught exception: {0}", ex.Message);
            }
            return ConvertToInstance(tasks);
        }

        /// <summary>
        /// Lists IIS application pools in the same way as the scheduled-task reader, with the same
        /// split credential and error logging. A null pool list from the helper is treated as a
        /// failure, and every failure ends in the outer catch.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetIISApplicationPools(Jint.Native.JsInstance credentialInstance, Jint.Native.JsInstance systemInstance)
        {
            var pools = new List<DataEntity>();
            try
            {
                var credential = ConvertToClr<DataEntity>(credentialInstance);
                var system = ConvertToClr<DataEntity>(systemInstance);
                DebugFormat("discoveryGetIISApplicationPools: credential = {0}", new EntityDumper(credential, "Password"));
                DebugFormat("discoveryGetIISApplicationPools: system = {0}", new EntityDumper(system));
                Contract.IsNotNull(credential, "credential");
                Contract.IsNotNull(system, "system");
                string domainName;

                string userName = credential.Get("UserName");
                string password = credential.Get("Password");
                List<CPSApplicationPool> discoveredPools;
                var hostname = system.Get(ComputerFields.FQDN);
                try
                {
                    //Determine username and domain name is of the format username@domain or domain\username
                    GetWindowsUserNameAndDomain(ref userName, out domainName);
                    discoveredPools = IISManagementHelper.GetApplicationPools(userName, password, hostname, domainName);
                }
                catch (ConnectorOperationException ex)
                {
                    if (ex.InnerException is AdminAuthenticationException)
                    {
                        DebugFormat("Access denied when discovering IIS application pools for {0} using {1}", hostname, userName);
                    }
                    else
                    {
                        DebugFormat("Unknown connector error occurred when discovering IIS application pools for {0}. {1}", hostname, ex.InnerException);
                    }
                    throw;
                }
                catch (COMException ex)
                {
                    if (ex.ErrorCode == -2147024846)
                    {
                        DebugFormat("Request was rejected while discovering IIS application pools for {0}", hostname);
                    }
                    else
                    {
                        DebugFormat("Unknown error occurred when discovering IIS application pools for {0}. {1}", hostname, ex.Message);
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    DebugFormat("Access denied when discovering IIS application pools for {0} as {1}. {2}", hostname, userName, ex.Message);
                    throw;
                }

                if (discoveredPools != null)
                {
                    foreach (CPSApplicationPool pool in discoveredPools)
                    {
                        var runAsUser = pool.IdentityType;
                        if (runAsUser.Contains("\\"))
                        {
                            string[] useridrevised = runAsUser.Split('\\');
                            if (IsValidIPAddress(useridrevised[0]))
                            {
                                runAsUser = useridrevised[1];
                                DebugFormat("IPaddress\\accountname is not a valid format. Using only accountname to look up account \"{1}\".", pool.IdentityType, runAsUser);
                            }
                        }
                        // Both SubKey and DisplayName are the pool name.
                        DataEntity task = new DataEntity();
                        task.Set(SubscriptionFields.SubType, SubscriptionType.IISApplicationPool);
                        task.Set(SubscriptionFields.DontPublish, false);
                        task.Set(SubscriptionFields.ComputerID, system.RowKey);
                        task.Set(SubscriptionFields.SubKey, pool.Name);
                        task.Set(SubscriptionFields.DisplayName, pool.Name);
                        task.Set(SubscriptionFields.LastScanDate, DateTime.UtcNow);
                        task.Set("runas", runAsUser);
                        pools.Add(task);
                    }
                    // Success returns here; the later return is reached only through the catch and
                    // then carries whatever pools were added before the failure.
                    return ConvertToInstance(pools);
                }
                else
                { throw new Exception("GetApplicationPools returned unexpected null result"); }
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetIISApplicationPools: caught exception: {0}", ex.Message);
            }
            return ConvertToInstance(pools);
        }

        /// <summary>
        /// Returns true when the name is in SYSTEM_ACCOUNT_NAMES, compared ignoring case, or starts
        /// with "NT SERVICE\" in any case. For example "network service" and "NT
        /// SERVICE\MSSQLSERVER" are system accounts, while "CORP\svcsql" is not. A null name throws
        /// and is rethrown to the script.
        /// </summary>
        private Jint.Native.JsInstance discoveryIsSystemAccount(string accountName)
        {
            try
            {
                if (accountName == null)
                    throw new ArgumentException("account may not be null", "accountName");

                //if either explicitly in the list of system names, or it has a prefix, consider it a system account name
                var systemAccount = SYSTEM_ACCOUNT_NAMES.Contains(accountName) || accountName.StartsWith(VIRTUAL_SERVICE_ACCOUNTNAME_STARTSWITH, StringComparison.OrdinalIgnoreCase);
                return ConvertToInstance(systemAccount);
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryIsSystemAccount: caught exception: {0}", ex);
                throw;
            }
        }
        /// <summary>
        /// Looks up the account a discovered service runs as and returns a reduced account entity,
        /// or null if the searcher finds nothing. Lookup errors are logged and rethrown to the
        /// script.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetAccountInfo(Jint.Native.JsInstance credentialInstance, Jint.Native.JsInstance systemInstance, Jint.Native.JsInstance serviceInstance)
        {
            try
            {
                var credential = ConvertToClr<DataEntity>(credentialInstance);
                var system = ConvertToClr<DataEntity>(systemInstance);
                var service = ConvertToClr<DataEntity>(serviceInstance);
                DebugFormat("discoveryGetAccountInfo: credential = {0}", new EntityDumper(credential, "Password"));
                DebugFormat("discoveryGetAccountInfo: system = {0}", new EntityDumper(system));
                DebugFormat("discoveryGetAccountInfo: service = {0}", new EntityDumper(service));
                Contract.IsNotNull(credential, "credential");
                Contract.IsNotNull(system, "system");
                Contract.IsNotNull(service, "service");
                string userName = GetWindowsUserName(credential.Get("UserName"));
                string password = credential.Get("Password");

                // is the service account a domain account or local account?
                bool isAgentDomainAccount = IsDomainAccount(userName);
                string runAsAccount = service.Get("runas");
                // The first label of the computer name is treated as its local domain: Name
                // "web01.corp.local" gives "web01", so a run-as of "WEB01\svc" counts as local
                // while "CORP\svc" counts as a domain account.
                string computerDomain = system.Get(ComputerFields.Name).Split(new[] { '.' }).FirstOrDefault();
                bool isServiceDomainAccount = IsDomainAccount(runAsAccount, computerDomain);

                // if service account is a domain account but agent user is local account, use the domain credential
                var searcher = (!isAgentDomainAccount && isServiceDomainAccount) ? new AccountSearcher(null, null) : new AccountSearcher(userName, password);
                // The searcher gets null user and password only when the agent credential is local
                // and the service account is in a domain; otherwise it uses the agent credential.
                // The account is then looked up by run-as name on the system's FQDN.
                var account = searcher.FindAccount(system.Get(ComputerFields.FQDN), runAsAccount);

                if (account == null)
                {
                    return new Jint.Native.JsNull();
                }

                // CSP should never provide PasswordLastSet by discovery
                var accountEntity = DataEntity.MarshalFrom(account);
                var serviceAccount = new DataEntity();
                // Both Name and SamAccountName come from SamAccountName and ObjectGuid comes from
                // UniqueId; Type, DomainName and DomainUniqueId are copied as they are, and
                // nothing else from the account entity is passed on.
                serviceAccount.Set(AccountFields.Name, accountEntity.Get("SamAccountName"));
                serviceAccount.Set(AccountFields.SamAccountName, accountEntity.Get("SamAccountName"));
                serviceAccount.Set(AccountFields.UserPrincipalName, accountEntity.Get("UserPrincipalName"));
                serviceAccount.Set(AccountFields.ObjectGuid, accountEntity.Get("UniqueId"));
                serviceAccount.Copy(accountEntity, "Type");
                serviceAccount.Copy(accountEntity, "DomainName");
                serviceAccount.Copy(accountEntity, "DomainUniqueId");
                return ConvertToInstance(serviceAccount);
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetAccountInfo: caught exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the members of the local Administrators and Users groups on the system's FQDN and
        /// returns them as local account entities, administrators first. A name in both groups
        /// appears once, flagged as administrator, because Users members are filtered against the
        /// administrator list. Errors are logged and rethrown.
        /// </summary>
        private Jint.Native.JsInstance discoveryGetLocalAccounts(Jint.Native.JsInstance credentialInstance, Jint.Native.JsInstance systemInstance)
        {
            try
            {
                var credential = ConvertToClr<DataEntity>(credentialInstance);
                var system = ConvertToClr<DataEntity>(systemInstance);

                DebugFormat("discoveryGetLocalAccounts: credential = {0}", new EntityDumper(credential, "Password"));
                DebugFormat("discoveryGetLocalAccounts: system = {0}", new EntityDumper(system));

                Contract.IsNotNull(credential, "credential");
                Contract.IsNotNull(system, "system");

                var fqdn = system.Get(ComputerFields.FQDN);

                string userName = GetWindowsUserName(credential.Get("UserName"));
                string password = credential.Get("Password");

                var localAccountSearcher = new LocalAccountSearcher(fqdn, userName, password);

                var administratorAccounts = localAccountSearcher.GetLocalGroupMembers("Administrators");
                // Contains uses default string equality, so a name is filtered out only when it is
                // spelled and cased the same in both groups.
                var userAccounts = localAccountSearcher.GetLocalGroupMembers("Users").Where(a => !administratorAccounts.Contains(a)).ToList();

                var discoveredAccounts = administratorAccounts.Select(accountName =>
                {
                    var serviceAccount = new DataEntity();
                    serviceAccount.Set("Type", "Local");
                    serviceAccount.Set(AccountFields.Name, accountName);
                    serviceAccount.Set(AccountFields.SamAccountName, accountName);
                    serviceAccount.Set(AccountFields.IsAdministrator, true);
                    return serviceAccount;
                }).ToList();
                discoveredAccounts.AddRange(userAccounts.Select(accountName =>
                {
                    var serviceAccount = new DataEntity();
                    serviceAccount.Set("Type", "Local");
                    serviceAccount.Set(AccountFields.Name, accountName);
                    serviceAccount.Set(AccountFields.SamAccountName, accountName);
                    serviceAccount.Set(AccountFields.IsAdministrator, false);
                    return serviceAccount;
                }));

                return ConvertToInstance(discoveredAccounts);
            }
            catch (Exception ex)
            {
                DebugFormat("discoveryGetLocalAccounts: caught exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Script messages are passed as a format argument, so braces inside the message text are
        /// not read as placeholders.
        /// </summary>
        private void warn(string message)
        {
            m_logger?.WarnFormat("{0}", message);
        }
        private void info(string message)
        {
            m_logger?.InfoFormat("{0}", message);
        }
        private void trace(string message)
        {
            m_logger?.DebugFormat("{0}", message);
        }

        // Takes all forms of username (domain\username, username@domain, .\username, username).
        // Returns the username with '.\' prepended if no separator found
        private static string GetWindowsUserName(string userName)
        {
            // .\administrator is a valid name, but administrator is not
            var containsSeparator = userName.Contains('\\') || userName.Contains('@');
            return containsSeparator ? userName : @".\" + userName;
        }

        private static void GetWindowsUserNameAndDomain(ref string userName, out string domainName)
        {
            domainName = null;
            string[] arrUser = userName.Split('@');
            string[] arrUserRevised = userName.Split('\\');

            if (arrUser.Length == 2)
            {
                userName = arrUser[0];
                domainName = arrUser[1];
                return;
            }
            if (arrUserRevised.Length == 2)
            {
                userName = arrUserRevised[1];
                domainName = arrUserRevised[0];
                return;
            }
            if (arrUserRevised.Length == 1)
            {
                // If no domain entry then it is a local account for the connector
                domainName = ".";
            }
        }

        /// <summary>
        /// Reports a domain account when the domain part is not "." and, if a machine name is
        /// given, differs from it ignoring case. "bob" and ".\bob" are local, "CORP\bob" is a
        /// domain account, and with machine name "web01" the name "WEB01\bob" is local. The split
        /// changes only the local copy of accountName.
        /// </summary>
        private bool IsDomainAccount(string accountName, string machineName = null)
        {
            string domainName;
            GetWindowsUserNameAndDomain(ref accountName, out domainName);
            return (domainName != "." && (machineName == null || !string.Equals(machineName, domainName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Accepts an IPv4 literal as is, rejects a literal of any other family such as "::1", and
        /// resolves a host name to the first IPv4 address in its list, throwing when there is none.
        /// </summary>
        private IPAddress GetIpAddress(string hostNameOrAddress)
        {
            IPAddress ipAddress;
            if (IPAddress.TryParse(hostNameOrAddress, out ipAddress))
            {
                // Since the address is specified explicitly as an IP address, make sure it is an IPv4 address
                if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
                {
                    throw new Exception(String.Format("Address family {0} for {1} is not supported", ipAddress.AddressFamily, hostNameOrAddress));
                }
            }
            else
            {
                ipAddress = Dns.GetHostEntry(hostNameOrAddress).AddressList?.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (ipAddress == null)
                {
                    throw new Exception(String.Format("Unable to find IPv4 address(es) for {0}", hostNameOrAddress));
                }
            }
            return ipAddress;
        }

        /// <summary>
        /// Starts an asynchronous connect and waits up to the timeout. A wait that times out gives
        /// false; the client is closed in every case, which abandons an attempt still pending.
        /// </summary>
        private bool IsPortOpen(IPAddress ipAddress, int port, TimeSpan timeout)
        {
            Contract.IsNotNull(ipAddress, "ipAddress");
            Contract.IsGreaterThan(port, 0, "port");
            bool ret;
            using (var tcpclient = new TcpClient())
            {
                try
                {
                    var result = tcpclient.BeginConnect(ipAddress, port, null, null);
                    using (var wait = result.AsyncWaitHandle)
                    {
                        if (wait.WaitOne(timeout, false))
                        {
                            // A signaled handle only means the attempt finished; EndConnect tells
                            // success from refusal by throwing SocketException, which the catch
                            // maps to false.
                            tcpclient.EndConnect(result);
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                }
                catch (SocketException)
                {
                    ret = false;
                }
                finally
                {
                    tcpclient.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Starts one connection attempt per port at once and collects, in completion order, the
        /// ports whose connect callback succeeds. Waiting ends when every attempt has finished,
        /// when the shared timeout runs out, or when an open port is on the stop list. For ports
        /// [22, 135, 445], stop list [22] and a five-second timeout, if 22 connects first the loop
        /// stops and returns 22 plus any port whose callback already ran.
        /// </summary>
        private List<int> ArePortsOpen(IPAddress ipAddress, List<int> portList, List<int> portStopList, TimeSpan timeout)
        {
            Contract.IsNotNull(ipAddress, "ipAddress");
            Contract.IsNotNull(portList, "portList");
            Contract.IsGreaterThan(portList.Count, 0, "Port list must contain at least one port");

            List<int> openPorts = new List<int>();
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            List<TcpClient> tcpConnections = new List<TcpClient>();
            bool stop = false;

            foreach (var portVar in portList)
            {
                // Copies the loop variable so each callback logs and adds its own port.
                var port = portVar;
                var tcpConnection = new TcpClient();
                tcpConnections.Add(tcpConnection);
                try
                {
                    // The callback runs on a worker thread. EndConnect throws for refused or
                    // closed connections and the empty catch just leaves that port out. openPorts
                    // and stop are shared with the waiting loop, so both are touched only under
                    // the openPorts lock.
                    var result = tcpConnection.BeginConnect(ipAddress, port, ar =>
                    {
                        try
                        {
                            // Locking on the client pairs with the lock in the cleanup loop, so
                            // EndConnect and Close never run on the same client at once.
                            lock (tcpConnection)
                            {
                                tcpConnection.EndConnect(ar);
                            }
                            lock (openPorts)
                            {
                                DebugFormat("ArePortsOpen - port {0} is open", port);
                                openPorts.Add(port);
                                if (portStopList != null && portStopList.Contains(port))
                                {
                                    DebugFormat("ArePortsOpen - port {0} is on stop list", port);
                                    stop = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }, null);

                    // Only attempts that started get a handle; a port whose BeginConnect threw is
                    // logged and never waited for.
                    waitHandles.Add(result.AsyncWaitHandle);
                }
                catch (Exception ex)
                {
                    DebugFormat("ArePortsOpen - caught exception for port {0}: {1}", port, ex);
                }
            }

            // Wait for all the checks to succeed, until the first check succeeds (for the link check) or until the timeout
            var sw = Stopwatch.StartNew();
            while (true)
            {
                DebugFormat("Checking for all wait handles signaled");
                // A zero timeout makes WaitAll a non-blocking test of whether every remaining
                // attempt has finished.
                if (waitHandles.Count == 0 || WaitHandle.WaitAll(waitHandles.ToArray(), 0))
                {
                    DebugFormat("All port checks completed");
                    break;
                }
                // Time left is measured from a single stopwatch start, so the whole loop, not each
                // wait, is bounded by the timeout.
                var remainingTimeout = timeout - sw.Elapsed;
                if (remainingTimeout <= TimeSpan.Zero)
                {
                    DebugFormat("No more remaining time to check ports");
                    break;
                }
                DebugFormat("Checking for any wait handles signaled");
                var index = WaitHandle.WaitAny(waitHandles.ToArray(), remainingTimeout);
                if (index == WaitHandle.WaitTimeout)
                {
                    DebugFormat("Timed out waiting for port checks to complete");
                    break;
                }
                // The signaled handle is closed and dropped so the next WaitAny cannot return it
                // again.
                waitHandles[index].Close();
                waitHandles.RemoveAt(index);
                lock (openPorts)
                {
                    if (stop)
                    {
                        DebugFormat("Found open port on stop list");
                        break;
                    }
                }
            }
            List<int> retOpenPorts;
            lock (openPorts)
            {
                // A copy is taken under the lock because callbacks of attempts still pending can
                // keep adding to openPorts after the loop exits.
                retOpenPorts = new List<int>(openPorts);
            }
            // Close all WaitHandles and Tcp Connections.
            foreach (var wh in waitHandles)
            {
                wh.Close();
            }
            // Closing the clients ends any attempts still in progress.
            foreach (var tcp in tcpConnections)
            {
                lock (tcp)
                {
                    tcp.Close();
                }
            }
            return retOpenPorts;
        }

        /// <summary>
        /// Trims the value, then checks it against the time zones known on the machine this code
        /// runs on. A known id returns that zone's StandardName rather than the id itself; a blank
        /// value or an unknown id returns null and is logged with the formatted source label.
        /// </summary>
        private string VerifyTimeZone(string value, string fqdn, string format, params object[] args)
        {
            string formatDescription = format == null ? null : string.Format(format, args);
            if (String.IsNullOrWhiteSpace(value))
            {
                DebugFormat("No time zone retrieved from {0} by {1}", fqdn, formatDescription);
                return null;
            }
            // NUL characters as well as whitespace are trimmed so they do not make the id lookup
            // fail.
            value = value.Trim(new char[] { ' ', '\t', '\0', '\r', '\n' });
            try
            {
                // Checks if the time zone is known - throws TimeZoneNotFoundException if not
                var timeZone = TimeZoneInfo.FindSystemTimeZoneById(value);
                // We need to send the macosx/ubuntu builtin time zone identifier into the database
                // Since when the connector is in macos/ubuntu, we will use the time zone identifier as the key to read from win2tz.xml
                // It is a bug in the initial implementation
                var builtinTimeZone = timeZone.StandardName;
                DebugFormat("Discovered time zone '{0}' from {1} by {2}", builtinTimeZone, fqdn, formatDescription);
                return builtinTimeZone;
            }
            catch (TimeZoneNotFoundException ex)
            {
                // TimeZoneNotFoundException is fairly common right now - this is because we use the platform-specific format, but we don't
                // actually validate that the connector platform = the discovey platform.   We should - somehow.
                DebugFormat("Unknown time zone '{0}' from {1} by {2}: {3}", value, fqdn, formatDescription, ex.Message);
                return null;
            }
        }

        private static bool IsValidIPAddress(string address)
        {
            if (!string.IsNullOrWhiteSpace(address) && (address.Contains('.') || address.Contains(':')))
            {
                System.Net.IPAddress ipAddressobj;
                if (System.Net.IPAddress.TryParse(address, out ipAddressobj))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Runs the action with each credential in list order and returns the first credential for
        /// which it does not throw. AuthenticationException and UnauthorizedAccessException move on
        /// to the next credential, while any other exception stops the loop and propagates. A null
        /// or empty list throws at once.
        /// </summary>
        private DataEntity DoWithCredentials(List<DataEntity> credentials, Action<DataEntity> action)
        {
            if (credentials == null || credentials.Count == 0)
            {
                throw new Exception("Missing credentials");
            }
            Exception lastEx = null;
            foreach (DataEntity credential in credentials)
            {
                string userName = credential.Get("UserName");
                try
                {
                    action(credential);
                    return credential;
                }
                catch (AuthenticationException ex)
                {
                    DebugFormat("DoWithCredential: action with userName {0} failed authentication: {1}", userName, ex);
                    lastEx = ex;
                }
                catch (UnauthorizedAccessException ex)
                {
                    DebugFormat("DoWithCredential: action with userName {0} unauthorized: {1}", userName, ex);
                    lastEx = ex;
                }
                catch (Exception ex)
                {
                    DebugFormat("DoWithCredential: action with userName {0} failed: {1}", userName, ex);
                    throw;
                }
            }
            if (lastEx != null)
            {
                // Only the last credential's failure is surfaced; the earlier ones appear only in
                // the debug log.
                throw lastEx;
            }
            throw new Exception("Unexpected missing exception"); // this should never happen -credentials was checked above
        }
        /// <summary>
        /// Debug output from the base class and from every callback here goes to this instance's
        /// logger at debug level.
        /// </summary>
        protected override void DebugFormat(string format, params object[] args)
        {
            m_logger?.DebugFormat(format, args);
        }
    }
}
