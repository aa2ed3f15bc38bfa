namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    /// <summary>
    /// Provides the configuration data used to trigger the diagnostics.
    /// </summary>
    public interface IDiagnosticsCliConfiguration
    {
        /// <summary>
        /// Gets the diagnostic source specific argument.
        /// </summary>
        char Argument { get; }

        /// <summary>
        /// Gets the description of the diagnostic source (ex. "Run diagnostics for Radius").
        /// </summary>
        string Description { get; }
    }
}
