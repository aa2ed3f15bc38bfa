/*
 * Runs a diagnostic that decides whether this device may use corporate endpoint enrollment, first
 * by checking local state and then by asking the cloud for permission for the tenant. RunTest
 * drives the flow: PerformPrerequisiteCheck sorts the local state into a Result, and
 * WritePrerequisiteResult prints it. Only when the local check succeeds does the cloud query run,
 * and WriteCloudPoliciesResult then prints one message for each cloud outcome. AddContext asks the
 * shared run context for a network-problem test; RunTest later reads that entry to replace
 * connector-specific messages with a pointer to the connectivity checks. Indent level 0 is the
 * heading, 1 the finding and 2 its details, and each result block ends with a blank line.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mdm;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class DiagnosticsCheckEndpointCorporateEnrollment : IDiagnosticsDisplay
    {
        /// <summary>
        /// Protected so the personal-device subclass prints the same success and
        /// missing-information texts.
        /// </summary>
        protected const string TextSuccess = "The device can enroll in the Identity Platform.";
        protected const string TextInformProblem = "Endpoint enrollment failed because the necessary information could not be retrieved from the Identity Platform.";
        private const string TextOSNotSupported = "The enrollment is not allowed for the device's operating system.";
        private const string TextGroupPolicyFail = "The enrollment is not allowed by Zalmevik Group Policy.";
        private const string TextLocalUser = "Local users cannot enroll devices in the Identity Platform.";
        /// <summary>
        /// The three placeholders are filled by WriteGeneralNetworkError with the titles of the
        /// certificate, platform connectivity and connector connectivity checks.
        /// </summary>
        private const string TextNetworkProblem = "Network issues prevented endpoint enrollment. For more information, refer to {0}, {1} or {2}.";
        private const string TextAlreadyEnrolled = "The device is already enrolled by Mobile Device Management.";

        private const string TextEndpointStart = "The endpoint corporate enrollment diagnostic check is running ...";

        private const string TitleMesg = "Endpoint Corporate Device Enrollment Check";

        /// <summary>
        /// A null or whitespace value means RunTest falls back to
        /// AgentSettings.ConfiguredTenantUrl; otherwise it must parse as an absolute URI.
        /// </summary>
        protected readonly string m_tenant;

        /// <summary>
        /// This class's prerequisite check never sets LocalUser; the shared WritePrerequisiteResult
        /// still prints it, because the subclass does set it.
        /// </summary>
        protected enum Result
        {
            Success = 0,
            OSNotSupported = 1,
            LocalUser = 2,
            GroupPolicy = 3,
            ExceptionFail = 4,
        }

        /// <summary>
        /// Detail is filled only for ExceptionFail and holds the caught exception's message.
        /// </summary>
        protected class Data
        {
            public Result ResultValue { get; set; }
            public string Detail { get; set; }
        }

        public virtual string Title { get { return TitleMesg; } }

        public DiagnosticsCheckEndpointCorporateEnrollment(string tenant = null)
        {
            m_tenant = tenant;
        }

        /// <summary>
        /// Registers the network-problem test and the config client test once in the shared
        /// context, so that later checks can read their results.
        /// </summary>
        public virtual void AddContext(DiagnosticsRunContext context)
        {
            context.AddUnique<DiagnosticsTestNetworkProblem>();
            context.AddUnique<DiagnosticsTestContextConfigClient>();
        }

        /// <summary>
        /// The result is Skipped for an unsupported OS, Warning for a group-policy block and Fail
        /// for an exception. When the local checks pass, it is Pass only on cloud Success and Fail
        /// for every other cloud outcome.
        /// </summary>
        public virtual DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            bool isVendorDetailsRequired = false;

            writer.WriteLine(0, TextEndpointStart);

            // local check
            Data data = PerformPrerequisiteCheck();
            if (data.ResultValue != Result.Success)
            {
                isVendorDetailsRequired = WritePrerequisiteResult(writer, data);
                // isVendorDetailsRequired is true only for ExceptionFail, so that case becomes
                // Fail, while OSNotSupported falls through to Skipped.
                return data.ResultValue == Result.GroupPolicy ? DiagnosticsTestResult.Warning : isVendorDetailsRequired ? DiagnosticsTestResult.Fail : DiagnosticsTestResult.Skipped;
            }

            // cloud policies check
            var tenantUrl = string.IsNullOrWhiteSpace(m_tenant) ? AgentSettings.ConfiguredTenantUrl : m_tenant;
            var tenant = string.IsNullOrEmpty(tenantUrl) ? null : new Uri(tenantUrl).DnsSafeHost;
            var cloudReturn = ConfigClient.CheckEndpointPermission(tenant);

            // Cancellation is checked only after the cloud call returns, so a cancelled run skips
            // printing the cloud result but not the call itself.
            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            // If no network-problem entry is present, the value is null and counts as no network
            // problem.
            var networkData = context.Get<DiagnosticsTestNetworkProblem>();
            WriteCloudPoliciesResult(writer, cloudReturn, networkData != null && networkData.Has);
            return cloudReturn.ResultValue == EndpointCloudPermission.Result.Success ? DiagnosticsTestResult.Pass : DiagnosticsTestResult.Fail;
        }

        // check local config to see if it is support
        private static Data PerformPrerequisiteCheck()
        {
            // Checks run in order and the first failure wins: an unsupported OS comes before the
            // group-policy block. Any exception from the helpers or settings becomes ExceptionFail
            // instead of escaping.
            var data = new Data();

            try
            {
                // No enroll method means the OS cannot enroll, which RunTest reports as Skipped
                // rather than as a failure.
                if (EndpointEnrollHelper.GetEnrollMethod() == null)
                {
                    // Ignore this when the system is not supported
                    data.ResultValue = Result.OSNotSupported;
                    return data;
                }

                if (AgentSettings.DisableEndpointBulkEnrollment)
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

        /// <summary>
        /// Prints the finding for a failed local check and returns true only for ExceptionFail.
        /// Success and unknown values print just the trailing blank line.
        /// </summary>
        protected static bool WritePrerequisiteResult(ConsoleWriter writer, Data data)
        {
            bool isVendorDetailsRequired = false;

            switch (data.ResultValue)
            {
                case Result.OSNotSupported:
                    writer.WriteLine(1, TextOSNotSupported);
                    break;

                case Result.GroupPolicy:
                    writer.WriteLine(1, TextGroupPolicyFail);
                    break;

                case Result.LocalUser:
                    writer.WriteLine(1, TextLocalUser);
                    break;

                case Result.ExceptionFail:
                    writer.WriteLine(1, "An unspecified error occurred : {0}", string.Join("", data.Detail));
                    isVendorDetailsRequired = true;
                    break;

                default:
                    break;
            }

            writer.WriteLine();

            return isVendorDetailsRequired;
        }

        /// <summary>
        /// Every connector-related outcome defers to the general network message when the
        /// network-problem test found an issue, so that the root cause is reported once. The
        /// response-problem, internal-error, registration and tenant-trust outcomes print their own
        /// text regardless.
        /// </summary>
        private static void WriteCloudPoliciesResult(ConsoleWriter writer, EndpointCloudPermission data, bool hasNetworkProblem)
        {
            switch (data.ResultValue)
            {
                case EndpointCloudPermission.Result.Success:
                    writer.WriteLine(1, TextSuccess);
                    break;

                // For corporate enrollment, a missing user permission is reported as the device
                // already being managed by MDM.
                case EndpointCloudPermission.Result.NoUserPermission:
                    writer.WriteLine(1, TextAlreadyEnrolled);
                    break;

                case EndpointCloudPermission.Result.NoConnectorInForest:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    writer.WriteLine(1, "There is no connectors in the AD forest.");
                    break;

                case EndpointCloudPermission.Result.ConnectorListProblem:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    writer.WriteLine(1, "There is a problem to retrieve connector information from the AD forest.");
                    break;

                case EndpointCloudPermission.Result.ConnectorNotWork:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    writer.WriteLine(1, "None of the Zalmevik connectors work.");
                    break;

                case EndpointCloudPermission.Result.ConnectorTrustFail:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    // Message item 0 holds the host that failed the trust check.
                    writer.WriteLine(1, "The connection to '{0}' cannot establish a trust relationship for the SSL/TLS. Please check that certificate is installed.", DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    break;

                case EndpointCloudPermission.Result.ConnectorCertificateProblem:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    // A certificate problem prints the same wording as a trust failure, with item
                    // 0 again as the host.
                    writer.WriteLine(1, "The connection to '{0}' cannot establish a trust relationship for the SSL/TLS. Please check that certificate is installed.", DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    break;

                case EndpointCloudPermission.Result.ConnectorDnsProblem:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    writer.WriteLine(1, "There is a Domain Name Service resolution problem.");
                    // For DNS problems, Message item 0 is the error detail and item 1 the
                    // destination that was sent to.
                    writer.WriteLine(2, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(2, "Send Destination : {0}", DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    break;

                case EndpointCloudPermission.Result.ConnectorNetworkProblem:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    writer.WriteLine(1, "The connection to '{0}' has failed. Either a service is not available or the firewall does not allow the connection.", DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    break;

                case EndpointCloudPermission.Result.ConnectorRemoteProblem:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    writer.WriteLine(1, "The connection has a problem. Please see below for more details.");
                    writer.WriteLine(2, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(2, "Send Destination : {0}", DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 2, data.ResponseHeader);
                    break;

                case EndpointCloudPermission.Result.ConnectorProxyProblem:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    writer.WriteLine(1, "There is a problem in the proxy server.");
                    writer.WriteLine(2, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(2, "Send Destination : {0}", DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    // Proxy failures add a third Message item, the proxy server, after the detail
                    // and the destination.
                    writer.WriteLine(2, "Proxy Server: {0}", DiagnosticsCheckHelper.GetStringFromList(2, data.Message));
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 2, data.ResponseHeader);
                    break;

                case EndpointCloudPermission.Result.ConnectorProxyCredentialProblem:
                    if (hasNetworkProblem)
                    {
                        WriteGeneralNetworkError(writer);
                        break;
                    }
                    writer.WriteLine(1, "The connection to the proxy server '{0}' has a credential problem. Please make sure the user and password are correct for the proxy server.", DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 2, data.ResponseHeader);
                    break;

                case EndpointCloudPermission.Result.ConnectorResponseProblem:
                    writer.WriteLine(1, TextInformProblem);
                    break;

                case EndpointCloudPermission.Result.CPCInternalError:
                    // All Message items are joined with no separator; for example ["a", "b"]
                    // prints "ab".
                    writer.WriteLine(1, "An unspecified error occurred : {0}", string.Join("", data.Message));
                    break;

                case EndpointCloudPermission.Result.RegistrationFail:
                case EndpointCloudPermission.Result.TenantTrustFail:
                    // Prints the enum name inside fixed text, for example "TenantTrustFail should
                    // not happen".
                    writer.WriteLine(1, "An unspecified error occurred : {0}", string.Format("{0} should not happen", data.ResultValue.ToString()));
                    break;
            }

            writer.WriteLine();
        }

        /// <summary>
        /// Shared fallback text that points the user to the three connectivity checks instead of a
        /// connector-specific cause.
        /// </summary>
        private static void WriteGeneralNetworkError(ConsoleWriter writer)
        {
            writer.WriteLine(1, TextNetworkProblem, "Zalmevik Identity Platform Certificate Validation Check", "Zalmevik Identity Platform Connectivity Check", "Zalmevik Connector Connectivity Check");
        }
    }
}
