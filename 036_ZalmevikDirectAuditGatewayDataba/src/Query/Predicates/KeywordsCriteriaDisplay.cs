/*
 * Follows Predicates.Keywords member for member, minus the Event-prefixed ones, giving each
 * keyword an alternative string; most repeat the keyword text but several do not.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    public static class KeywordsCriteriaDisplay
    {
        public const string Machine = "machine";
        public const string Time = "time";
        public const string User = "user";
        public const string AuditStore = "auditstore";
        /// <summary>
        /// Differs from the keyword string: Text gives parameter here, and Module, two lines down,
        /// gives application.
        /// </summary>
        public const string Text = "parameter";
        public const string Command = "command";
        public const string Module = "application";
        public const string Comment = "comment";
        public const string State = "state";
        public const string Review = "review";
        public const string CommandName = "inputcommand";
        public const string CommandTime = "inputcommandtime";
        public const string Group = "group";
        /// <summary>
        /// Unlike their lowercase neighbours, SessionId and ClientName hold capitalised two-word
        /// text, the same as their KeywordsDisplay labels.
        /// </summary>
        public const string SessionId = "Session Id";
        public const string ClientName = "Client Name";
        public const string DisplayName = "displayname";
        public const string SessionSize = "size";
        public const string FileName = "";
        public const string AccessType = "";
        public const string Account = "account";
        public const string Tty = "tty";
        public const string EndTime = "endtime";

    }
}
