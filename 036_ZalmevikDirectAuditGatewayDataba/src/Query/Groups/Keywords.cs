/*
 * Five lowercase string constants, one per grouping keyword, so every caller matches the same
 * spelling.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups {
    public static class Keywords {
        public const string Machine = "machine";
        public const string Date = "date";
        public const string User = "user";
        public const string AuditStore = "auditstore";
        public const string Group = "group";
    }
}
