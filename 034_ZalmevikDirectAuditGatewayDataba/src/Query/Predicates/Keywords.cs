/*
 * Lists the lowercase keywords that identify filter predicates. Machine, time, user, audit store
 * and group each also have an "event"-prefixed form. UserGroupFactory.LimitFilterForGroup uses the
 * User keyword to find and replace user predicates.
 */
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    public static class Keywords
    {
        public const String Machine = "machine";
        public const String EventMachine = "eventmachine";
        public const String Time = "time";
        public const String EventTime = "eventtime";
        public const String User = "user";
        public const String EventUser = "eventuser";
        public const String AuditStore = "auditstore";
        public const String EventAuditStore = "eventauditstore";
        public const String Text = "text";
        public const String Command = "command";
        public const String Module = "module";
        public const String Comment = "comment";
        public const String State = "state";
        public const String Review = "review";
        /// <summary>
        /// Here the member names and values differ: CommandName maps to "inputcommand" and
        /// CommandTime to "inputcommandtime".
        /// </summary>
        public const String CommandName = "inputcommand";
        public const String CommandTime = "inputcommandtime";
        public const String Group = "group";
        public const String EventGroup = "eventgroup";
        public const String SessionId = "sessionid";
        public const String ClientName = "clientname";
    }
}
