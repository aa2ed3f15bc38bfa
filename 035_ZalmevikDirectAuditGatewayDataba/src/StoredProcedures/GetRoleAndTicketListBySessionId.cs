/*
 * Returns, for one session, the role and ticket text values that dzdo events recorded in the audit
 * store, with each value's event ID and event time, ordered earliest first. The client version is
 * checked first. If the session exists, the caller must also be able to read the audit trail for
 * it. The SQL is then built and run over a connection to the audit store database chosen by
 * auditDatabaseId, and the finished command is passed to Execute.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get role and ticket information according to session id.
    /// </summary>
    public class GetRoleAndTicketListBySessionId : GatewayStoredProcedure<GetRoleAndTicketListBySessionId, GetRoleAndTicketListBySessionId.Input, GetRoleAndTicketListBySessionId.Output, GetRoleAndTicketListBySessionId.Variables>
    {
        /// <summary>
        /// Compared with AuditTrailProduct.Name as a quoted SQL literal, so only events of this
        /// product are returned.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        const string dzdo_CATEGORY = "dzdo";
        /// <summary>
        /// Role values are picked by matching this exact parameter name in AuditParameter.Name.
        /// </summary>
        const string ROLE_PARAM_NAME = "role"; // assume all role parameter name is "role"
        /// <summary>
        /// Ticket values are picked by matching this exact parameter name.
        /// </summary>
        const string TICKET_PARAM_NAME = "ticket";// assume all ticket parameter name is "ticket"
        const string EVENTID_ROLE = "0"; // dzdo read the Role
        const string EVENTID_ROLE_V2 = "4"; // dzdo read the expanded Role
       
        /// <summary>
        /// Field order follows the InputMapping indexes, which match the Variables enum, so
        /// SessionId is 0 and AuditDatabaseId is 1.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public Int32 AuditDatabaseId;

            public Input(Guid sessionId, Int32 auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// RoleOrTicket holds a role for event IDs 0 or 4 and a ticket for event ID 2, so readers
        /// tell the two apart by eventId.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(BaseAuditTrailEvent), BaseAuditTrailEvent.EventID)]
            public int eventId;
            [ColumnMapping(typeof(AuditTrailEventParameterValues), AuditTrailEventParameterValues.TextValue)]
            public string RoleOrTicket;
            [ColumnMapping(typeof(AuditTrailEvent),AuditTrailEvent.EventTime)]
            public DateTime time;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,
            [Variable(Direction.Input)]
            AuditDatabaseId = 1,
        }

        [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        [SqlProcedure(Name = "GetRoleAndTicketListBySessionId")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, Int32 auditDatabaseId)
        {
            // Runs before any lookup, so the version is checked before the session check or any
            // query.
            CheckVersion(clientVersion);
            /* Session filtering has security considerations. First check if the session exists; if it
             * does, then the user simply needs audit role access to proceed.
             */
            if (SessionExists(sessionId, auditDatabaseId))
            {
                // The audit role security check
                if (!CanReadAuditTrail(sessionId,auditDatabaseId))
                    RaiseUnauthorizedException("You have no permission to execute GetRoleAndTicketListBySessionId stored procedure.");
            }

            // Equating AuditParameter.Parameter with ParameterPosition pairs each stored value
            // with the definition of its own parameter. Without it, a value would be joined to
            // every parameter of its event. Role rows come from event IDs 0 or 4 with the
            // parameter named role, and ticket rows from event ID 2 with the parameter named
            // ticket. The session ID is written into the text as a quoted literal.
            string sql = Build(
                             "SELECT", BaseAuditTrailEvent.EventID, ",", AuditTrailEventParameterValues.TextValue, ",", AuditTrailEvent.EventTime,
                             "FROM", typeof(AuditTrailEvent),
                             "INNER JOIN", typeof(BaseAuditTrailEvent),
                             "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                             "INNER JOIN", typeof(AuditTrailEventParameterValues),
                             "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                             "INNER JOIN", typeof(AuditParameter),
                             "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                             "INNER JOIN", typeof(AuditTrailCategory),
                             "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                             "INNER JOIN", typeof(AuditTrailProduct),
                             "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                             "WHERE", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), "AND",
                             "(", AuditTrailCategory.Category, "=", String.Format("'{0}'", dzdo_CATEGORY), "AND",
                             "(", BaseAuditTrailEvent.EventID, "IN (",
                             String.Format("'{0}'", EVENTID_ROLE),",",
                             String.Format("'{0}'", EVENTID_ROLE_V2), ") AND",
                             AuditParameter.Parameter, "=", AuditTrailEventParameterValues.ParameterPosition, "AND",
                             AuditParameter.Name, "=", String.Format("'{0}'", ROLE_PARAM_NAME), ")",
                             "OR",
                             "(", BaseAuditTrailEvent.EventID, "=", String.Format("'{0}'", "2"), "AND",
                             AuditParameter.Parameter, "=", AuditTrailEventParameterValues.ParameterPosition, "AND",
                             AuditParameter.Name, "=", String.Format("'{0}'", TICKET_PARAM_NAME), ")",
                             ")",
                             "AND", AuditTrailEvent.SessionID, "=", String.Format("'{0}'", sessionId.ToString()),
                             "ORDER BY", AuditTrailEvent.EventTime, "ASC"
                            );
            
            // The query runs against the audit store picked by auditDatabaseId, not against the
            // context connection.
            string AuditStoreDbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(AuditStoreDbConnectionString))
            {
                conn.Open();
                // The connection is opened first because the trace call takes it as its target.
                SqlTrace.Trace(conn, "sql = {0}", sql);
                using (SqlCommand cmd = CreateCommand(conn, sql))
                {
                    // The result columns are the three selected above, in the order the Output
                    // fields map them.
                    Execute(cmd);
                }
            }
        }
    }
}
