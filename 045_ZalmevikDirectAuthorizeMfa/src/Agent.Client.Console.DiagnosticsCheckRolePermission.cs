/*
 * Checks that the identity platform grants this computer its role and gives the user an
 * authentication profile that requires MFA. RunTest returns NotApplicable for a non-domain user
 * before any lookup. Otherwise it resolves user and tenant from the constructor values or the run
 * context, calls ConfigClient.CheckRolePermission, checks cancellation and lets WriteReport print
 * the outcome. An always-allow profile yields NotApplicable, other failures yield Warning, and the
 * result is folded into a prerequisite result when one is registered.
 */
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// This class represents the Diagnostic test for Role and Permission. 
    /// </summary>
    public class DiagnosticsCheckRolePermission : IDiagnosticsDisplay
    {
        private const string TextSuccess = "The role and permission in the Identity Platform are configured properly.";

        private const string TextImpersonateFail = "The computer role is not set correctly in the Identity Platform.";

        private const string TextAuthProfileNotFound = "No authentication profile was assigned in the Identity Platform.";

        private const string TextAuthProfileAlwaysAllow = "No MFA is required in the Identity Platform policy settings.";

        private const string TextAuthProfileFailure = "There is a problem for getting authentication profile in the Identity Platform.";

        private const string TextLocalUser = "Local users cannot perform MFA Role and Permission Check.";

        /// <summary>
        /// The three placeholders are filled with the titles of other checks to consult for network
        /// issues.
        /// </summary>
        private const string TextNetworkProblem = "Network issues prevented MFA Role and Permission check. For more information, refer to {0}, {1} or {2}.";

        /// <summary>
        /// Explicit user and tenant; null user falls back to the current-user context, and a blank
        /// tenant falls back to the configured tenant URL.
        /// </summary>
        private readonly ICisUser m_user;
        private readonly string m_tenant;

        /// <summary>
        /// Title of the test.
        /// </summary>
        public const string TitleMesg = @"MFA Role and Permission Check";

        /// <summary>
        /// Get the title of the test.
        /// </summary>
        public string Title { get { return TitleMesg; } }
        /// <summary>
        /// Construct the object with a given tenant name and the user
        /// </summary>
        /// <param name="tenant">The tenant URL.</param>
        /// <param name="user">The user.</param>
        public DiagnosticsCheckRolePermission(string tenant = null, ICisUser user = null)
        {
            m_user = user;
            m_tenant = tenant;
        }

        /// <summary>
        /// Add context to the diagnostic run context object.
        /// </summary>
        /// <param name="context">The run context object.</param>
        public void AddContext(DiagnosticsRunContext context)
        {
            context.AddUnique<DiagnosticsTestContextConfigClient>();

            if (m_user == null)
            {
                context.AddUnique<DiagnosticsTestContextCurrentUser>();
            }
        }

        /// <summary>
        /// Run the test implementation.
        /// </summary>
        /// <param name="context">Context in the run context object.</param>
        /// <param name="writer">Wirter written to.</param>
        /// <param name="cancellationToken">Global cancel token.</param>
        /// <returns>Test result</returns>
        public DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            bool foundError = false;

            DiagnosticsCheckHelper.WriteCheckStart(writer);

            // This exit comes before the user and tenant are resolved, so a local user triggers no
            // platform call.
            if (!DiagnosticsCheckHelper.IsDomainUser())
            {
                writer.WriteLine(1, TextLocalUser);
                writer.WriteLine();
                return DiagnosticsTestResult.NotApplicable;
            }

            // Requires AddContext to have registered the current-user context when no user was
            // given.
            ICisUser user = m_user ?? context.Get<DiagnosticsTestContextCurrentUser>().CurrentUser;
            string tenant = string.IsNullOrWhiteSpace(m_tenant) ? AgentSettings.ConfiguredTenantUrl : m_tenant;

            DiagnosticsData.RolePermission rolePermission = ConfigClient.CheckRolePermission(tenant, user.Upn, user.Sid);

            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            foundError = WriteReport(writer, rolePermission);

            // AuthProfileAlwaysAllow is tested first, so it gives NotApplicable even though
            // WriteReport returns false for it; for example, ImpersonateFail gives Warning and
            // Success gives Success.
            var ret = rolePermission.ResultValue == DiagnosticsData.RolePermission.Result.AuthProfileAlwaysAllow ? DiagnosticsTestResult.NotApplicable : (foundError ? DiagnosticsTestResult.Warning : DiagnosticsTestResult.Success);
            // Unlike the connection check, this check sets no network-problem flag; it only
            // aggregates into the prerequisite result when that context exists.
            var prerequisite = context.Get<DiagnosticsTestContextConnectorsPrerequisiteResult>();
            if (prerequisite != null)
            {
                prerequisite.Aggregate(ret);
            }
            return ret;
        }

        private static bool WriteReport(ConsoleWriter writer, DiagnosticsData.RolePermission data)
        {
            bool foundError = false;

            switch (data.ResultValue)
            {
                case DiagnosticsData.RolePermission.Result.Success:
                    writer.WriteLine(1, TextSuccess);
                    break;

                case DiagnosticsData.RolePermission.Result.ImpersonateFail:
                    writer.WriteLine(1, TextImpersonateFail);
                    // Failure codes with a specific cause print data.Message at the detail level
                    // beneath the summary line.
                    DiagnosticsCheckHelper.WriteMessage(writer, 2, data.Message);
                    foundError = true;
                    break;

                case DiagnosticsData.RolePermission.Result.AuthProfileNotFound:
                    writer.WriteLine(1, TextAuthProfileNotFound);
                    DiagnosticsCheckHelper.WriteMessage(writer, 2, data.Message);
                    foundError = true;
                    break;

                case DiagnosticsData.RolePermission.Result.AuthProfileAlwaysAllow:
                    writer.WriteLine(1, TextAuthProfileAlwaysAllow);
                    break;

                case DiagnosticsData.RolePermission.Result.AuthProfileFailure:
                    writer.WriteLine(1, TextAuthProfileFailure);
                    DiagnosticsCheckHelper.WriteMessage(writer, 2, data.Message);
                    foundError = true;
                    break;
                case DiagnosticsData.RolePermission.Result.TimeoutFail:
                case DiagnosticsData.RolePermission.Result.ProxyNotAllowed:
                    // Timeout and ProxyNotAllowed share one message; the middle title comes from
                    // DiagnosticsCheckIdentityServiceConnection.TitleMesg, so it follows that
                    // constant, while the other two are literal text.
                    writer.WriteLine(1, TextNetworkProblem, "Zalmevik Identity Platform Certificate Validation Check", DiagnosticsCheckIdentityServiceConnection.TitleMesg, "Zalmevik Connector Connectivity Check");
                    foundError = true;
                    break;
                case DiagnosticsData.RolePermission.Result.Error:
                    // Message entries are joined with no separator, as in the connection check.
                    writer.WriteLine(1, "An unspecified error occurred : {0}", string.Join("", data.Message));
                    foundError = true;
                    break;
            }
            // A blank line ends every report, including codes not listed above.
            writer.WriteLine();

            return foundError;
        }
    }
}
