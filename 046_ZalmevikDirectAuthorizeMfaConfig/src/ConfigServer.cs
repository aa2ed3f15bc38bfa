/*
 * Runs a local named-pipe configuration server that reads request messages from clients, routes
 * each one to a handler by its runtime type, and writes the handler's reply back on the same pipe.
 * Start builds the pipe with an access list granting LocalSystem full control and the built-in
 * Administrators group read/write, then loads the audit trail library; Stop unloads the library
 * and disposes the pipe server. For each connection, HandleConnect loops through
 * ProcessRequestMessage, which captures the caller's token, process and session, reads one
 * message, dispatches it and disposes the token; a null result closes the loop. Most handlers
 * catch their own exceptions and still return a failure reply, while the rest let exceptions reach
 * ProcessRequestMessage, which ends the connection. The only state shared across requests and
 * connections is the in-use counter m_user.
 */
using System.Net;
using System.Linq;
using System;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO.Pipes;
using System.IO;
using System.Diagnostics;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Common;
using System.Collections.Generic;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Mdm;
using Zalmevik.DirectAudit.AuditTrail;

namespace Zalmevik.DirectAuthorize.Mfa.Config
{
    internal class ConfigServer
    {
        /// <summary>
        /// Snapshot of the connected caller, rebuilt for every request. ProcessRequestMessage owns
        /// the token and disposes it once the handler returns, so handlers must not keep the token
        /// or the context.
        /// </summary>
        public class ClientContext
        {
            public AccessToken AccessToken { get; set; }
            public int ProcessId { get; set; }
            public int SessionId { get; set; }
            public override string ToString()
            {
                return SafeFormat.Format("(AccessToken.LogonId={0}, ProcessId={1}, SessionId={2})",
                    AccessToken == null ? "<none>" : AccessToken.LogonId.ToString(),
                    ProcessId,
                    SessionId);
            }
        }

        /// <summary>
        /// Together with AdminSid, these are the only principals given allow entries on the pipe; a
        /// null domain SID is accepted for these well-known types.
        /// </summary>
        private static readonly SecurityIdentifier SystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        private static readonly SecurityIdentifier AdminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        /// <summary>
        /// Null until Start creates it, which is why Stop checks it before disposing.
        /// </summary>
        private PipeServer m_server;
        /// <summary>
        /// Net count of in-use reports: InUse true adds 1 and false subtracts 1, with no clamping.
        /// For example, one acquire followed by two releases gives 1, then 0, then -1.
        /// </summary>
        private int m_user = 0;

        /// <summary>
        /// The OR keeps whatever protocols were already enabled and adds TLS 1.0, 1.1 and 1.2.
        /// ServicePointManager is process-wide, so this affects every HTTPS call the process makes,
        /// not only those made by this server.
        /// </summary>
        public ConfigServer()
        {
            // By default, Net clients support TLS v1.0 only, resulting in an error on SSL connection to ZALMEVIK DC.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public void Start()
        {
            Log.Verbose("Starting Mfa configuration pipe server...");
            // Only LocalSystem and Administrators get allow rules. A caller under any other
            // account has no matching entry.
            PipeSecurity security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(SystemSid, PipeAccessRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(AdminSid, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            // The listener count is read from agent settings, and every accepted connection is
            // handed to HandleConnect with the server stream.
            m_server = new PipeServer("DzMfaConfigPipeServer", AgentSettings.ConfigServiceAdminNamedPipeListenerCount, HandleConnect, security);
            Log.Verbose("Mfa configuration pipe server started");

            // The pipe is already listening before this point. A failure to load the audit library
            // is logged and does not stop the server.
            try
            {
                Log.Verbose("Initializing audit trail library");
                AuditTrailEventsLibrary.Load();
                Log.Verbose("Initialized audit trail library");
            }
            catch (Exception e)
            {
                Log.Error("Unable to load audit trail events library: {0}", e);
            }
        }

        public void Stop()
        {
            // A failed unload is only logged, so Stop still goes on to dispose the pipe server.
            try
            {
                AuditTrailEventsLibrary.Unload();
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to cleanly unload audit trail library: {0}", e);
            }

            // m_server is null when Start never ran, or when it threw before the pipe server was
            // assigned.
            if (m_server != null)
                m_server.Dispose();
        }

        /// <summary>
        /// Serves one connection as a series of request/reply pairs, one pair per loop pass, for as
        /// long as the client stays connected. Any exception, for example from writing to a pipe
        /// the client has already closed, is logged and ends only this connection.
        /// </summary>
        protected void HandleConnect(NamedPipeServerStream namedPipeServerStream)
        {
            try
            {
                Log.Verbose("Got client config connection");
                while (namedPipeServerStream.IsConnected)
                {
                    ConfigMessage request_message = ProcessRequestMessage(namedPipeServerStream);
                    if (request_message == null)
                    {
                        // When the connection is better to be released, ProcessRequestMessage returns null
                        break;
                    }

                    // The whole reply is serialized and written in a single call before the next
                    // request is read.
                    WriteData(namedPipeServerStream, request_message.ToByteArray());
                }
            }
            catch (Exception e)
            {
                Log.Error("Unexpected error: {0}", e);
            }
        }

        /// <summary>
        /// Flush pushes out buffered bytes, and WaitForPipeDrain blocks until the client has read
        /// everything written. This keeps request and reply strictly alternating on the pipe.
        /// </summary>
        static private void WriteData(PipeStream pipeStream, byte[] data)
        {
            pipeStream.Write(data, 0, data.Length);
            pipeStream.Flush();
            pipeStream.WaitForPipeDrain();
        }

        /// <summary>
        /// Returns the reply to send, or null to tell HandleConnect to drop the connection. Null is
        /// returned when caller details cannot be read, when reading the message throws
        /// IOException, when a handler throws, or when ClassifyRequestMessage does not recognise
        /// the request type. The caller's identity is captured again for every message, not once
        /// per connection.
        /// </summary>
        private ConfigMessage ProcessRequestMessage(NamedPipeServerStream stream)
        {
            ClientContext context = null;
            try
            {
                // If this throws, no token was created, so there is nothing to dispose before
                // returning.
                context = GetClientContext(stream);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get client information: {0}", ex);
                return null;
            }

            ConfigMessage request_message;
            try
            {
                // The message is read only after the caller context exists, so every dispatched
                // request has an identity attached.
                request_message = ConfigMessage.DeserializeMessage(stream);
            }
            catch (System.IO.IOException)
            {
                context.AccessToken.Dispose();
                return null;
            }

            ConfigMessage response_message = null;
            try
            {
                response_message = ClassifyRequestMessage(request_message, context);
            }
            catch (Exception ex)
            {
                Log.Error("Process message error: {0}", ex);
                return null;
            }
            finally
            {
                context.AccessToken.Dispose();
            }

            return response_message;
        }

        /// <summary>
        /// Builds the context from three sources: the process ID comes from the pipe, the session
        /// ID comes from that process, and the token comes from the pipe client's identity. If the
        /// client process has already exited, Process.GetProcessById throws and the caller drops
        /// the connection.
        /// </summary>
        private ClientContext GetClientContext(NamedPipeServerStream namedPipeServerStream)
        {
            ClientContext context = null;
            int process_id = namedPipeServerStream.GetClientProcessId();

            // Save client info
            using (Process process = Process.GetProcessById(process_id))
            {
                context = new ClientContext
                {
                    AccessToken = new AccessToken(PipeServer.GetClientIdentity(namedPipeServerStream)),
                    ProcessId = process_id,
                    SessionId = process.SessionId
                };
            }
            return context;
        }

        /// <summary>
        /// Dispatches on the request's runtime type, and the first matching test wins. Only the
        /// enroll and unenroll handlers receive the caller context; every other handler runs
        /// without the caller's identity. An unrecognised type yields null, which ends the
        /// connection without sending a reply.
        /// </summary>
        private ConfigMessage ClassifyRequestMessage(ConfigMessage request, ClientContext context)
        {
            if (request is AutoEnrollRequest) return TryAutoEnroll((AutoEnrollRequest)request, context);
            else if (request is UseConfigServiceRequest) return Handle((UseConfigServiceRequest)request);
            else if (request is GetConnectorNamesRequest) return Handle((GetConnectorNamesRequest)request);
            else if (request is DiagnosticsIdentityCertRequest) return Handle((DiagnosticsIdentityCertRequest)request);
            else if (request is DiagnosticsIdentityConnRequest) return Handle((DiagnosticsIdentityConnRequest)request);
            else if (request is DiagnosticsRolePermRequest) return Handle((DiagnosticsRolePermRequest)request);
            else if (request is DiagnosticsConnectorRequest) return Handle((DiagnosticsConnectorRequest)request);
            else if (request is DiagnosticsOfflineMfaRequest) return Handle((DiagnosticsOfflineMfaRequest)request);
            else if (request is OfflineSaveProxyCredentialsRequest) return Handle((OfflineSaveProxyCredentialsRequest)request);
            else if (request is RemoveProxyCredentialsRequest) return Handle((RemoveProxyCredentialsRequest)request);
            else if (request is UnenrollRequest) return Unenroll((UnenrollRequest)request, context);
            else if (request is GetHierarchicalZoneInfoRequest) return Handle((GetHierarchicalZoneInfoRequest)request);
            else if (request is GetDAInstallationInfoRequest) return Handle((GetDAInstallationInfoRequest)request);
            else if (request is GetAvailableConnectorRequest) return Handle((GetAvailableConnectorRequest)request);
            else if (request is GetValidConnectorRequest) return Handle((GetValidConnectorRequest)request);
            else if (request is CheckClientCertAuthRequest) return Handle((CheckClientCertAuthRequest)request);
            else if (request is SaveRadiusSharedSecretRequest) return Handle((SaveRadiusSharedSecretRequest)request);
            else if (request is RemoveRadiusSettingsRequest) return Handle((RemoveRadiusSettingsRequest)request);
            else if (request is DiagnosticSharedSecretRequest) return Handle((DiagnosticSharedSecretRequest)request);
            else if (request is DiagnosticRadiusConnectionRequest) return Handle((DiagnosticRadiusConnectionRequest)request);
            else return null;
        }

        /// <summary>
        /// Auto-joins the device to the tenant given by TenantUrl, using the caller's primary SID
        /// and session. Any exception, including a malformed URL thrown by the Uri constructor, is
        /// turned into Success=false, so a reply is always produced.
        /// </summary>
        private ConfigMessage TryAutoEnroll(AutoEnrollRequest request, ClientContext context)
        {
            Log.Verbose("Starting auto enroll...");

            bool result = false;
            try
            {
                System.Security.Principal.SecurityIdentifier sid = context.AccessToken.PrimarySid.Value;

                CloudJoin cj = CloudJoin.CreateFromCustomTenant(new Uri(request.TenantUrl));
                result = cj.TryAutoJoin(sid, context.SessionId, request.IgnoreHttpsCertError);

                Log.Verbose("Auto enroll done: {0}", result);
            }
            catch (Exception e)
            {
                result = false;
                Log.Error("Auto enroll failed: {0}", e);
            }

            AutoEnrollReply rep = new AutoEnrollReply
            {
                Success = result
            };

            return rep;
        }

        /// <summary>
        /// Result starts as Failed, so any exception thrown before the unenroll call completes
        /// leaves Failed in the reply.
        /// </summary>
        private ConfigMessage Unenroll(UnenrollRequest request, ClientContext context)
        {
            Log.Verbose("Starting unenroll...");

            CloudJoin.EnrollResult result = CloudJoin.EnrollResult.Failed;
            try
            {
                System.Security.Principal.SecurityIdentifier sid = context.AccessToken.PrimarySid.Value;

                CloudJoin cj = CloudJoin.CreateFromCustomTenant(new Uri(request.TenantUrl));
                result = cj.Unenroll(sid, context.SessionId, request.IgnoreHttpsCertError);

                Log.Verbose("Unenroll done: {0}", result);
            }
            catch (Exception e)
            {
                Log.Error("Unenroll failed: {0}", e);
            }

            UnenrollReply rep = new UnenrollReply
            {
                Result = result
            };

            return rep;
        }

        /// <summary>
        /// Returns the connector status list for the tenant. A null or empty tenant URL passes a
        /// null tenant to the helper. A null result from the helper becomes an empty list, while
        /// any exception, such as a malformed URL, gives null. The diagnostics handlers pass this
        /// value straight into CloudHttpService.
        /// </summary>
        static private List<ConnectorStatus> GetConnectors(String tenantUrl)
        {
            try
            {
                var tenant = String.IsNullOrEmpty(tenantUrl) ? null : new Tenant(new Uri(tenantUrl));
                var type = MfaHelper.GetConnectorType();
                return MfaHelper.LoadConnectorStatus(tenant, type) ??
                    new List<ConnectorStatus>();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Read-modify-write of the shared counter with no lock, done once per message; the reply
        /// reports the updated value.
        /// </summary>
        private ConfigMessage Handle(UseConfigServiceRequest request)
        {
            m_user += request.InUse ? 1 : -1;
            return new UseConfigServiceReply { CurrentUser = m_user };
        }

        /// <summary>
        /// Replies with the distinct IWA host names of the tenant's connectors; for example,
        /// connectors on hosts a, a and b give [a, b]. Duplicate removal uses string equality.
        /// </summary>
        private ConfigMessage Handle(GetConnectorNamesRequest request)
        {
            var rep = new GetConnectorNamesReply();
            try
            {
                var connectors = GetConnectors(request.Tenant);
                if (connectors != null)
                {
                    rep.IwaHostNames = connectors.Select(c => c.Connector.IwaHostName).Distinct().ToList();
                }
            }
            catch
            {
                Log.Verbose("Cannot get connectors from AD forest");
            }
            // Ensures the reply never carries a null list: both a null from GetConnectors and a
            // caught exception end up as an empty list.
            rep.IwaHostNames = rep.IwaHostNames ?? new List<string>();
            return rep;
        }

        /// <summary>
        /// Checks the tenant certificate, optionally through a proxy. The proxy password is
        /// decrypted with DPAPI only when a proxy user name is given. Any failure, including
        /// decryption or URL errors, becomes a Failure result whose message list holds the
        /// exception text.
        /// </summary>
        private ConfigMessage Handle(DiagnosticsIdentityCertRequest request)
        {
            Log.Verbose("Starting mfa diagnostics -- tenant-certificate ...");

            DiagnosticsIdentityCertReply rep = new DiagnosticsIdentityCertReply();
            try
            {
                string error;
                // When no proxy user name is given, or when decryption yields null, the credential
                // callback below supplies no credential.
                var password = !String.IsNullOrEmpty(request.ProxyUserName)
                    ? DPAPICrypt.Decrypt(request.ProxyEncryptedPassword, DPAPICrypt.Entropy, out error)
                    : null;
                try
                {
                    var user = new UserInfo(request.UpnName, request.UserSid);
                    // The callback captures the decrypted password, so it must run before the
                    // finally block disposes it. That holds because the service is created, used
                    // and disposed inside the inner try.
                    var setting = new DiagnosticsSetting(request.ProxyUrl, (proxy) =>
                                 password == null ? null : new Credential(CredentialType.UserName, String.Empty, request.ProxyUserName, password)
                                 );
                    using (var service = new CloudHttpService(CloudHttpService.Type.CLOUD, GetConnectors(request.Tenant), setting))
                    {
                        // The cast assumes the service returns this diagnostics type; any other
                        // type throws and is reported as Failure.
                        rep.Data = (DiagnosticsData.IdentityCertificate)service.CheckIdentityCertificate(request.ForceCheckConnector, request.IgnoreIwaCertError, request.IgnoreCloudCertError, user);
                    }
                }
                finally
                {
                    if (password != null)
                        password.Dispose();
                }
            }
            catch (Exception e)
            {
                rep.Data = new DiagnosticsData.IdentityCertificate();
                rep.Data.ResultValue = DiagnosticsData.IdentityCertificate.Result.Failure;
                rep.Data.Message = new List<string>(new String[1] { e.Message });
                Log.Error("Exception={0}", e);
            }

            return rep;
        }

        /// <summary>
        /// Same pattern as the certificate check, but without proxy settings. Failures become a
        /// Failure result carrying the exception message.
        /// </summary>
        private ConfigMessage Handle(DiagnosticsIdentityConnRequest request)
        {
            Log.Verbose("Starting mfa diagnostics -- tenant-connectivity ...");

            DiagnosticsIdentityConnReply rep = new DiagnosticsIdentityConnReply();
            try
            {
                using (CloudHttpService service = new CloudHttpService(CloudHttpService.Type.CLOUD, GetConnectors(request.Tenant)))
                {
                    UserInfo user = new UserInfo(request.UpnName, request.UserSid);
                    rep.Data = (DiagnosticsData.IdentityConnection)service.CheckIdentityConnection(request.IgnoreIwaCertError, user);
                }
            }
            catch (Exception e)
            {
                rep.Data = new DiagnosticsData.IdentityConnection();
                rep.Data.ResultValue = DiagnosticsData.IdentityConnection.Result.Failure;
                rep.Data.Message = new List<string>(new String[1] { e.Message });
                Log.Error("Exception={0}", e);
            }

            return rep;
        }

        /// <summary>
        /// Checks the user's role permissions. An analytics descriptor is attached to the service
        /// for this call only, and errors become a Failure result.
        /// </summary>
        private ConfigMessage Handle(DiagnosticsRolePermRequest request)
        {
            Log.Verbose("Starting mfa diagnostics -- role-premission ...");

            DiagnosticsRolePermReply rep = new DiagnosticsRolePermReply();
            try
            {
                AnalyticsData analytics = new AnalyticsData
                {
                    type_id = "DirectAuthorize - Windows",
                    entity_type = "diagnotics",
                    device_type = AgentSettings.DeviceType()
                };
                
                using (CloudHttpService service = new CloudHttpService(CloudHttpService.Type.CLOUD, GetConnectors(request.Tenant), analytics))
                {
                    UserInfo user = new UserInfo(request.UpnName, request.UserSid);
                    rep.Data = (DiagnosticsData.RolePermission)service.CheckRolePermission(user);
                }
            }
            catch (Exception e)
            {
                rep.Data = new DiagnosticsData.RolePermission();
                rep.Data.ResultValue = DiagnosticsData.RolePermission.Result.Failure;
                rep.Data.Message = new List<string>(new String[1] { e.Message });
                Log.Error("Exception={0}", e);
            }

            return rep;
        }

        /// <summary>
        /// Checks the named connector. When the UPN is empty, the user is omitted and null is
        /// passed to the service instead of an identity.
        /// </summary>
        private ConfigMessage Handle(DiagnosticsConnectorRequest request)
        {
            Log.Verbose("Starting mfa diagnostics -- connectors ...");

            DiagnosticsConnectorReply rep = new DiagnosticsConnectorReply();
            try
            {
                using (CloudHttpService service = new CloudHttpService(CloudHttpService.Type.CLOUD, GetConnectors(request.Tenant)))
                {
                    UserInfo user = String.IsNullOrEmpty(request.UpnName) ? null : new UserInfo(request.UpnName, request.UserSid);
                    rep.Data = (DiagnosticsData.Connector)service.CheckConnector(request.IwaHostName, user);
                }
            }
            catch (Exception e)
            {
                rep.Data = new DiagnosticsData.Connector();
                rep.Data.ResultValue = DiagnosticsData.Connector.Result.Failure;
                rep.Data.Message = new List<string>(new String[1] { e.Message });
                Log.Error("Exception={0}", e);
            }

            return rep;
        }

        /// <summary>
        /// An empty user name means "clear" rather than "save". Nothing here catches exceptions, so
        /// a failure reaches ProcessRequestMessage and the connection closes without a reply.
        /// </summary>
        private ConfigMessage Handle(OfflineSaveProxyCredentialsRequest request)
        {
            Log.Verbose("Perform offline save proxy credential.");
            if (!String.IsNullOrEmpty(request.UserName))
            {
                CloudConfig.WriteProxyCredential(request.ProxyUrl, request.UserName, request.Password);
            }
            else
            {
                CloudConfig.RemoveProxyCredential(request.ProxyUrl);
            }

            return new OfflineSaveProxyCredentialsReply();
        }

        /// <summary>
        /// Not wrapped in try/catch. A failure ends the connection with no reply sent.
        /// </summary>
        private ConfigMessage Handle(RemoveProxyCredentialsRequest request)
        {
            Log.Verbose("Remove proxy credentials of {0}", request.ProxyUrl);
            CloudConfig.RemoveProxyCredential(request.ProxyUrl);

            return new RemoveProxyCredentialsReply();
        }

        /// <summary>
        /// Connects to the forest for DomainName and collects zone entries. AnyTest stops after the
        /// first entry, so at most one zone is returned. On error the reply is still sent: Zones is
        /// null if the failure came before the list was created, or partly filled if it came later.
        /// </summary>
        private ConfigMessage Handle(GetHierarchicalZoneInfoRequest request)
        {
            Log.Verbose("Starting Hierarchical ZoneInfo get ...");

            GetHierarchicalZoneInfoReply rep = new GetHierarchicalZoneInfoReply();
            try
            {
                using (var adForest = ADForest.CreateInstance(request.DomainName))
                {
                    adForest.Connect();
                    rep.Zones = new List<ZoneInformation>();
                    foreach (var ci in AgentServiceHelper.GetHierarchicalZoneInfo(adForest))
                    {
                        rep.Zones.Add(ci);
                        if (request.AnyTest)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception={0}", e);
            }
            return rep;
        }

        /// <summary>
        /// Same shape as the zone query. AnyTest caps the list at one entry, and an error leaves
        /// Installations null or partial.
        /// </summary>
        private ConfigMessage Handle(GetDAInstallationInfoRequest request)
        {
            Log.Verbose("Starting DAInstallation Info get ...");

            GetDAInstallationInfoReply rep = new GetDAInstallationInfoReply();
            try
            {
                using (var adForest = ADForest.CreateInstance(request.DomainName))
                {
                    adForest.Connect();
                    rep.Installations = new List<DAInstallationInformation>();
                    foreach (var di in AgentServiceHelper.GetDAInstallationInfo(adForest))
                    {
                        rep.Installations.Add(di);
                        if (request.AnyTest)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception={0}", e);
            }
            return rep;
        }

        /// <summary>
        /// On success, Connectors is non-null because a null from the helper is replaced with an
        /// empty list. If creating or connecting to the forest throws, Connectors stays at the
        /// reply's default.
        /// </summary>
        private ConfigMessage Handle(GetAvailableConnectorRequest request)
        {
            Log.Verbose("Starting Get Available Connector ...");

            GetAvailableConnectorReply rep = new GetAvailableConnectorReply();
            try
            {
                using (var adForest = ADForest.CreateInstance(request.DomainName))
                {
                    adForest.Connect();
                    rep.Connectors = MfaHelper.LoadAllConnectors(adForest, request.ConnectorType) ?? new List<Connector>();
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception={0}", e);
            }

            return rep;
        }

        /// <summary>
        /// A blank tenant is rejected by throwing, so it follows the same path as any other error:
        /// Connector is null and HttpsCertIssue is false. factory.Result is read only after the
        /// HTTPS probe has run.
        /// </summary>
        private ConfigMessage Handle(GetValidConnectorRequest request)
        {
            Log.Verbose("Starting Get Valid Connector ...");

            GetValidConnectorReply rep = new GetValidConnectorReply();
            try
            {
                if (String.IsNullOrWhiteSpace(request.Tenant))
                {
                    throw new ArgumentNullException("tenantUri");
                }

                var factory = new HttpClientFactory(new Uri(request.Tenant), request.ConnectorType)
                    .UseConfiguredProxy();
                rep.HttpsCertIssue = factory.DetectGetOtpHttpsError(request.DomainName);
                rep.Connector = factory.Result.Connector;
            }
            catch (Exception e)
            {
                Log.Error("Exception={0}", e);
                rep.Connector = null;
                rep.HttpsCertIssue = false;
            }

            return rep;
        }

        /// <summary>
        /// Success means only that an HTTP client could be created with client-certificate
        /// authentication and the configured proxy. The client is disposed right away without
        /// sending a request, and any exception gives false.
        /// </summary>
        private ConfigMessage Handle(CheckClientCertAuthRequest request)
        {
            Log.Verbose("Starting Check Client Certificate Authentication ...");
            CheckClientCertAuthReply rep = new CheckClientCertAuthReply();
            try
            {
                if (String.IsNullOrWhiteSpace(request.Tenant))
                {
                    throw new ArgumentNullException("tenantUri");
                }
                var factory = new HttpClientFactory(new Uri(request.Tenant))
                    .AuthenticateClientCert()
                    .UseConfiguredProxy();
                using (factory.Create())
                {
                    rep.Success = true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception={0}", e);
                rep.Success = false;
            }
            return rep;
        }

        /// <summary>
        /// Lists offline MFA diagnostics for one user from the persisted profile store.
        /// FileMode.Open makes a missing store file throw, which sets Data to null. A user with no
        /// stored profile gets an empty list rather than null.
        /// </summary>
        private ConfigMessage Handle(DiagnosticsOfflineMfaRequest request)
        {
            Log.Verbose("Starting Check Offline MFA Provisioning ...");
            DiagnosticsOfflineMfaReply rep = new DiagnosticsOfflineMfaReply();
            try
            {
                rep.Data = new List<OfflineMfaDiagnostics.EntryData>();
                using (var store = PersistentCacheDictionary<OfflineProfile>.Load(
                    OfflineProfile.FilePath, FileMode.Open))
                {
                    OfflineProfile profile;
                    // The request's user value is turned into its string form, which serves both
                    // as the store key and as the SID to parse below.
                    string sid = request.User.ToString();
                    if (store.TryGetValue(request.User.ToString(), out profile))
                    {
                        SecurityIdentifier securityIdentifier = new SecurityIdentifier(sid);
                        // The built-in group name is tried first; if it is empty, the general
                        // account lookup is used, and that name is then wrapped as a SAM name for
                        // the enumeration.
                        string accountName = NameFormats.TryGetBuiltinGroupAccountName(securityIdentifier);
                        if (string.IsNullOrEmpty(accountName))
                        {
                            accountName = NameFormats.GetAccountName(securityIdentifier);
                        }
                        SamName samName = new SamName(accountName);
                        rep.Data = new List<OfflineMfaDiagnostics.EntryData>();
                        foreach(var diag in profile.EnumOfflineMfaDiagnostics(samName.ToString()))
                        {
                            rep.Data.Add(diag);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception={0}", e);
                rep.Data = null;
            }
            return rep;
        }

        /// <summary>
        /// A non-empty encrypted secret is stored exactly as received; an empty one removes the
        /// stored secret instead. Exceptions are not caught here and end the connection.
        /// </summary>
        private ConfigMessage Handle(SaveRadiusSharedSecretRequest request)
        {
            Log.Verbose("Perform save RADIUS pre-shared secret.");
            if (!String.IsNullOrEmpty(request.EncryptedSecret))
            {
                CloudConfig.WriteRadiusSharedSecret(request.EncryptedSecret);
            }
            else
            {
                CloudConfig.RemoveRadiusSharedSecret();
            }
            return new SaveRadiusSharedSecretReply();
        }

        /// <summary>
        /// Restores the four RADIUS registry values to their defaults before removing the secret.
        /// If the removal throws, the settings have already been reset and the connection ends
        /// without a reply.
        /// </summary>
        private ConfigMessage Handle(RemoveRadiusSettingsRequest request)
        {
            Log.Verbose("Perform remove RADIUS settings.");
            // Clean RADIUS setting/secret registry settings
            AgentSettings.RadiusEnabled = RegistrySchema.Agent.RADIUS_CLIENT_ENABLED_DEFAULT;
            AgentSettings.RadiusServerIP = RegistrySchema.Agent.RADIUS_SVR_IP_DEFAULT;
            AgentSettings.RadiusServerPort = RegistrySchema.Agent.RADIUS_SVR_PORT_DEFAULT;
            AgentSettings.RadiusReceiveTimeout = RegistrySchema.Agent.RADIUS_RECEIVE_TIMEOUT_DEFAULT;
            CloudConfig.RemoveRadiusSharedSecret();

            return new RemoveRadiusSettingsReply();
        }

        /// <summary>
        /// Reports only whether a secret is stored, with no check against a real RADIUS server. A
        /// secret that is empty or only whitespace counts as not configured.
        /// </summary>
        private ConfigMessage Handle(DiagnosticSharedSecretRequest request)
        {
            Log.Verbose("Starting RADIUS diagnostics -- RADIUS shared secret ...");
            var reply = new DiagnosticSharedSecretReply();
            // Just check whether there is a pre-shared secret configured, no verify for real RADIUS client
            reply.Configured = !string.IsNullOrWhiteSpace(CloudConfig.ReadRadiusSharedSecret());
            return reply;
        }

        /// <summary>
        /// Runs the RADIUS connectivity check. On error the reply carries Result=false and the
        /// exception message instead of being dropped.
        /// </summary>
        private ConfigMessage Handle(DiagnosticRadiusConnectionRequest request)
        {
            Log.Verbose("Starting RADIUS diagnostics -- RADIUS server-connectivity ...");

            var rep = new DiagnosticRadiusConnectionReply();
            try
            {
                var radiusClient = new AlternativeMFASource.RadiusAuthentication();
                rep.Data = radiusClient.CheckConnection();
            }
            catch(Exception e)
            {
                rep.Data.Result = false;
                rep.Data.Message = e.Message;
                Log.Error(@"Exception={0}", e);
            }

            return rep;
        }
    }
}
