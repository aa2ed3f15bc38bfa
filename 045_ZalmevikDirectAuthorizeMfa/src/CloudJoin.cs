using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mdm;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Enrolls this machine with a tenant and removes the enrollment. The factory method used
    /// decides how the tenant is found.
    /// </summary>
    public partial class CloudJoin
    {
        public enum EnrollResult
        {
            Completed,
            Failed,
            Skipped,
            EndpointFailed
        }

        /// <summary>
        /// When set, this wins over the connector cache, both in CalculateTenant and
        /// GetHttpClientFactory.
        /// </summary>
        Uri m_tenantUri = null;

        public List<ConnectorStatus> ConnectorCache { get; private set; }

        public static CloudJoin CreateFromConfiguredTenant()
        {
            CloudJoin cloudEnroll = new CloudJoin();

            return cloudEnroll;
        }

        public static CloudJoin CreateFromCustomTenant(Uri tenant)
        {
            CloudJoin cloudEnroll = new CloudJoin();
            cloudEnroll.m_tenantUri = tenant;
            
            return cloudEnroll;
        }

        public static CloudJoin CreateFromConnectorCache(IEnumerable<ConnectorStatus> connectorCache)
        {
            CloudJoin cloudEnroll = new CloudJoin();
            cloudEnroll.ConnectorCache = new List<ConnectorStatus>(connectorCache);
            
            return cloudEnroll;
        }

        /// <summary>
        /// The |= adds these protocols to the process-wide setting without removing any already
        /// enabled. It affects every ServicePointManager connection in the process.
        /// </summary>
        private CloudJoin()
        {
            // Always enable TLS 1.1 and TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls |
                             System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
        }

        Uri CalculateTenant()
        {
            Uri candidate = null;

            // Always use custom value.
            if (m_tenantUri != null)
            {
                candidate = m_tenantUri;
            }
            else
            {
                // Figure out the active connector.
                candidate = HttpClientFactory.GetCurrentTenant(ConnectorCache);
            }

            return candidate;
        }

        void AssertTenantExists()
        {
            if (CalculateTenant() == null)
            {
                throw new DirectAuthorizeException("Cannot figure out the target Identity Platform for this action.");
            }
        }

        /// <summary>
        /// Same precedence as CalculateTenant: custom tenant, then connector cache, then a default
        /// factory.
        /// </summary>
        HttpClientFactory GetHttpClientFactory()
        {
            return m_tenantUri != null ? new HttpClientFactory(m_tenantUri) :
                    (ConnectorCache != null ? new HttpClientFactory(ConnectorCache) : new HttpClientFactory());
        }

        /// <summary>
        /// Only local state is cleared here. Always returns Completed, and exceptions from the
        /// cleanup calls are not caught here.
        /// </summary>
        public EnrollResult Unenroll(SecurityIdentifier sid, int sessionId, bool ignoreHttpsCertError = false)
        {
            EnrollResult result = EnrollResult.Failed;

            // Don't care whether we call the Id Platform to unenroll, clean up local
            // settings anyway.
            // Remove credentials.
            var webproxyUri = CloudConfig.GetHttpsProxy();
            // Credentials are removed under both the resolved HTTPS proxy and the registered name,
            // so neither entry is left behind.
            if (webproxyUri != null)
            {
                CloudConfig.RemoveProxyCredential(webproxyUri.OriginalString);
            }

            if (!string.IsNullOrWhiteSpace(AgentSettings.WebProxyCredentialReged))
            {
                CloudConfig.RemoveProxyCredential(AgentSettings.WebProxyCredentialReged);
            }
            
            // Always remove all certificates
            CloudConfig.RemoveAllCerts();

            // Remove all settings.
            AgentSettings.ZonelessMfaEnabled = false;
            // Clearing the tenant and user lists makes the agent treat the machine as not
            // enrolled.
            AgentSettings.ZonelessTenantUrl = null;
            AgentSettings.ZonelessTenantId = null;
            AgentSettings.CurrentTenantUrl = null;
            AgentSettings.ZonelessMfaSids = null;
            AgentSettings.ZonelessMfaUsers = null;
            AgentSettings.WebProxyUrl = null;
            AgentSettings.WebProxyUrlOveride = null;
            AgentSettings.LastAccessTenantUrl = null;

            // A failed notification is logged and ignored, so unenrollment still completes.
            try
            {
                Agent.Client.Client.NotifyTenantChange();
            }
            catch (Exception e)
            {
                Log.Verbose("Cannot notify tenant change in dzagent. Skipping... : Reason {0}", e);
            }

            result = result != EnrollResult.EndpointFailed ? EnrollResult.Completed : result;
            return result;
        }

        /// <summary>
        /// Old certificates are removed only after IssueCert succeeds, so a failed issue leaves the
        /// existing certificate in place. Errors are logged as warnings and not rethrown.
        /// </summary>
        static void SaveClientCert(HttpClient client, string tenant, bool notCheck)
        {
            // Only local system can handle setting from app.config file
            if (Validation.IsLocalSystem())
            {
                try
                {
                    // Re-issue user certificate if has expired or near-expiring
                    // If we know cloud join is not needed, or the notCheck flag is set, request new cert
                    if (notCheck || CloudConfig.CloudJoinNeeded(tenant))
                    {
                        IssueCertResponse response = client.IssueCert(tenant);
                        CloudConfig.RemoveAllCerts();
                        CloudConfig.SaveCert(tenant, response.Result);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Failed to issue client certificate, tenant: {0}. Reason: {1}", tenant, e);
                }
            }
        }

        //   Authenticate to cloud tenant
        //   Register client certificate
        //   Retrieve tenant information
        public bool TryAutoJoin(SecurityIdentifier sid, int sessionId, bool ignoreHttpsCertError)
        {
            bool ret = false;

            try
            {
                if (!Validation.IsLocalSystem())
                {
                    throw new ZalmevikException("Auto join can only be performed by computer account.");
                }

                Uri tenant = CalculateTenant();
                string tenantHost = tenant == null ? null : tenant.DnsSafeHost;
                // This check only logs. The certificate is issued below either way.
                if (tenantHost != null && !CloudConfig.CloudJoinNeeded(tenantHost))
                {
                    // Cloud join is not needed, but we still need to issue the certificate
                    // We will update the certificate while the auto-joining process below
                    Log.Verbose("Renew issueusercert...");
                }
                
                bool updated = false;
                if (tenant != null)
                {
                    HttpClientFactory factory = GetHttpClientFactory().AuthenticateIwa(ignoreConnectorCertError: ignoreHttpsCertError).UseConfiguredProxy();
                    using (HttpClient client = factory.Create())
                    {
                        // From here on the tenant is the one the factory actually connected to,
                        // not the one calculated above. The certificate is issued for that host.
                        tenant = factory.Result.ConnectedTenantUri;
                        tenantHost = tenant == null ? null : tenant.DnsSafeHost;
                        // Remember connector cache
                        ConnectorCache = factory.Result.ConnectorCache;
                        // Update certificate store to renew user certificate if it has expired or near-expiring
                        Log.Verbose("Sending issueusercert request to: {0}", tenantHost);
                        // We will issue the certificate regardless of whether cloud join is needed or not
                        SaveClientCert(client, tenantHost, true);

                        // Update current tenant
                        AgentSettings.CurrentTenantUrl = factory.Result.TenantUri.OriginalString;

                        // Make sure tenant url is ok for zone-less mode.
                        if (AgentSettings.ComputerScp == null)
                        {
                            // Overwrite no matter it has been set or not, since new identity might be here.
                            AgentSettings.ZonelessTenantUrl = factory.Result.TenantUri.OriginalString;
                        }
                        // Set before the credential provider changes. If those throw, the catch
                        // resets the result to false.
                        ret = true;
                        updated = true;
                        // A PRIVILEGEONLY install always keeps the provider off. Otherwise it is
                        // enabled only when neither provider is enabled.
                        if (Install.IsPrivilegeOnly())
                        {
                            Log.Verbose("PRIVILEGEONLY flag was used on last install, keep mfa credprov disabled.");
                            Install.SetDzWinCredProvEnabled(false);
                        }
                        else if (!Install.IsNewAgentCredProvEnabled() && !Install.IsDzWinCredProvEnabled())
                        {
                            // Re-enable the mfa credprov during following enroll process.
                            Log.Verbose("Re-enable mfa credprov upon enrollment");
                            Install.SetDzWinCredProvEnabled(true);
                        }
                    }
                }

                // Notification happens only after a successful update. A failure here is logged
                // and does not change the result.
                if (updated)
                {
                    // Force policy update.
                    try
                    {
                        Agent.Client.Client.NotifyTenantChange();
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Cannot notify tenant change in dzagent. Skipping... : Reason {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to auto-enroll to the cloud: {0}", e);
                ret = false;
            }

            return ret;
        }
    }
}
