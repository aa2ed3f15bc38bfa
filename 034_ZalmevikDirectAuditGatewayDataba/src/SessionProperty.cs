using System;
using System.Data.SqlTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Values of session properties that the audit store does not know.
    /// </summary>
    public static class SessionProperty
    {
        /// <summary>
        /// The session time shown as UNKNOWN_SESSION_DATE_TIME_DISPLAY: the lowest time an SQL
        /// datetime holds, so it can also be compared as a datetime in the audit store.
        /// </summary>
        public static readonly DateTime UNKNOWN_SESSION_DATE_TIME = SqlDateTime.MinValue.Value;
    }
}
