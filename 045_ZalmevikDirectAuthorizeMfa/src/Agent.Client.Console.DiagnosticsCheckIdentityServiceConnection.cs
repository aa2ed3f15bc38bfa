/*
 * Checks whether the agent can reach the identity platform for one user and tenant, and prints a
 * verdict to the console. AddContext registers the context objects this check needs: a
 * network-problem flag, a config-client context and, when no user was given, a current-user
 * context. RunTest later reads these back by type from the same run context. It resolves the user
 * and tenant, asks ConfigClient for a connection result, checks for cancellation, and lets
 * WriteReport turn the result code into messages and an error flag. An error downgrades the
 * outcome to Warning, is folded into a prerequisite result if one is registered, and sets the
 * shared network-problem flag.
 */
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// This class represents Diagnostic test for connection to identity service.
    /// </summary>
    public class DiagnosticsCheckIdentityServiceConnection : IDiagnosticsDisplay
    { 
        /// <summary>
        /// Printed only for the Success code; each failure code prints its own inline message in
        /// WriteReport.
        /// </summary>
        private const string TextSuccess = "The Identity Platform can communicate.";
        /// <summary>
        /// Handed unchanged to ConfigClient.CheckIdentityConnection; false when the caller does not
        /// pass it.
        /// </summary>
        private readonly bool m_ignoreIwaCertError;
        /// <summary>
        /// Explicit user to test; when null, RunTest falls back to the current-user context that
        /// AddContext registers.
        /// </summary>
        private readonly ICisUser m_user;
        /// <summary>
        /// Explicit tenant URL; when null or whitespace, RunTest uses
        /// AgentSettings.ConfiguredTenantUrl instead.
        /// </summary>
        private readonly string m_tenant;

        /// <summary>
        /// Title of the test.
        /// </summary>
        public const string TitleMesg = @"Zalmevik Identity Platform Connectivity Check";

        /// <summary>
        /// Get the title of the test.
        /// </summary>
        public string Title { get { return TitleMesg; } }

        /// <summary>
        /// Construct the object with ignore IWA certificate error and the tenant URL.
        /// </summary>
        /// <param name="ignoreIwaCertError">Inditate if ignore IWA certificate error.</param>
        /// <param name="tenant">The tenant URL.</param>
        /// <param name="user">The user.</param>
        public DiagnosticsCheckIdentityServiceConnection(bool ignoreIwaCertError = false, string tenant = null, ICisUser user = null)
        {
            m_ignoreIwaCertError = ignoreIwaCertError;
            m_user = user;
            m_tenant = tenant;
        }

        /// <summary>
        /// Add the context into the run context object.
        /// </summary>
        /// <param name="context">The context object in the test.</param>
        public void AddContext(DiagnosticsRunContext context)
        {
            // AddUnique does nothing if an object of the same type is already present, so several
            // checks that request one context share a single instance.
            context.AddUnique<DiagnosticsTestNetworkProblem>();
            context.AddUnique<DiagnosticsTestContextConfigClient>();
            // The current-user context is needed only when no user was supplied, which is the only
            // case where RunTest's `??` reads it.
            if (m_user == null)
            {
                context.AddUnique<DiagnosticsTestContextCurrentUser>();
            }
        }

        /// <summary>
        /// Run the test implementation.
        /// </summary>
        /// <param name="context">Context saved in the run context object.</param>
        /// <param name="writer">The writer for writing the test results.</param>
        /// <param name="cancellationToken">The global Cancel token.</param>
        /// <returns>The result of the test.</returns>
        public DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null)
        {
            bool foundError = false;

            DiagnosticsCheckHelper.WriteCheckStart(writer);

            // Requires AddContext to have run on this same context first; with no explicit user,
            // Get finds the current-user object only if it was registered.
            ICisUser user = m_user ?? context.Get<DiagnosticsTestContextCurrentUser>().CurrentUser;
            // For example, m_tenant of "  " counts as unset, so the configured tenant URL is used.
            string tenant = string.IsNullOrWhiteSpace(m_tenant) ? AgentSettings.ConfiguredTenantUrl : m_tenant;

            // The resolved user's Upn and Sid travel with the tenant, so the result reflects that
            // user rather than the process identity.
            DiagnosticsData.IdentityConnection data = ConfigClient.CheckIdentityConnection(m_ignoreIwaCertError, tenant, user.Upn, user.Sid);

            // Cancellation is checked after the connection call returns and before anything is
            // reported.
            DiagnosticsCheckHelper.ThrowIfCancel(cancellationToken);

            // WriteReport returns true for each failure code it handles and false for Success, so
            // NoConnector, for example, leads to Warning below.
            foundError = WriteReport(writer, data);

            // A failed connection is reported as Warning, not Failure, by this check.
            var ret = foundError ? DiagnosticsTestResult.Warning : DiagnosticsTestResult.Success;

            // AddContext does not register the prerequisite context, so it may be absent; when it
            // is absent, aggregation is skipped.
            var prerequisite = context.Get<DiagnosticsTestContextConnectorsPrerequisiteResult>();
            if (prerequisite != null)
            {
                prerequisite.Aggregate(ret);
            }

            // The flag is set only on error and is never cleared here, so a later successful check
            // leaves it true.
            if (foundError)
            {
                // AddUnique keeps one instance per type, so this flag lands on the same object any
                // other holder of this run context gets from Get.
                var networkProblem = context.Get<DiagnosticsTestNetworkProblem>();
                if (networkProblem != null)
                    networkProblem.Has = true;
            }
            return ret;
        }

        /// <summary>
        /// Maps the result code to text, reading detail strings from data.Message by position.
        /// Codes not listed print nothing but the trailing blank line and return false.
        /// </summary>
        private static bool WriteReport(ConsoleWriter writer, DiagnosticsData.IdentityConnection data)
        {
            bool foundError = false;
            switch (data.ResultValue)
            {
                case DiagnosticsData.IdentityConnection.Result.Success:
                    writer.WriteLine(1, TextSuccess);
                    break;
                case DiagnosticsData.IdentityConnection.Result.NoneWork:
                    writer.WriteLine(1, "None of the Zalmevik connectors worked.");
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.NoConnector:
                    writer.WriteLine(1, "There are no connectors in the AD forest.");
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.NoInfoRetrieved:
                    writer.WriteLine(1, "There is a problem in retrieving connector information from the AD forest. There might be a problem with the network connection.");
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.TrustFailure:
                    // Message entry 0 is quoted as the destination that failed the trust check.
                    writer.WriteLine(1, "The connection to '{0}' failed to establish a trust relationship for the SSL/TLS. Please check that the certificate has been installed.", DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.InvalidUrl:
                    writer.WriteLine(1, "There is a Domain Name Service resolution problem. There might be a problem with the network connection.");
                    // For InvalidUrl, entry 0 is the detail text and entry 1 the destination;
                    // ProxyInvalid below adds entry 2 as the proxy server.
                    writer.WriteLine(2, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(2, "Send Destination : {0}", DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.ConnectFailure:
                    writer.WriteLine(1, "The connection to '{0}' has failed. Either a service is not available or the firewall does not allow the connection.", DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.ProxyInvalid:
                    writer.WriteLine(1, "There is a problem in the proxy server.");
                    writer.WriteLine(2, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(2, "Send Destination : {0}", DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    writer.WriteLine(2, "Proxy Server : {0}", DiagnosticsCheckHelper.GetStringFromList(2, data.Message));
                    // The proxy and response-failure cases also print the response header at the
                    // detail level.
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 2, data.ResponseHeader);
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.ProxyCredential:
                    writer.WriteLine(1, "The connection to the proxy server '{0}' has a credential related problem. Please make sure that the username and the password are correct for the proxy server.", DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 2, data.ResponseHeader);
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.ConnectResponseFailure:
                    writer.WriteLine(1, "The connection has an issue. Please see below for more details.");
                    writer.WriteLine(2, DiagnosticsCheckHelper.GetStringFromList(0, data.Message));
                    writer.WriteLine(2, "Send Destination : {0}", DiagnosticsCheckHelper.GetStringFromList(1, data.Message));
                    DiagnosticsCheckHelper.WriteResponseHeader(writer, 2, data.ResponseHeader);
                    foundError = true;
                    break;
                case DiagnosticsData.IdentityConnection.Result.Error:
                    // Message entries are joined with no separator, so ["a", "b"] prints as "ab".
                    writer.WriteLine(1, "An unspecified error occurred : {0}", string.Join("", data.Message));
                    foundError = true;
                    break;
            }
            // A blank line closes every report, whichever case ran.
            writer.WriteLine();

            return foundError;
        }
    }
}
