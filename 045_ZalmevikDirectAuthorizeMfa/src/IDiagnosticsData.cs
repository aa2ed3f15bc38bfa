using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Provides a context for diagnostics tests (including telemetry display).
    /// </summary>
    public interface IDiagnosticsTestContext
    {
        /// <summary>
        /// Starts the diagnostics test.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the diagnostics test.
        /// </summary>
        void Stop();
    }

    /// <summary>
    /// Defines a display and testing backend for an individual MFA provider.
    /// </summary>
    public interface IDiagnosticsDisplay
    {
        /// <summary>
        /// Gets the title of the diagnostics display.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Runs this provider's test and writes progress to the console writer. The cancellation
        /// token is optional and may be null.
        /// </summary>
        DiagnosticsTestResult RunTest(DiagnosticsRunContext context, ConsoleWriter writer, ICancellationToken cancellationToken = null);

        /// <summary>
        /// Attaches a run context to this display.
        /// </summary>
        void AddContext(DiagnosticsRunContext context);
    }
}
