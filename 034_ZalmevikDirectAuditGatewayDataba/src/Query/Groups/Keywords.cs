/*
 * Holds the lowercase keywords that name grouping dimensions. The user group factories pass the
 * same "user" text as a literal in their GroupKeyword attributes.
 */
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    public static class Keywords
    {
        public const String Machine = "machine";
        public const String Date = "date";
        public const String User = "user";
        public const String AuditStore = "auditstore";
        public const String Group = "group";
    }
}
