namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// First byte of an application message the agent sends its collector (see
    /// ApplicationMessage.CreateApplicationMessage).
    /// </summary>
    public enum ApplicationMessageType : byte
    {
        SessionPing = 1,
        SessionPing2 = 2,
        SessionPing3 = 3,
        SessionPingExtended3 = 4,
        SessionPingExtended4 = 5,
        SessionPingExtended5 = 6,
    }

    /// <summary>
    /// Payload version byte that leads a versioned session ping (SessionPingMessage4).
    /// </summary>
    public enum MessageIdentifier : byte
    {
        V4 = 4,
    }
}
