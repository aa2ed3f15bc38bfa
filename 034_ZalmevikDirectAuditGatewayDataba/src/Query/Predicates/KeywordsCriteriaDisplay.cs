/*
 * Gives the criteria text for each predicate keyword. It has no event-prefixed members. Most
 * values equal the keyword, but Text reads "parameter", Module reads "application", and SessionId
 * and ClientName are capitalised phrases with spaces.
 */
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    public static class KeywordsCriteriaDisplay
    {
        public const String Machine = "machine";
        public const String Time = "time";
        public const String User = "user";
        public const String AuditStore = "auditstore";
        public const String Text = "parameter";
        public const String Command = "command";
        public const String Module = "application";
        public const String Comment = "comment";
        public const String State = "state";
        public const String Review = "review";
        public const String CommandName = "inputcommand";
        public const String CommandTime = "inputcommandtime";
        public const String Group = "group";
        public const String SessionId = "Session Id";
        public const String ClientName = "Client Name";
    }
}
