/*
 * Checks that the identity platform certificate can be obtained and is valid by calling
 * ConfigClient.CheckIdentityCertificate with the options given to the constructor. It then prints
 * the verdict and the settings that were used. AddContext registers the current-user and
 * network-problem entries that RunTest reads later, so it must be called on the same context
 * first. RunTest resolves the user and tenant, runs the remote check and lets WriteReport print
 * the result and decide pass or fail. On failure it marks the shared network-problem flag and
 * grades the failure as Warning or Failure.
 */
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class DiagnosticsCheckIdentityServiceCertificate : IDiagnosticsDisplay
    {
        private const string TextTenantUrl = "Identity Platform Instance : {0}";
        private const string TextCertValidation = "Is Identity Platform Certificate Valid : {0}";
        private const string TextTenantOverride = "Identity Platform Instance Override : {0}";
        private const string TextConnOverride = "Zalmevik Connector Override : {0}";
        private const string TextProxyServer = "Proxy Server URL : {0}";

        private const string TextSuccess = "The Identity Platform Certificate can be issued and is valid.";
        private const string TextNoTenantFail = "There are no tenants assigned in the domain.";

        /// <summary>
        /// The flags and proxy settings are forwarded unchanged to CheckIdentityCertificate. A null
        /// user and a blank tenant fall back, in RunTest, to the context user and the configured
        /// tenant URL.
        /// </summary>
        private readonly bool m_forceCheckConnector;
        private readonly bool m_ignoreIwaCertError;
        private readonly bool m_ignoreCloudCertError;
        private readonly ICisUser m_user;
        private readonly string m_tenant;
        private readonly string m_proxyUrl;
        private readonly string m_proxyUsername;
        private readonly string m_proxyEncryptedPassword;

        public const string TitleMesg = "Zalmevik Identity Platform Certificate Validation Check";
        public string Title => TitleMesg;

        public DiagnosticsCheckIdentityServiceCertificate(bool forceCheckConnector = false, bool ignoreIwaCertError = false, bool ignoreCloudCertError = false, string tenant = null, ICisUser user = null, string proxyUrl = null, string proxyUsername = null, string proxyEncryptedPassword = null)
        {
            m_forceCheckConnector = forceCheckConnector;
            m_ignoreIwaCertError = ignoreIwaCertError;
            m_ignoreCloudCertError = ignoreCloudCertError;
            m_user = user;
            m_tenant = tenant;
            m_proxyUrl = proxyUrl;
            m_proxyUsername = proxyUsername;
            m_proxyEncryptedPassword = proxyEncryptedPassword;
        }

        public void AddContext(DiagnosticsRunContext context)
        {
            context.AddUnique<DiagnosticsTestContextConfigClient>();
            context.AddUnique<DiagnosticsTestNetworkProblem>();

            if (m_user == null)
            {
                context.AddUnique<DiagnosticsTestContextCurrentUser>();
            }
        }

        public DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            bool checkFail = false;
            DiagnosticsCheckHelper.WriteCheckStart(writer);

            // The context's CurrentUser is used only when no user was injected; AddContext
            // registers that entry in exactly that case.
            var user = m_user ?? context.Get<DiagnosticsTestContextCurrentUser>().CurrentUser;
            string tenant = string.IsNullOrWhiteSpace(m_tenant) ? AgentSettings.ConfiguredTenantUrl : m_tenant;
            var data = ConfigClient.CheckIdentityCertificate(m_forceCheckConnector, m_ignoreIwaCertError, m_ignoreCloudCertError, tenant, user.Upn, user.Sid, m_proxyUrl, m_proxyUsername, m_proxyEncryptedPassword);
            // Cancellation is checked after the remote check returns, so the call itself runs to
            // completion.
            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            checkFail =  WriteReport(writer, data);
            // A pass returns before the network-problem flag is touched.
            if (!checkFail) return DiagnosticsTestResult.Success;

            var test = context.Get<DiagnosticsTestNetworkProblem>();
            // Every failing result marks the shared network-problem flag, whatever its cause.
            if (test != null) test.Has = true;

            // Failures are graded as follows. Unexpected is always Failure and GeneralFail is
            // always Warning. Every other failure depends on data.Validation; for example,
            // ConnectProblem with Validation true gives Warning, and with false gives Failure.
            switch (data.ResultValue)
            {
                case DiagnosticsData.IdentityCertificate.Result.Unexpected:
                    return DiagnosticsTestResult.Failure;
                case DiagnosticsData.IdentityCertificate.Result.GeneralFail:
                    return DiagnosticsTestResult.Warning;
                default:
                    return data.Validation ? DiagnosticsTestResult.Warning : DiagnosticsTestResult.Failure;
            }
        }

        private static bool WriteReport(ConsoleWriter writer, DiagnosticsData.IdentityCertificate data)
        {
            bool checkFail = false;
            bool displayDetail = true;

            switch (data.ResultValue)
            {
                case DiagnosticsData.IdentityCertificate.Result.Success:
                    writer.WriteLine(1, TextSuccess);
                    break;
                case DiagnosticsData.IdentityCertificate.Result.NoTenant:
                    writer.WriteLine(1, TextNoTenantFail);
                    checkFail = true;
                    break;
                case DiagnosticsData.IdentityCertificate.Result.NoConnectorWork:
                    writer.WriteLine(1, DiagnosticsCheckHelper.NoConnectorWorkText);
                    checkFail = true;
                    break;
                case DiagnosticsData.IdentityCertificate.Result.ConnectorZero:
                    writer.WriteLine(1, DiagnosticsCheckHelper.ConnectorZeroText);
                    checkFail = true;
                    break;
                case DiagnosticsData.IdentityCertificate.Result.ConnectorNotRetrieved:
                    writer.WriteLine(1, DiagnosticsCheckHelper.RetrieveConnectorFailText);
                    checkFail = true;
                    break;
                case DiagnosticsData.IdentityCertificate.Result.CertIssue:
                    writer.WriteLine(1, DiagnosticsCheckHelper.CertIssueText, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    checkFail = true;
                    break;
                // GeneralFail reuses the certificate text and adds the HTTP response header lines
                // one indent level deeper.
                case DiagnosticsData.IdentityCertificate.Result.GeneralFail:
                    writer.WriteLine(1, DiagnosticsCheckHelper.CertIssueText, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 2, data.ResponseHeader);
                    checkFail = true;
                    break;
                case DiagnosticsData.IdentityCertificate.Result.DNSProblem:
                    writer.WriteLine(1, DiagnosticsCheckHelper.DNSProblemText);
                    writer.WriteLine(2, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(2, DiagnosticsCheckHelper.SendDestinationText, DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    checkFail = true;
                    break;
                case DiagnosticsData.IdentityCertificate.Result.ConnectProblem:
                    writer.WriteLine(1, DiagnosticsCheckHelper.ConnectProblemText, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    checkFail = true;
                    break;
                case DiagnosticsData.IdentityCertificate.Result.ConnectorProblem:
                    writer.WriteLine(1, DiagnosticsCheckHelper.ConnectorProblemText, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    checkFail = true;
                    break;
                case DiagnosticsData.IdentityCertificate.Result.NetworkProblem:
                    writer.WriteLine(1, DiagnosticsCheckHelper.NetworkProblemText);
                    writer.WriteLine(2, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(2, DiagnosticsCheckHelper.SendDestinationText, DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 2, data.ResponseHeader);
                    checkFail = true;
                    break;
                // An unexpected error prints all its messages joined with no separator and
                // suppresses the property block below.
                case DiagnosticsData.IdentityCertificate.Result.Unexpected:
                    writer.WriteLine(1, DiagnosticsCheckHelper.UnexpectedErrorText, string.Join(string.Empty, data.Message));
                    checkFail = true;
                    displayDetail = false;
                    break;
            }

            writer.WriteLine();

            // The tenant, override and proxy values are passed through ConsoleWriter.IfAvailable,
            // while Validation is printed as the raw boolean.
            if (displayDetail)
            { 
                writer.WriteLine(0, DiagnosticsCheckHelper.CheckPropertyText);
                writer.WriteLine(1, TextTenantUrl, ConsoleWriter.IfAvailable(data.Tenant));
                writer.WriteLine(1, TextCertValidation, data.Validation);
                writer.WriteLine(1, TextTenantOverride, ConsoleWriter.IfAvailable(data.TenantOverride));
                writer.WriteLine(1, TextConnOverride, ConsoleWriter.IfAvailable(data.ConnectorOverride));
                writer.WriteLine(1, TextProxyServer, ConsoleWriter.IfAvailable(data.ProxyServer));
                writer.WriteLine();
            }

            return checkFail;
        }
    }
}
