/*
 * Checks each connector that the configuration lists for the tenant and prints a verdict for it,
 * followed by its properties. AddContext registers the context entries that RunTest reads later:
 * the current user when none was injected, the network-problem flag, and the prerequisite result
 * that the final verdict is combined with. For that reason AddContext must run on the same context
 * before RunTest. RunTest fetches the connector host names, calls ConfigClient.CheckConnector on
 * each in turn, and tallies the failures reported by WriteConnectorReport into Success, Warning or
 * Failure. When every connector fails, it also sets the shared network-problem flag in the
 * context.
 */
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class DiagnosticsCheckConnector : IDiagnosticsDisplay
    {
        private const string TextStartCheckAllConnectors = "All Zalmevik connectors in the domain will be checked.";
        private const string TextFinishCheckAllConnectors = "All Zalmevik connectors in the domain have been checked.";

        private const string TextConnTitle = "Zalmevik Connector ({0} of {1}): {2}";
        private const string TextConnFqdn = "FQDN : {0}";
        private const string TextConnTenant = "Tenant : {0}";
        private const string TextConnAvailable = "Last Known Availability : {0}";
        private const string TextConnAccessTime = "Last Access Time : {0}";
        private const string TextConnIwaEnabled = "IWA Enabled : {0}";
        private const string TextConnHttpsPort = "IWA HTTPS Port : {0}";
        private const string TextConnProxyEnabled = "Proxy Enabled : {0}";
        private const string TextConnSite = "AD Site : {0}";
        private const string TextConnProxyUrl = "Proxy Server : {0}";

        private const string TextCheckSuccess = "Zalmevik Connector test : Pass.";
        private const string TextCheckFailure = "Zalmevik Connector test : Fail.";

        private const string TextRoleImpersonateFail = "The computer role is not set correctly in the Identity Platform.";
        private const string TextNoConnectorFail = "None of the Zalmevik connectors exists. There might be a problem with the network connection.";

        /// <summary>
        /// Optional user injected by the caller; when it is null, RunTest uses the current user
        /// from the context, which AddContext registers for exactly that case.
        /// </summary>
        private readonly ICisUser m_user;
        private readonly string m_tenant;

        public const string TitleMesg = "Zalmevik Connector Connectivity Check";
        public string Title => TitleMesg;

        public DiagnosticsCheckConnector(string tenant = null, ICisUser user = null)
        {
            m_user = user;
            m_tenant = tenant;
        }
        public void AddContext(DiagnosticsRunContext context)
        {
            context.AddUnique<DiagnosticsTestContextConfigClient>();
            context.AddUnique<DiagnosticsTestNetworkProblem>();
            context.AddUnique<DiagnosticsTestContextConnectorsPrerequisiteResult>();

            if (m_user == null)
            {
                context.AddUnique<DiagnosticsTestContextCurrentUser>();
            }
        }

        public DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            DiagnosticsCheckHelper.WriteCheckStart(writer);

            // A null, empty or whitespace tenant argument means the agent's configured tenant URL
            // is used.
            string tenant = string.IsNullOrWhiteSpace(m_tenant) ? AgentSettings.ConfiguredTenantUrl : m_tenant;

            var iwaHostNameList = ConfigClient.GetIwaHostNameForConnectors(tenant);
            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            // A missing or empty host list fails at once. The start banner is not written and the
            // network-problem flag is not touched.
            if (iwaHostNameList == null || iwaHostNameList.Count == 0)
            {
                WriteNoConnectorCase(writer);
                return DiagnosticsTestResult.Failure;
            }

            // allCheck stays true only while every connector so far has failed, and hasCheck
            // becomes true once any connector fails. Together they give Success for no failures,
            // Failure when all fail and Warning when only some fail. For example, 3 connectors
            // with one failure give hasCheck true and allCheck false, so the result is Warning.
            bool allCheck = true;
            bool hasCheck = false;
            WriteCheckAllConnectorsStart(writer);

            var user = m_user ?? context.Get<DiagnosticsTestContextCurrentUser>().CurrentUser;

            // Evaluated once for the whole loop. For an account that is not a domain account,
            // CheckConnector gets a null UPN and only the SID.
            bool isDomainUser = DiagnosticsCheckHelper.IsDomainUser();
            int index = 0;
            foreach (var iwaHostName in iwaHostNameList)
            {
                var result = ConfigClient.CheckConnector(iwaHostName, tenant, isDomainUser ? user.Upn : null, user.Sid);
                DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);
                // WriteConnectorReport returns true when this connector failed. index is
                // zero-based and is printed as index+1 of Count, for example "2 of 3" for the
                // second host.
                var isNetworkProblem = WriteConnectorReport(writer, result, index++, iwaHostNameList.Count);
                if (isNetworkProblem)
                {
                    hasCheck = true;
                }
                else
                {
                    allCheck = false;
                }
            }

            WriteCheckAllConnectorsFinish(writer);

            // The flag is set only when all connectors failed; a partial failure leaves it
            // unchanged.
            if (allCheck)
            {
                var test = context.Get<DiagnosticsTestNetworkProblem>();
                if (test != null) test.Has = true;
            }

            var funcResult = !hasCheck ? DiagnosticsTestResult.Success : allCheck ? DiagnosticsTestResult.Failure : DiagnosticsTestResult.Warning;

            // The connector outcome goes through Combine on the prerequisite result that
            // AddContext registered, so the value returned depends on both.
            var preCheckTest = context.Get<DiagnosticsTestContextConnectorsPrerequisiteResult>();
            return preCheckTest.Combine(funcResult);
        }

        private static bool WriteConnectorReport(ConsoleWriter writer, DiagnosticsData.Connector data, int current, int total)
        {
            writer.WriteLine(1, TextConnTitle, (current + 1), total, data.IwaHostName);

            bool checkFail = false;
            switch (data.ResultValue)
            {
                case DiagnosticsData.Connector.Result.Success:
                    writer.WriteLine(2, TextCheckSuccess);
                    break;
                case DiagnosticsData.Connector.Result.DNSProblem:
                    writer.WriteLine(2, TextCheckFailure);
                    writer.WriteLine(3, DiagnosticsCheckHelper.DNSProblemText);
                    writer.WriteLine(4, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(4, "Send Destination : {0}", DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    checkFail = true;
                    break;
                case DiagnosticsData.Connector.Result.ConnectProblem:
                    writer.WriteLine(2, TextCheckFailure);
                    writer.WriteLine(3, DiagnosticsCheckHelper.ConnectProblemText, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    checkFail = true;
                    break;
                case DiagnosticsData.Connector.Result.ConnectorProblem:
                    writer.WriteLine(2, TextCheckFailure);
                    writer.WriteLine(3, DiagnosticsCheckHelper.ConnectorProblemText, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    checkFail = true;
                    break;
                case DiagnosticsData.Connector.Result.CertIssue:
                    writer.WriteLine(2, TextCheckFailure);
                    writer.WriteLine(3, DiagnosticsCheckHelper.CertIssueText, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    checkFail = true;
                    break;
                case DiagnosticsData.Connector.Result.CompRoleProblem:
                    writer.WriteLine(2, TextCheckFailure);
                    writer.WriteLine(3, TextRoleImpersonateFail);
                    DiagnosticsCheckHelper.WriteMessage(writer, 4, data.Message);
                    checkFail = true;
                    break;
                case DiagnosticsData.Connector.Result.NetworkProblem:
                    writer.WriteLine(2, TextCheckFailure);
                    writer.WriteLine(3, DiagnosticsCheckHelper.NetworkProblemText);
                    writer.WriteLine(4, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(4, "Send Destination : {0}", DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 4, data.ResponseHeader);
                    checkFail = true;
                    break;
                case DiagnosticsData.Connector.Result.Unexpected:
                    // Unexpected prints no Fail line; all message entries are joined into one
                    // detail string with no separator.
                    writer.WriteLine(2, DiagnosticsCheckHelper.UnexpectedErrorText, string.Join(string.Empty, data.Message));
                    checkFail = true;
                    break;
                // A result not listed here prints no verdict, still gets the property block and
                // counts as a pass.
                default:
                    break;
            }

            writer.WriteLine();
            writer.WriteLine(2, DiagnosticsCheckHelper.CheckPropertyText);
            writer.WriteLine(3, TextConnFqdn, data.IwaHostName);
            writer.WriteLine(3, TextConnTenant, data.Tenant);
            writer.WriteLine(3, TextConnAvailable, ConsoleWriter.GetYesNo(data.Available));
            // A null timestamp or DateTime.MinValue prints "-"; any other value is converted to
            // local time and printed in the general "G" date/time format.
            writer.WriteLine(3, TextConnAccessTime, data.LastUpdate != null && data.LastUpdate != System.DateTime.MinValue ? data.LastUpdate.Value.ToLocalTime().ToString("G") : "-");
            writer.WriteLine(3, TextConnIwaEnabled, ConsoleWriter.GetYesNo(data.IsIwaEnabled));
            writer.WriteLine(3, TextConnHttpsPort, data.SecurePort);
            writer.WriteLine(3, TextConnProxyEnabled, ConsoleWriter.GetYesNo(data.IsProxyEnable));
            writer.WriteLine(3, TextConnProxyUrl, data.WebProxy);
            writer.WriteLine(3, TextConnSite, data.Site);
            writer.WriteLine();

            return checkFail;
        }

        /// <summary>
        /// Banner printed before the first connector report; the path with no connectors never
        /// prints it.
        /// </summary>
        private static void WriteCheckAllConnectorsStart(ConsoleWriter writer)
        {
            writer.WriteLine(0, TextStartCheckAllConnectors);
            writer.WriteLine();
        }

        private static void WriteCheckAllConnectorsFinish(ConsoleWriter writer)
        {
            writer.WriteLine(0, TextFinishCheckAllConnectors);
        }

        private static void WriteNoConnectorCase(ConsoleWriter writer)
        {
            writer.WriteLine(1, TextNoConnectorFail);
        }
    }
}
