/*
 * Returns the role and ticket values recorded in one session's audit trail, oldest first. The
 * stored procedure first checks the client version and read permission. It then builds one SELECT
 * that joins each audit trail event to its base event, its parameter values, its parameter
 * definitions, and its category and product. That query runs against the audit store selected by
 * the database id. Each result row carries the event id, the matched text value and the event
 * time, and the column attributes on Output map these into its fields.
 */
using System;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class GetRoleAndTicketListBySessionId : GatewayStoredProcedure<GetRoleAndTicketListBySessionId, GetRoleAndTicketListBySessionId.Input, GetRoleAndTicketListBySessionId.Output, GetRoleAndTicketListBySessionId.Variables>
    {
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string dzdo_CATEGORY = "dzdo";
        private const string ROLE_PARAM_NAME = "role";
        private const string TICKET_PARAM_NAME = "ticket";

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Each field names the table column it is read from, and the order matches the three
        /// columns in the SELECT list below.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(BaseAuditTrailEvent), BaseAuditTrailEvent.ColumnIndex.EventID)]
            public int eventId;
            [ColumnMapping(typeof(AuditTrailEventParameterValues), AuditTrailEventParameterValues.ColumnIndex.TextValue)]
            public string RoleOrTicket;
            [ColumnMapping(typeof(AuditTrailEvent), AuditTrailEvent.ColumnIndex.EventTime)]
            public DateTime time;

        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,

        }

        [SqlProcedure(Name = "GetRoleAndTicketListBySessionId")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            //check permission first
            if (SessionExists(sessionId, auditDatabaseId))
                if (!CanReadAuditTrail(sessionId, auditDatabaseId))
                    RaiseUnauthorizedException("You have no permission to execute GetRoleAndTicketListBySessionId stored procedure.");


            // Event id 0 rows supply roles and event id 2 rows supply tickets. In both branches
            // the parameter definition's position must equal the stored value's position, so only
            // the value of the parameter named role or ticket comes back, not every parameter of
            // the event. The outer parentheses keep the OR inside the category test, so both
            // branches require the dzdo category. The product name and the session id are also
            // written in as quoted literals.
            string sqlText = Build(
                "SELECT",BaseAuditTrailEvent.EventID,",",AuditTrailEventParameterValues.TextValue,",", AuditTrailEvent.EventTime,
                "FROM",typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId,"=",AuditTrailEvent.UniqueId,
                "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID,"=",AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON",AuditTrailCategory.UniqueID,"=",BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct),"ON",AuditTrailProduct.ProductID,"=",AuditTrailCategory.ProductID,
                "WHERE",AuditTrailProduct.Name,"=",string.Format("'{0}'",ZALMEVIK_SUITE_PRODUCTNAME), "AND",
                "(",AuditTrailCategory.Category,"=",string.Format("'{0}'",dzdo_CATEGORY),"AND",
                "(",BaseAuditTrailEvent.EventID,"=",string.Format("'{0}'","0"),"AND",AuditParameter.Parameter,"=",AuditTrailEventParameterValues.ParameterPosition,"AND",AuditParameter.Name,"=",string.Format("'{0}'",ROLE_PARAM_NAME),")",
                "OR","(",BaseAuditTrailEvent.EventID,"=",string.Format("'{0}'","2"),"AND",AuditParameter.Parameter,"=",AuditTrailEventParameterValues.ParameterPosition,"AND",AuditParameter.Name,"=",string.Format("'{0}'",TICKET_PARAM_NAME),")",")",
                "AND",AuditTrailEvent.SessionID,"=",string.Format("'{0}'",sessionId.ToString()),
                "ORDER BY",AuditTrailEvent.EventTime,"ASC");
                                                                                                            
                // Get connection string
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                // The connection goes to the audit store database chosen by auditDatabaseId, which
                // is where the session's events are read from.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    // The SQL text is traced on the open connection before the command runs, so
                    // the exact query can be matched against the results.
                    connection.Open();

                // Trace 1
                SqlTrace.Trace(connection, "sql = {0}", sqlText);

                    using (SqlCommand command = CreateCommand(connection, sqlText))
                    {
                        Execute(command);
                    }
            }
        }
    }
}
