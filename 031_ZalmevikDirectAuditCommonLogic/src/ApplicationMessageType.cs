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
        // The ping generations wdad steps down through when a collector refuses a newer one; the
        // collector's refusal names the type byte of the message (SessionPingMessage4 writes 4).
        SessionPingExtended2 = SessionPing,
        SessionPingExtended3 = SessionPing2,
        SessionPingExtended4 = SessionPing3,
        SessionPingExtended5 = 4,
    }

    /// <summary>
    /// Payload version byte that leads a versioned session ping (SessionPingMessage4).
    /// </summary>
    public enum MessageIdentifier : byte
    {
        V4 = 4,
    }
}
