namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Types of WASHing events.
    /// </summary>
    public enum WashEventType
    {
        /// <summary>
        /// Window created event.
        /// </summary>
        Create = 1,

        /// <summary>
        /// Window destroyed event.
        /// </summary>
        Destroy = 2,

        /// <summary>
        /// Window activated event.
        /// </summary>
        Activate = 3,

        /// <summary>
        /// Window deactivated event.
        /// </summary>
        Deactivate = 4,

        /// <summary>
        /// Window changed size or moved event.
        /// </summary>
        RectangleChange = 5,

        /// <summary>
        /// Window minimized event.
        /// </summary>
        Minimize = 6,

        /// <summary>
        /// Window maximized event.
        /// </summary>
        Maximize = 7,

        /// <summary>
        /// Window restored event.
        /// </summary>
        Restore = 8,

        /// <summary>
        /// Window text changed event.
        /// </summary>
        Settext = 9,

        /// <summary>
        /// Window text clicked event.
        /// </summary>
        Clicktext = 10,

        /// <summary>
        /// Console text event.
        /// </summary>
        ConsoleText = 11,

        /// <summary>
        /// Window activation/focus change event.
        /// </summary>
        WindowActivate = 12,

        /// <summary>
        /// Window event is irrelevant due something we're not able to handle
        /// (typically logging off).
        /// </summary>
        Desktop = 13
    }
}
