using System.Net.Mail;
using System.Security.Cryptography;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.AuditTrail
{
    // Enumerations for Binary messages
    public enum AuditTrailMessage : byte
    {
        Unknown = 0,
        AddAuditTrail = 1,
        VersionExchange = 2
    }

    /// <summary>
    /// Bit flags combined in the target masks read from the registry.
    /// </summary>
    enum AuditTrailTargetType
    {
        Auditdb = 1 << 0,
        EventsViewer = 1 << 1
    }
    /// <summary>
    /// Records Level
    /// </summary>
    public enum eLevel
    {
        /// <summary>
        /// Critical Level
        /// </summary>
        ECritical = 1,

        /// <summary>
        /// Error Level
        /// </summary>
        EError = 2,

        /// <summary>
        /// Warning Level
        /// </summary>
        EWarning = 3,

        /// <summary>
        /// Info Level
        /// </summary>
        EInformation = 4,

        /// <summary>
        /// Verbose Level
        /// </summary>
        EVerbose = 5,

        /// <summary>
        /// Trace Level
        /// </summary>
        ETrace = 6
    }
}
