/*
 * Holds the user-facing title for each predicate keyword, matched by member name with
 * KeywordsCriteriaDisplay and KeywordsDescription.
 */
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    public static class KeywordsDisplay
    {
        public const String Machine = "Machine";
        public const String Time = "Session Time";
        public const String User = "User";
        public const String AuditStore = "Auditstore";
        /// <summary>
        /// Unlike most titles, Text, Command and Module describe the data searched rather than
        /// restating the keyword.
        /// </summary>
        public const String Text = "Parameters of Commands and Applications";
        public const String Command = "Unix Outputs and Commands";
        public const String Module = "Windows Applications";
        public const String Comment = "Comment";
        public const String State = "State";
        public const String Review = "Review Status";
        public const String CommandName = "Unix Command Name";
        public const String CommandTime = "Unix Command Time";
        public const String Group = "Group";
        public const String SessionId = "Session Id";
        public const String ClientName = "Client Name";
    }
}
