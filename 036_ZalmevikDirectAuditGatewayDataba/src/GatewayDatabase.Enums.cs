/*
 * Declares the plain enums for audit store database kinds, error codes, file access masks, group
 * statistics, terminal packet kinds, directory scopes, session state and status, session and
 * trustee types, and recorded window and X11 events. GroupStatistic ties four of its members to
 * SQL column types through the Column attribute.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase
{
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;

    public enum AuditStoreDatabaseType
    {
        /// <summary>
        /// Members after Unix take their values by position, so SqlServer is 3 and MSAccess is 4.
        /// </summary>
        WindowsAndUnix = 1,
        Unix = 2,
        // The kinds of database an account setup script is composed for (029's CreateScriptTask).
        SqlServer,
        MSAccess,
    }

    public enum ErrorState : byte
    {
        /// <summary>
        /// Each code is set explicitly and fits in a byte; declaration order does not follow value
        /// order, and InvalidManagerRemove at 128 is the highest.
        /// </summary>
        AccessDenied = 127,
        InvalidManagerRemove = 128,
        IncompatibleMajorNewerAuditStoreVersion = 121,
        IncompatibleMajorOlderAuditStoreVersion = 120,
        IncompatibleMinorOlderAuditStoreVersion = 119,
        IncompatibleMajorOlderClientVersion = 118,
        IncompatibleMajorNewerClientVersion = 117,
        IncompatibleMinorNewerClientVersion = 116,
        UnsupportedProductCategory = 115,
        ProductSpecificationRequired = 114,
        NoAuditStoreFound = 113,
        // A DirectAudit version 1 database cannot be attached as an audit store database.
        AuditstoreAPIVersion1 = 112,
        EmbeddedError = 2,
        InternalError = 1,
    }

    public enum FileAccessType
    {
        /// <summary>
        /// All is -1, which has every bit set, so All &amp; Write is Write; None is 0 and the
        /// others are single bits, though the type carries no Flags attribute.
        /// </summary>
        All = -1,
        None = 0,
        Read = 1,
        Write = 2,
        Execute = 4,
        ChangeAttribute = 8,
    }

    public enum GroupStatistic
    {
        [Column(SqlDbType.Int, true)]
        TotalSessions,
        [Column(SqlDbType.Int, true)]
        TotalUsers,
        [Column(SqlDbType.Int, true)]
        TotalMachines,
        [Column(SqlDbType.BigInt, true)]
        TotalLogonTime,
        /// <summary>
        /// TotalAuditStores has no Column attribute, and no group factory lists it in DbColumns;
        /// their GetPropertyValue turns a DBNull for it into 1.
        /// </summary>
        TotalAuditStores,
    }

    public enum PacketType
    {
        Unknown = 0,
        ResizeWindow,
        StandardIn,
        StandardOut,
        StandardError,
    }

    public enum ScopeType
    {
        Domain = 0,
        OU,
        Container,
        Computer,
    }

    public enum SessionState
    {
        Unknown = -1,
        InProgress = 0,
        Terminated = 1,
        Disconnected = 2,
        Completed = 3,
    }

    public enum SessionStatus
    {
        /// <summary>
        /// Members count up from None = 0, so Unavailable is 6 and Searching is 7.
        /// </summary>
        None = 0,
        ToBeReviewed,
        Reviewed,
        PendingForAction,
        KeepForever,
        ToBeDeleted,
        Unavailable,
        /// <summary>
        /// EnumCriteria leaves this value out: the user cannot search by it.
        /// </summary>
        Searching,
    }

    public enum SessionType : byte
    {
        /// <summary>
        /// Values are explicit, so Windows stays 1 even though Unix is declared first.
        /// </summary>
        Unix = 2,
        Windows = 1,
        X11 = 3,
    }

    public enum State
    {
        /// <summary>
        /// Mirrors SessionState member for member, from Unknown at -1 through Completed at 3.
        /// </summary>
        Unknown = -1,
        InProgress = 0,
        Terminated = 1,
        Disconnected = 2,
        Completed = 3,
    }

    public enum TrusteeType
    {
        User = 0,
        Group,
    }

    public enum WashEventType
    {
        /// <summary>
        /// Numbered explicitly from 1 to 13 with no zero member, so default(WashEventType) matches
        /// no name.
        /// </summary>
        Create = 1,
        Destroy = 2,
        Activate = 3,
        Deactivate = 4,
        RectangleChange = 5,
        Minimize = 6,
        Maximize = 7,
        Restore = 8,
        Settext = 9,
        Clicktext = 10,
        ConsoleText = 11,
        WindowActivate = 12,
        Desktop = 13,
    }

    public enum X11EventType
    {
        TitleChange = 0,
        Activate,
    }
}
