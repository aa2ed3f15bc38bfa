/*
 * Client for a local configuration service that is reached over the named pipe
 * DzMfaConfigPipeServer. Each Connection works while holding a named mutex: it installs and starts
 * the service if needed, connects with impersonation, and registers with an InUse=true message. On
 * Dispose it sends InUse=false and, when the reply reports zero current users, stops and
 * uninstalls the service. The static helpers each open a Scope, make one typed request/reply
 * exchange and return a field of the reply. While a Context is alive, a finishing Scope can park
 * its connection there instead of closing it, and the last Context to be disposed closes it.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData;
using static Zalmevik.DirectAuthorize.Agent.Common.OfflineMfaDiagnostics;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using Connector = Zalmevik.DirectAuthorize.Agent.Common.Connector;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class ConfigClient : IDisposable
    {
        /// <summary>
        /// This is used both as the name opened with ServiceController and as the executable file
        /// name combined with the working directory. StartService installs from that exe path and
        /// then opens the service by this same string.
        /// </summary>
        public const string SERVICE_NAME = "Zalmevik.DirectAuthorize.Mfa.Config.exe";
        public const string PIPE_NAME = "DzMfaConfigPipeServer";
        private const string MUTEX_NAME = "Zalmevik_DZWin_ConfigClient";
        /// <summary>
        /// Passed to NamedPipeClientStream.Connect. If the server pipe is not available within 15
        /// s, Connect throws TimeoutException and the Connection constructor fails.
        /// </summary>
        private const int CONNECT_TIMEOUT = 15*1000; // in millseconds

        /// <summary>
        /// Reference-counted holder that can keep one Connection open across several Scope calls.
        /// All of its state is static, so every Context in the process shares the count and the
        /// single parked connection; m_mutex guards both.
        /// </summary>
        public class Context : IDisposable
        {

            private static object m_mutex = new object();
            private static int m_count = 0;
            private static Connection m_connection;
            private bool m_disposed = false;

            /// <summary>
            /// Each new Context raises the shared count, and Push accepts connections until the
            /// count falls back to zero.
            /// </summary>
            public Context()
            {
                lock (m_mutex)
                {
                    m_count++;
                }
            }

            ~Context()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only an explicit Dispose lowers the count; the finalizer path skips it, so a Context
            /// that is never disposed keeps the count raised. When the count reaches zero, any
            /// parked connection is disposed, and that Dispose may stop the service.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (m_disposed)
                    return;

                if (disposing)
                {
                    lock (m_mutex)
                    {
                        if (--m_count <= 0)
                            InternalStop();
                    }
                }

                m_disposed = true;
            }
            /// <summary>
            /// Disposes the parked connection whatever the count is; the count is left unchanged,
            /// so a later Scope can park a new connection.
            /// </summary>
            public static void Stop()
            {
                lock (m_mutex)
                {
                    InternalStop();
                }
            }
            private static void InternalStop()
            {
                if (m_connection != null)
                {
                    m_connection.Dispose();
                    m_connection = null;
                }
            }
            /// <summary>
            /// Accepts the connection only when nothing is parked and at least one Context is
            /// alive. With a count of 2 and an empty slot, the first Scope to finish parks its
            /// connection and gets true; a second Scope gets false and disposes its own connection.
            /// </summary>
            internal static bool Push(Connection connection)
            {
                lock (m_mutex)
                {
                    if (m_connection == null && m_count > 0)
                    {
                        m_connection = connection;
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Holds the pipe to the config service and the named mutex used around its start and stop.
        /// m_connected becomes true only after the InUse=true registration succeeds, and it decides
        /// whether disposal sends the matching InUse=false.
        /// </summary>
        internal class Connection : IDisposable
        {
            private readonly string m_currentDir = null;
            private NamedPipeClientStream m_namedPipeClientStream;
            private NamedMutex m_mutex;
            private bool m_connected = false;
            private bool m_disposed;

            public Connection(string currentDir)
            {
                this.m_currentDir = currentDir;
                m_mutex = new NamedMutex(MUTEX_NAME, true);
                try
                {
                    // Service start, pipe connect and registration all run inside a scope on the
                    // named mutex. MutexDispose takes the same scope around unregistering and
                    // stopping, so one client's startup cannot interleave with another's shutdown.
                    using (new NamedMutex.Scope(m_mutex))
                    {
                        StartService(m_currentDir);

                        // TokenImpersonationLevel.Impersonation lets the server side act with this
                        // client's Windows identity.
                        m_namedPipeClientStream = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);

                        m_namedPipeClientStream.Connect(CONNECT_TIMEOUT);

                        Log.Verbose("Connected to config service.");

                        UseConfigServiceRequest request = new UseConfigServiceRequest()
                        {
                            InUse = true
                        };

                        // The reply content is not read. ExchangeMessage throws if the server
                        // answers with any other message type, and in that case m_connected stays
                        // false.
                        ExchangeMessage<UseConfigServiceReply>(request);
                        m_connected = true;
                    }
                }
                catch
                {
                    // Any failure tears the connection down before rethrowing. Because m_connected
                    // is still false, MutexDispose only releases the mutex and sends neither
                    // InUse=false nor a stop.
                    MutexDispose();
                    PipeClientDispose();
                    throw;
                }
            }

            ~Connection()
            {
                // The finalizer should not reference other finalizable objects
                // Do not provide Dispose going through the finalizer thread since the
                // finalizer thread is shared across all .NET finalizable objects
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                // No need for the Garbage Collector to call the finalizer
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Mutex cleanup must run before the pipe is closed, because it sends the InUse=false
            /// message over that pipe. The finalizer path only sets m_disposed.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (m_disposed)
                    return;

                if (disposing)
                {
                    MutexDispose();
                    PipeClientDispose();
                }

                m_disposed = true;
            }

            private void MutexDispose()
            {
                if (m_mutex != null && m_connected)
                {
                    using (new NamedMutex.Scope(m_mutex))
                    {
                        UseConfigServiceRequest request = new UseConfigServiceRequest()
                        {
                            InUse = false
                        };

                        UseConfigServiceReply reply = ExchangeMessage<UseConfigServiceReply>(request);
                        // A CurrentUser of zero in the reply makes this client stop, kill and
                        // uninstall the service while it still holds the mutex. Any other value
                        // leaves the service running.
                        if (reply.CurrentUser == 0)
                        {
                            StopService(m_currentDir);
                        }
                    }
                }
                if (m_mutex != null)
                {
                    m_mutex.Dispose();
                    m_mutex = null;
                }
            }

            private void PipeClientDispose()
            {
                if (m_namedPipeClientStream != null)
                {
                    m_namedPipeClientStream.Dispose();
                    m_namedPipeClientStream = null;
                }
            }

            /// <summary>
            /// Writes the serialized request and flushes it, then waits with WaitForPipeDrain until
            /// the server has read every byte. After that it reads one message back. A reply whose
            /// type is not T throws an Exception naming the received type and content.
            /// </summary>
            public T ExchangeMessage<T>(ConfigMessage request) where T : ConfigMessage
            {
                byte[] buffer = request.ToByteArray();
                m_namedPipeClientStream.Write(buffer, 0, buffer.Length);
                m_namedPipeClientStream.Flush();
                m_namedPipeClientStream.WaitForPipeDrain();

                ConfigMessage received = ConfigMessage.DeserializeMessage(m_namedPipeClientStream);
                T reply = received as T;
                if (reply == null)
                {
                    throw new Exception(SafeFormat.Format("Unknown reply type {0}: {1}", received.GetType(), received));
                }

                return reply;
            }

            /// <summary>
            /// A service found in the Stopped state is uninstalled and reinstalled from the exe in
            /// path. If the ServiceController lookup throws, as reading Status does when no such
            /// service exists, the service is treated as not installed. Install and start failures
            /// are only logged, so the constructor goes on to Connect and fails there by timeout
            /// instead.
            /// </summary>
            private static void StartService(string path)
            {
                string serviceName = SERVICE_NAME;
                String serviceExe = System.IO.Path.Combine(path, serviceName);
                Log.Verbose("Installing config service {0}", serviceExe);

                bool serviceInstalled = true;
                try
                {
                    using (ServiceController sc = new ServiceController(serviceName))
                    {
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            ConfigClient.UninstallService(serviceExe);
                            serviceInstalled = false;
                        }
                    }
                }
                catch (Exception)
                {
                    serviceInstalled = false;
                }
                try
                {
                    if (!serviceInstalled)
                    {
                        ManagedInstallerClass.InstallHelper(new string[] { "/logfile=", serviceExe });
                    }
                    using (ServiceController sc = new ServiceController(serviceName))
                    {
                        // Any status other than Running leads to a Start call; an exception from
                        // it is logged by the catch below.
                        if (sc.Status != ServiceControllerStatus.Running)
                        {
                            sc.Start();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Verbose("Failed to start config service: {0}", e);
                }
            }

            /// <summary>
            /// Each step logs its failure and continues, so the service is still uninstalled if the
            /// stop or kill fails. The stop waits at most 30 seconds. Leftover processes named
            /// after the executable are then killed; for SERVICE_NAME that name is
            /// "Zalmevik.DirectAuthorize.Mfa.Config".
            /// </summary>
            private static void StopService(string path)
            {
                string serviceName = SERVICE_NAME;
                String serviceExe = System.IO.Path.Combine(path, serviceName);
                Log.Verbose("Stopping config service {0}", serviceExe);

                try
                {
                    using (ServiceController sc = new ServiceController(serviceName))
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
                catch (Exception e)
                {
                    Log.Verbose("Failed to stop config service: {0}", e);
                }
                try
                {
                    Process[] pl = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(serviceName));
                    foreach (Process p in pl)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch (Exception exn)
                        {
                            Log.Verbose("Failed to stop config service process: {0}", exn);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Verbose("Failed to loop all config service process: {0}", e);
                }
                UninstallService(serviceExe);
            }
        }

        /// <summary>
        /// Per-call connection owner used by the static helpers. Its constructor always opens a new
        /// Connection, so each helper call goes through service start and registration again. On
        /// Dispose the connection is either handed to Context.Push or closed.
        /// </summary>
        private class Scope : IDisposable
        {
            public Connection Connection { get; private set; }
            private bool m_disposed;
            public Scope(string workingDirectory = null)
            {
                if (string.IsNullOrWhiteSpace(workingDirectory))
                {
                    // With no directory given, the folder of the executing assembly is used, so
                    // the config service exe is looked for beside this assembly.
                    workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                this.Connection = new Connection(workingDirectory);
            }
            ~Scope()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only an explicit Dispose, as the using blocks perform, hands over or closes the
            /// connection; a finalized Scope does neither.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (m_disposed)
                    return;

                if (disposing)
                {
                    if (Connection != null)
                    {
                        bool pushed = Context.Push(Connection);
                        if (!pushed)
                        {
                            Connection.Dispose();
                        }
                        Connection = null;
                    }
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Opened in the constructor and used by the instance methods Unenroll and
        /// RemoveRadiusSettings; it is null after Dispose.
        /// </summary>
        private Connection m_connection;

        /// <summary>
        /// Connecting happens here, so creating a ConfigClient can install or start the service,
        /// and it throws if the pipe cannot be reached.
        /// </summary>
        public ConfigClient(string currentDir = null, ICancellationToken cancelToken = null)
        {
            if (string.IsNullOrWhiteSpace(currentDir))
            {
                currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            m_connection = new Connection(currentDir);
        }

        #region IDisposable
        /// <summary>
        /// Repeat calls find m_connection null and do nothing. ConfigClient has no finalizer, so an
        /// instance that is never disposed does not send InUse=false.
        /// </summary>
        public void Dispose()
        {
            if (m_connection != null)
            {
                m_connection.Dispose();
                m_connection = null;
            }
        }
        #endregion

        /// <summary>
        /// Runs the .NET installer helper in uninstall mode for the given exe; any exception is
        /// logged and not rethrown.
        /// </summary>
        private static void UninstallService(string fileName)
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new string[] { "/logfile", "/u", fileName });
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to uninstall and stop config service: {0}", e);
            }
        }

        #region Enroll utils
        public enum EnrollError
        {
            HttpCertificateError,
            ActivationCodeError,
            ExceedLimitedDevices
        }

        /// <summary>
        /// Sends the tenant URL exactly as written, taken from OriginalString rather than the
        /// normalized form, and returns the success flag from the reply. ignoreError is forwarded
        /// as IgnoreHttpsCertError.
        /// </summary>
        public static bool Enroll(Uri tenantUri, bool ignoreError)
        {
            if (tenantUri == null)
                throw new ArgumentNullException(nameof(tenantUri));

            using(Scope scope = new Scope())
            {
                AutoEnrollRequest request = new AutoEnrollRequest();
                request.TenantUrl = tenantUri.OriginalString;
                request.IgnoreHttpsCertError = ignoreError;

                AutoEnrollReply reply = scope.Connection.ExchangeMessage<AutoEnrollReply>(request);
                return reply.Success;
            }
        }

        /// <summary>
        /// Unenroll device.
        /// If succeeds, returns EnrollResult.Success.
        /// Otherwise returns reason code defined in the CloudJoin.EnrollResult structure.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public CloudJoin.EnrollResult Unenroll(Uri tenantUri, bool ignoreError = false)
        {
            if (tenantUri == null)
            {
                throw new ArgumentNullException(nameof(tenantUri));
            }

            UnenrollRequest request = new UnenrollRequest();
            // OriginalString keeps the URL as the caller supplied it, as Enroll does.
            request.TenantUrl = tenantUri.OriginalString;
            request.IgnoreHttpsCertError = ignoreError;

            UnenrollReply reply = m_connection.ExchangeMessage<UnenrollReply>(request);
            return reply.Result;
        }
        #endregion

        #region Diagnostics utils
        /// <summary>
        /// The host-name list from the reply is returned as it arrives, including when it is empty
        /// or null.
        /// </summary>
        public static List<string> GetIwaHostNameForConnectors(string tenant)
        {
            using (Scope scope = new Scope())
            {
                GetConnectorNamesRequest request = new GetConnectorNamesRequest()
                {
                    Tenant = tenant,
                };
                GetConnectorNamesReply reply = scope.Connection.ExchangeMessage<GetConnectorNamesReply>(request);
                return reply.IwaHostNames;
            }
        }

        /// <summary>
        /// Check the identity of R2 server for mfa agent. 
        /// setting ignoreIwaCertError true if you want to skip the cert error between mfa agent and iwa connector.
        /// setting ignoreCloudCertError true if you want to skip the cert error between mfa agent and cloud.
        /// please refer to CheckIdentityConnection method for more information about detailed checking.
        /// </summary>
        public static IdentityCertificate CheckIdentityCertificate(bool forceCheckConnector, bool ignoreIwaCertError, bool ignoreCloudCertError, string tenant, string upnName, SecurityIdentifier userSid, string proxyUrl, string proxyUsername, string proxyEncryptedPasseword)
        {
            using (Scope scope = new Scope())
            {
                // The proxy password is forwarded in the encrypted form it was given in; nothing
                // here decrypts it.
                DiagnosticsIdentityCertRequest request = new DiagnosticsIdentityCertRequest()
                {
                    ForceCheckConnector = forceCheckConnector,
                    IgnoreIwaCertError = ignoreIwaCertError,
                    IgnoreCloudCertError = ignoreCloudCertError,
                    Tenant = tenant,
                    UpnName = upnName,
                    UserSid = userSid,
                    ProxyUrl = proxyUrl,
                    ProxyUserName = proxyUsername,
                    ProxyEncryptedPassword = proxyEncryptedPasseword,
                };

                DiagnosticsIdentityCertReply reply = scope.Connection.ExchangeMessage<DiagnosticsIdentityCertReply>(request);
                return reply.Data;
            }
        }

        /// <summary>
        /// Save a proxy credential of user who runs DzMfaConfigConsole.
        /// </summary>
        /// <param name="proxyUrl">A URL of a proxy server.</param>
        /// <param name="userName">A user name for the proxy server.</param>
        /// <param name="password">A plain text password for the proxy server.</param>
        public static void SaveWebProxyCredentials(string proxyUrl, string userName, string password)
        {
            using (Scope scope = new Scope())
            {
                OfflineSaveProxyCredentialsRequest request = new OfflineSaveProxyCredentialsRequest()
                {
                    ProxyUrl = proxyUrl,
                    UserName = userName,
                    Password = password,
                };

                // The reply is not read, but a reply of another type still makes ExchangeMessage
                // throw, so the call fails loudly on a protocol mismatch.
                OfflineSaveProxyCredentialsReply reply = scope.Connection.ExchangeMessage<OfflineSaveProxyCredentialsReply>(request);
            }
        }

        /// <summary>
        /// Remove a proxy credential if the user who runs DzMfaConfigConsole has same URL.
        /// </summary>
        /// <param name="proxyUrl">A URL of a proxy server.</param>
        public static void RemoveWebProxyCredentials(string proxyUrl)
        {
            using (Scope scope = new Scope())
            {
                RemoveProxyCredentialsRequest request = new RemoveProxyCredentialsRequest()
                {
                    ProxyUrl = proxyUrl,
                };

                // As with saving, only the type of the reply is checked.
                RemoveProxyCredentialsReply reply = scope.Connection.ExchangeMessage<RemoveProxyCredentialsReply>(request);
            }
        }

        /// <summary>
        /// Check the connection of R2 server for mfa agent. 
        /// setting ignoreIwaCertError true if you want to skip the cert error between mfa agent and iwa connector.
        /// 1) Check if there is an HTTPS cert error between DzMfaAgent and the iwa connector. 
        /// 2) Check if there is an HTTP error between DzMfaAgent and the iwa connector.
        /// 3) Check if there is an HTTP error between DzMfaAgent and this authentication cloud pod. This error may be caused by internet connectivity issue or SSL cert automation issue.
        /// </summary>
        public static IdentityConnection CheckIdentityConnection(bool ignoreIwaCertError, string tenant, string upnName, SecurityIdentifier userSid)
        {
            using (Scope scope = new Scope())
            {
                DiagnosticsIdentityConnRequest request = new DiagnosticsIdentityConnRequest()
                {
                    IgnoreIwaCertError = ignoreIwaCertError,
                    Tenant = tenant,
                    UpnName = upnName,
                    UserSid = userSid,
                };

                DiagnosticsIdentityConnReply reply = scope.Connection.ExchangeMessage<DiagnosticsIdentityConnReply>(request);
                return reply.Data;
            }
        }

        /// <summary>
        /// Follows the same pattern as the other diagnostics: one Scope, one request keyed by
        /// tenant, UPN and SID, and the reply's Data returned.
        /// </summary>
        public static RolePermission CheckRolePermission(string tenant, string upnName, SecurityIdentifier userSid)
        {
            using (Scope scope = new Scope())
            {
                DiagnosticsRolePermRequest request = new DiagnosticsRolePermRequest()
                {
                    Tenant = tenant,
                    UpnName = upnName,
                    UserSid = userSid,
                };

                DiagnosticsRolePermReply reply = scope.Connection.ExchangeMessage<DiagnosticsRolePermReply>(request);
                return reply.Data;
            }
        }

        public static DiagnosticsData.Connector CheckConnector(string iwaHostName, string tenant, string upnName, SecurityIdentifier userSid)
        {
            using (Scope scope = new Scope())
            {
                DiagnosticsConnectorRequest request = new DiagnosticsConnectorRequest()
                {
                    Tenant = tenant,
                    UpnName = upnName,
                    UserSid = userSid,
                    IwaHostName = iwaHostName,
                };

                DiagnosticsConnectorReply reply = scope.Connection.ExchangeMessage<DiagnosticsConnectorReply>(request);
                return reply.Data;
            }
        }
        #endregion

        #region CheckMFA utils

        /// <summary>
        /// Get valid connector.
        /// A valid connector means that
        /// 1) it has synced with tenant.
        /// 2) it is available for authentication, at least one can be reach.
        /// </summary>
        public static Connector GetValidConnector(string tenant, string domainName, ConnectorType connectorType, out bool hasCertIssue)
        {
            using (Scope scope = new Scope())
            {
                GetValidConnectorRequest request = new GetValidConnectorRequest()
                {
                    DomainName = domainName,
                    Tenant = tenant,
                    ConnectorType = connectorType,
                };
                GetValidConnectorReply reply = scope.Connection.ExchangeMessage<GetValidConnectorReply>(request);
                // The out flag is set from the reply before returning, so it holds the service's
                // answer even when the returned connector is null.
                hasCertIssue = reply.HttpsCertIssue;
                return reply.Connector;
            }
        }

        /// <summary>
        /// Check if the tenant supports client certificate authentication.
        /// </summary>
        public static bool CheckClientCertAuthentication(string tenant)
        {
            using (Scope scope = new Scope())
            {
                CheckClientCertAuthRequest request = new CheckClientCertAuthRequest()
                {
                    Tenant = tenant,
                };
                CheckClientCertAuthReply reply = scope.Connection.ExchangeMessage<CheckClientCertAuthReply>(request);
                return reply.Success;
            }
        }

        /// <summary>
        /// Get zone installations, with traversal from the inputted Zone FQDN's parent zone all the way up to the tenant root Zone, if anyTest is false, 
        /// and return first pass list of zone tests in a list in order of closest hiearchical zone to tenant root. if anyTest is true, only return zones that pass.
        /// </summary>
        public static List<ZoneInformation> GetHierarchicalZonesInfo(string domainName, bool anyTest)
        {
            using (Scope scope = new Scope())
            {
                GetHierarchicalZoneInfoRequest request = new GetHierarchicalZoneInfoRequest()
                {
                    DomainName = domainName,
                    AnyTest = anyTest,
                };
                GetHierarchicalZoneInfoReply reply = scope.Connection.ExchangeMessage<GetHierarchicalZoneInfoReply>(request);
                return reply.Zones;
            }
        }

        /// <summary>
        /// Get DirectAuthorize installation information, with traversal from the inputted Zone FQDN's up to the tenant root Zone, if anyTest is false, 
        /// and return first pass list of installation information in a list in order of closest hiearchical zone to tenant root. if anyTest is true, only return installation information that passes tests.
        /// </summary>
        public static List<DAInstallationInformation> GetDAInstallationInfo(string domainName, bool anyTest)
        {
            using (Scope scope = new Scope())
            {
                GetDAInstallationInfoRequest request = new GetDAInstallationInfoRequest()
                {
                    DomainName = domainName,
                    AnyTest = anyTest,
                };
                GetDAInstallationInfoReply reply = scope.Connection.ExchangeMessage<GetDAInstallationInfoReply>(request);
                return reply.Installations;
            }
        }

        /// <summary>
        /// Unlike GetValidConnector, no tenant is sent; the lookup is keyed only by domain name,
        /// test mode and connector type.
        /// </summary>
        public static List<Connector> GetAvailableConnectors(string domainName, bool anyTest, ConnectorType connectorType)
        {
            using (Scope scope = new Scope())
            {
                GetAvailableConnectorRequest request = new GetAvailableConnectorRequest()
                {
                    DomainName = domainName,
                    AnyTest = anyTest,
                    ConnectorType = connectorType
                };
                GetAvailableConnectorReply reply = scope.Connection.ExchangeMessage<GetAvailableConnectorReply>(request);
                return reply.Connectors;
            }
        }
        #endregion

        #region OfflineMfa diagnostics utils

        /// <summary>
        /// Get the offline MFA diagnostics data stored.
        /// </summary>
        public static List<EntryData> GetOfflineMfaDiagnosticsData(SerializableSid sid)
        {
            using (Scope scope = new Scope())
            {
                DiagnosticsOfflineMfaRequest request = new DiagnosticsOfflineMfaRequest()
                {
                    User = sid,
                };
                DiagnosticsOfflineMfaReply reply = scope.Connection.ExchangeMessage<DiagnosticsOfflineMfaReply>(request);
                return reply.Data;
            }
        }

        #endregion

        #region Radius Configuration Utils

        /// <summary>
        /// The only static helper that accepts a working directory; a null or blank dir falls back
        /// to the assembly folder inside Scope. The secret is sent already encrypted, and the reply
        /// is only type-checked.
        /// </summary>
        public static void SaveRadiusPreSharedSecret(string encryptedSecret, string dir = null)
        {
            using (Scope scope = new Scope(dir))
            {
                SaveRadiusSharedSecretRequest request = new SaveRadiusSharedSecretRequest()
                {
                    EncryptedSecret = encryptedSecret
                };

                SaveRadiusSharedSecretReply reply = scope.Connection.ExchangeMessage<SaveRadiusSharedSecretReply>(request);
            }
        }

        /// <summary>
        /// Uses the instance connection instead of a Scope, as Unenroll does; the reply is only
        /// type-checked.
        /// </summary>
        public void RemoveRadiusSettings()
        {
            RemoveRadiusSettingsRequest request = new RemoveRadiusSettingsRequest();
            RemoveRadiusSettingsReply reply = m_connection.ExchangeMessage<RemoveRadiusSettingsReply>(request);
        }

        /// <summary>
        /// Returns whether the service reports a shared secret as configured; the secret itself
        /// never comes back.
        /// </summary>
        public static bool CheckSharedSecret()
        {
            using (Scope scope = new Scope())
            {
                DiagnosticSharedSecretRequest request = new DiagnosticSharedSecretRequest();
                DiagnosticSharedSecretReply reply = scope.Connection.ExchangeMessage<DiagnosticSharedSecretReply>(request);
                return reply.Configured;
            }
        }

        /// <summary>
        /// Returns the service's connection test data unchanged; DiagnosticsCheckRadiusConnection
        /// turns it into console output.
        /// </summary>
        public static RadiusConnection CheckRadiusConnection()
        {
            using (Scope scope = new Scope())
            {
                DiagnosticRadiusConnectionRequest request = new DiagnosticRadiusConnectionRequest();
                DiagnosticRadiusConnectionReply reply = scope.Connection.ExchangeMessage<DiagnosticRadiusConnectionReply>(request);
                return reply.Data;
            }
        }

        #endregion
    }
}
