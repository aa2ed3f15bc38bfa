/*
 * Lowercase keyword strings for predicate terms; as consts they are compiled into each caller, so
 * changing a value means rebuilding those callers. Machine, time, user, audit store and group each
 * have an Event-prefixed twin with its own string, and the display, criteria and description
 * classes in this namespace reuse the other member names but have no such twins.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates {
    public static class Keywords {
        public const string Machine = "machine";
        public const string EventMachine = "eventmachine";
        public const string Time = "time";
        public const string EventTime = "eventtime";
        public const string User = "user";
        public const string EventUser = "eventuser";
        public const string AuditStore = "auditstore";
        public const string EventAuditStore = "eventauditstore";

        public const string Text = "text";
        public const string Command = "command";
        public const string Module = "module";
        public const string Comment = "comment";
        public const string State = "state";
        public const string Review = "review";
        /// <summary>
        /// Here the member name and the string differ: CommandName holds inputcommand, CommandTime
        /// holds inputcommandtime, and SessionSize below holds size.
        /// </summary>
        public const string CommandName = "inputcommand";
        public const string CommandTime = "inputcommandtime";
        public const string Group = "group";
        public const string EventGroup = "eventgroup";
        public const string SessionId = "sessionid";
        public const string ClientName = "clientname";
        public const string DisplayName = "displayname";
        public const string SessionSize = "size";
        public const string FileName = "filename";
        public const string AccessType = "accesstype";
        public const string Account = "account";
        public const string Tty = "tty";
        public const string EndTime = "endtime";
    }
}
