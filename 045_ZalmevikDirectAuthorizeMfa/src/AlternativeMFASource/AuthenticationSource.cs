using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    /// <summary>
    /// Selects the kind of session a source creates; elevation sessions are a separate case from
    /// console and remote logins.
    /// </summary>
    public enum LoginType
    {
        /// <summary>
        /// Console login.
        /// </summary>
        ConsoleLogin,

        /// <summary>
        /// Remote login.
        /// </summary>
        RemoteLogin,

        /// <summary>
        /// Privilege Elevation.
        /// </summary>
        PrivilegeElevation,
    };

    /// <summary>
    /// Identifiers that sources report through the integer SourceId property, so each value must
    /// stay unique across sources.
    /// </summary>
    public enum MfaSourceId
    {
        /// <summary>
        /// Built-in second-factor source.
        /// </summary>
        Zalmevik,

        /// <summary>
        /// Source backed by a RADIUS server.
        /// </summary>
        Radius
    };

    /// <summary>
    /// Form of input a challenge asks the user for.
    /// </summary>
    public enum ChallengeType
    {
        /// <summary>
        /// Free text typed by the user, passed back as a SecureString answer.
        /// </summary>
        Text,
    };

    /// <summary>
    /// Outcome of one authentication step.
    /// </summary>
    public enum ChallengeResult
    {
        /// <summary>
        /// The factor was accepted and the session is authenticated.
        /// </summary>
        Success,

        /// <summary>
        /// The factor was rejected; no further challenge follows from this result.
        /// </summary>
        Failure,

        /// <summary>
        /// The source needs another answer, so the caller must call AdvanceAuthentication with the
        /// returned challenge.
        /// </summary>
        ChallengeRequired,
    };
    
    /// <summary>
    /// Contract for a pluggable second-factor source. A session from CreateSession is started once,
    /// advanced while results ask for a challenge, and must be passed to CloseSession when
    /// finished, whatever the outcome. The synchronous and cancellable overloads are alternatives
    /// for the same step.
    /// </summary>
    public interface IMfaAuthenticationSource
    {
        /// <summary>
        /// Each source should provide a unique id (defined in an enum).
        /// </summary>
        int SourceId { get; }

        /// <summary>
        /// The title of the MFA source.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Creates a login session.
        /// </summary>
        /// <param name="loginType">The login type.</param>
        /// <returns>The created session.</returns>
        LoginSession CreateSession(LoginType loginType);

        /// <summary>
        /// Starts the authentication.
        /// </summary>
        /// <param name="session">The login session.</param>
        /// <param name="username">The user name.</param>
        /// <returns>The authentication result.</returns>
        AuthenticationResult StartAuthentication(LoginSession session, string username);

        /// <summary>
        /// Starts the authentication.
        /// </summary>
        /// <param name="session">The login session.</param>
        /// <param name="username">The user name.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The authentication result.</returns>
        Task<AuthenticationResult> StartAuthentication(LoginSession session, string username, ICancellationToken token);

        /// <summary>
        /// Advances the authentication.
        /// </summary>
        /// <param name="session">The login session.</param>
        /// <param name="challenge">The challenge.</param>
        /// <param name="answer">The user input associate with the challenge, in SecureString.</param>
        /// <returns>The authentication result.</returns>
        AuthenticationResult AdvanceAuthentication(LoginSession session, Challenge challenge, SecureString answer);

        /// <summary>
        /// Advances the authentication.
        /// </summary>
        /// <param name="session">The login session.</param>
        /// <param name="challenge">The challenge.</param>
        /// <param name="answer">The user input associate with the challenge, in SecureString.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The authentication result.</returns>
        Task<AuthenticationResult> AdvanceAuthentication(LoginSession session, Challenge challenge, SecureString answer, ICancellationToken token);

        /// <summary>
        /// Indicates whether authentication result has completed successfully.
        /// </summary>
        /// <param name="session">The login session.</param>
        /// <returns>True indicates the authentication was successfully finished, otherwise, false.</returns>
        bool IsAuthenticated(LoginSession session);

        /// <summary>
        /// Closes a session.
        /// </summary>
        /// <param name="session">The session.</param>
        void CloseSession(LoginSession session);

        /// <summary>
        /// Gets the settings UI of this source.
        /// </summary>
        SettingUI SettingUI { get; }

        /// <summary>
        /// Gets the diagnostics displays for this source.
        /// </summary>
        /// <returns>A list of diagnostics display objects.</returns>
        List<IDiagnosticsDisplay> GetDiagnosticsDisplay();

        /// <summary>
        /// Gets the configuration used to trigger the diagnostics from the command line.
        /// </summary>
        /// <returns>The diagnostics command line configuration.</returns>
        IDiagnosticsCliConfiguration GetDiagnotiscsCliConfiguration();

        /// <summary>
        /// Gets the command line arguments used to trigger the diagnostics.
        /// </summary>
        /// <returns>The command line arguments.</returns>
        string GetDiagnoticsCli();
    }
}
