/*
 * Runs the personal-device variant of the enrollment diagnostic. It reuses the base's Result,
 * Data, message texts, tenant field and WritePrerequisiteResult, but hides the base's prerequisite
 * check and cloud-result writer with its own versions. The local checks add personalization
 * support, domain membership and the personalization policy. The cloud check goes through
 * EndpointEnrollHelper, which turns exceptions into an internal-error result. When the writer does
 * not describe the cloud outcome, RunTest probes the tenant URL through the system proxy and
 * reports Warning or Fail depending on whether it is reachable.
 */
using System;
using System.Net;
using System.Net.Http;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mdm;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class DiagnosticsCheckEndpointUserEnrollment : DiagnosticsCheckEndpointCorporateEnrollment
    {
        private const string TextEndpointStart = "The endpoint user enrollment diagnostic check is running ...";
        private const string TextPermissionFail = "You do not have the permissions required to enroll the device in the Identity Platform.";
        private const string TextOffsiteCaseWarning = "Some checks will be skipped because it does not have user credential to log in the Identity Platform directly.";
        private const string TextInternetConnectProblem = "The connection to '{0}' cannot be made. It may be either proxy setting in Internet Option is not set properly or firewall does not allow the connection.";

        private const string TitleMesg = "Endpoint Personal Device Enrollment Check";

        public override string Title { get { return TitleMesg; } }

        public DiagnosticsCheckEndpointUserEnrollment(string tenant = null)
            : base(tenant)
        {
        }

        /// <summary>
        /// Same flow as the base, but this version calls its own private prerequisite and cloud
        /// methods, not the base ones. It also does not read the network-problem entry from the
        /// context.
        /// </summary>
        public override DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            bool isVendorDetailsRequired = false;

            writer.WriteLine(0, TextEndpointStart);

            // local check
            Data data = PerformPrerequisiteCheck();
            if (data.ResultValue != Result.Success)
            {
                isVendorDetailsRequired = WritePrerequisiteResult(writer, data);
                // Unlike the corporate check, a local (non-domain) user yields Warning, as a
                // group-policy block does.
                return data.ResultValue == Result.GroupPolicy || data.ResultValue == Result.LocalUser ? DiagnosticsTestResult.Warning : isVendorDetailsRequired ? DiagnosticsTestResult.Fail : DiagnosticsTestResult.Skipped;
            }

            // cloud policies check
            var tenantUrl = string.IsNullOrWhiteSpace(m_tenant) ? AgentSettings.ConfiguredTenantUrl : m_tenant;
            var tenant = string.IsNullOrEmpty(tenantUrl) ? null : new Uri(tenantUrl).DnsSafeHost;
            var cloudReturn = PeformCloudPoliciesCheck(tenant);

            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            // A true result means the writer printed nothing for this outcome, so reachability of
            // the resolved tenant URL decides between Warning and Fail.
            if (WriteCloudPoliciesResult(writer, cloudReturn))
            {
                // Uses the resolved tenant URL, so a tenant taken from agent settings is probed as
                // well.
                bool connected = TestConnectWithSystemProxy(tenantUrl);
                // If the tenant is reachable, the missing details are blamed on having no user
                // credential; otherwise the message names the unreachable URL.
                writer.WriteLine(1, connected ? TextOffsiteCaseWarning : SafeFormat.Format(TextInternetConnectProblem, tenantUrl));
                writer.WriteLine();
                return connected ? DiagnosticsTestResult.Warning : DiagnosticsTestResult.Fail;
            }

            // This writer emits no trailing blank line, unlike the base writer and the probe
            // branch above.
            return cloudReturn.ResultValue == EndpointCloudPermission.Result.Success ? DiagnosticsTestResult.Pass : DiagnosticsTestResult.Fail;
        }

        // check local config to see if it is support
        private static Data PerformPrerequisiteCheck()
        {
            // The order decides which finding is shown. For example, a local account on a
            // supported OS with personalization disabled reports LocalUser, not GroupPolicy.
            var data = new Data();

            try
            {
                if (EndpointEnrollHelper.GetEnrollMethod() == null || !EndpointEnrollHelper.IsSupportedPersonalizationFeature())
                {
                    // Ignore the checking when the system is not supported
                    data.ResultValue = Result.OSNotSupported;
                    return data;
                }

                if (!DiagnosticsCheckHelper.IsDomainUser())
                {
                    data.ResultValue = Result.LocalUser;
                    return data;
                }

                // Either policy is enough to block enrollment: bulk enrollment disabled, or
                // personalization not enabled.
                if (AgentSettings.DisableEndpointBulkEnrollment || !AgentSettings.EnableEndpointPersonalization)
                {
                    data.ResultValue = Result.GroupPolicy;
                    return data;
                }

                data.ResultValue = Result.Success;
            }
            catch (Exception ex)
            {
                data.ResultValue = Result.ExceptionFail;
                data.Detail = ex.Message;
            }

            return data;
        }

        private static EndpointCloudPermission PeformCloudPoliciesCheck(string tenant)
        {
            try
            {
                return EndpointEnrollHelper.CheckEndpointCloudPolicies(tenant, AgentSettings.EndpointRegedDeviceId, true);
            }
            catch(Exception ex)
            {
                Log.Error("Exception={0}", ex);
                // The exception message becomes a one-item Message list, so the CPCInternalError
                // branch of the writer prints it.
                return new EndpointCloudPermission() { ResultValue = EndpointCloudPermission.Result.CPCInternalError, Message = new System.Collections.Generic.List<string>(new[] { ex.Message }) };
            }
        }

        /// <summary>
        /// Returns true only through the default branch, which covers every outcome not listed
        /// here, including all connector outcomes.
        /// </summary>
        private static bool WriteCloudPoliciesResult(ConsoleWriter writer, EndpointCloudPermission data)
        {
            bool isVendorDetailsRequired = false;

            switch (data.ResultValue)
            {
                case EndpointCloudPermission.Result.Success:
                    writer.WriteLine(1, TextSuccess);
                    break;

                case EndpointCloudPermission.Result.NoUserPermission:
                    writer.WriteLine(1, TextPermissionFail);
                    break;

                case EndpointCloudPermission.Result.ConnectorResponseProblem:
                // A registration failure is reported the same way as a missing response: the
                // information could not be retrieved.
                case EndpointCloudPermission.Result.RegistrationFail:
                    writer.WriteLine(1, TextInformProblem);
                    break;

                case EndpointCloudPermission.Result.TenantTrustFail:
                    writer.WriteLine(1, "The connection to '{0}' cannot establish a trust relationship for the SSL/TLS. Please check that certificate is installed.", DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    break;

                case EndpointCloudPermission.Result.CPCInternalError:
                    writer.WriteLine(1, "An unspecified error occurred : {0}", string.Join("", data.Message));
                    break;

                default:
                    isVendorDetailsRequired = true;
                    break;
            }

            return isVendorDetailsRequired;
        }

        /// <summary>
        /// Returns true for a null or empty tenant, so RunTest then shows the offsite warning. An
        /// unparseable URL throws from the Uri constructor before the try block.
        /// </summary>
        public static bool TestConnectWithSystemProxy(string tenant)
        {
            if (string.IsNullOrEmpty(tenant))
                return true;

            var tenantUri = new Uri(tenant);
            // The system proxy returns the destination itself when no proxy applies, so comparing
            // host names detects a direct connection.
            var proxyUri = WebRequest.GetSystemWebProxy().GetProxy(tenantUri);

            WebProxy proxy = null;
            if (proxyUri.DnsSafeHost != tenantUri.DnsSafeHost)
            {
                proxy = new WebProxy(proxyUri, false);
                // A credential saved under the proxy host name is copied into a NetworkCredential,
                // and the process's default network credentials are used if none is found. The
                // saved credential is disposed after the copy.
                using (var credentials = CredentialManager.ReadCredential(proxyUri.DnsSafeHost))
                {
                    proxy.Credentials = credentials == null
                        ? CredentialCache.DefaultNetworkCredentials
                        : new NetworkCredential(credentials.UserName, credentials.Password);
                }
            }

            try
            {
                var requestHandler = new WebRequestHandler
                {
                    Proxy = proxy,
                    UseProxy = true
                };

                // Blocks on the GET; a non-success status throws through EnsureSuccessStatusCode
                // and, like any network error, is logged and yields false.
                using (var client = new HttpClient(requestHandler))
                using (var response = client.GetAsync(tenant).GetAwaiter().GetResult())
                    response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception ex)
            {
                Log.Verbose("Testing on Internet options with tenant {0} : {1}", tenant, ex);
                return false;
            }
        }
    }
}
