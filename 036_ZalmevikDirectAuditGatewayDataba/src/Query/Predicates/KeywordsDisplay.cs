/*
 * Title-case labels for the 22 predicate keywords that are not Event-prefixed, with the same
 * member names as Predicates.Keywords, so a keyword member can be paired with its label by name.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    public static class KeywordsDisplay
    {
        public const string Machine = "Machine";
        /// <summary>
        /// Time is labelled as the session's time, apart from EndTime's Session End Time, and Text,
        /// Command and Module below get broader labels than their keyword names suggest.
        /// </summary>
        public const string Time = "Session Time";
        public const string User = "User";
        public const string AuditStore = "Auditstore";
        public const string Text = "Parameters of Commands and Applications";
        public const string Command = "Unix Outputs and Commands";
        public const string Module = "Windows and Linux Desktop Applications";
        public const string Comment = "Comment";
        public const string State = "State";
        public const string Review = "Review Status";
        public const string CommandName = "Unix Command Name";
        public const string CommandTime = "Unix Command Time";
        public const string Group = "Group";
        public const string SessionId = "Session Id";
        public const string ClientName = "Client Name";
        public const string DisplayName = "User Display Name";
        public const string SessionSize = "Session Size";
        public const string FileName = "";
        public const string AccessType = "";
        public const string Account = "Account";
        public const string Tty = "Tty";
        public const string EndTime = "Session End Time";
    }
}
