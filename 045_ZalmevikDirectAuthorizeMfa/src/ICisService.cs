/*
 * Declares the connector types, a source of tenant, connector, proxy and timing settings, and the
 * service calls that start and advance a challenge or run diagnostic checks. The two Response
 * aliases keep the REST response used by challenge calls apart from the diagnostics response.
 */
using System;
using System.Threading;
using static Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData;
using static Zalmevik.DirectAuthorize.Agent.Common.RestPost;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.DirectAuthorize.Common;
using Response = Zalmevik.DirectAuthorize.Agent.Common.RestResponses.Response;
using DiagnosticsResponse = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public enum ConnectorType
    {
        Zalmevik = 0,
        /// <summary>
        /// Takes the value 1, following Zalmevik's explicit 0.
        /// </summary>
        Jalnetra
    }

    public interface ICisSettingSource
    {
        string TenantOverride { get; }
        string ConnectorOverride { get; }
        string WebProxyOverride { get; }

        bool DisableCloudProxy { get; }

        bool IgnoreIwaCertError { get; }

        TimeSpan CloudPollingInterval { get; }
        TimeSpan ConnectorPersistentTimeout { get; }
        TimeSpan InvalidConnectorTimeout { get; }

        /// <summary>
        /// Takes the proxy URL, so a credential can differ per proxy.
        /// </summary>
        Credential GetProxyCredential(string proxyUrl);
    }

    public interface ICisService
    {
        /// <summary>
        /// The user and cancellation source are optional and default to null.
        /// </summary>
        Response StartChallenge(ICisUser user = null, CancellationTokenSource source = null);
        Response AdvanceAuthentication(string mechanismName, AdvanceAuthentication post, CancellationTokenSource source = null);

        // Diagnostics related functions
        DiagnosticsResponse CheckIdentityCertificate(bool forceCheckConnector, bool ignoreIwaCertError, bool ignoreCloudCertError, ICisUser user);
        /// <summary>
        /// Each diagnostics check returns the DiagnosticsData Response and takes the user being
        /// checked.
        /// </summary>
        DiagnosticsResponse CheckIdentityConnection(bool ignoreIwaCertError, ICisUser user);
        DiagnosticsResponse CheckRolePermission(ICisUser user);
        DiagnosticsResponse CheckConnector(string iwaHostName, ICisUser user);
    }
}
