namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Severity level of a connector event.
    /// </summary>
    public enum ConnectorEventLevel
    {
        /// <summary>
        /// A lower value means higher severity; Error is 0.
        /// </summary>
        Error   = 0,
        Warning = 1,
        Info    = 2
    }
}
