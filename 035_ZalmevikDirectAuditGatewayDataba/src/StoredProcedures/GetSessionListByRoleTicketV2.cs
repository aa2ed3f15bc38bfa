using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    ///  <para>Stored Procedure to get the session list of a given session role and ticket.</para> 
    ///  <para>
    ///  In the login session, Dzdo will record a role and ticket, The session detail contains the RoleEvent and TicketEvent.<br />
    ///  This SP will return the session Ids those RoleEvent and TicketEvent are in the included list.<br />
    ///  For a login session, there will be only one ticket and role.<br />
    ///  But for a command session, there will be multiple roles and tickets.<br />
    ///</para>
    ///  <para>
    ///  Example:
    ///  A client connection:
    ///  Login in Unix system as usera
    ///  dzdo -r rolea su - userb    =====&gt;  dzdo role event
    ///  dzdo -r rolec su - userd   ====&gt;    dzdo role event
    ///  dzdo sh                    ====&gt;    dzdo role and ticket event
    ///  dzdo -r roled ls            ====&gt;   dzdo role and ticket event
    ///
    ///  then there will be 5 session being created.In this client connection, there will be 2 command session.
    ///  so if queried with role "rolea", the result will contains 1 session, which is login session just with rolea as an role.
    ///  If queried with role "rolec", the result will contains 2 session, which is login session and command session with rolec as an role.
    ///  If queried with ticket "sh", the result will contains 2 session, which is login session and command session with sh as an ticket.
    ///  If queried with role "roled" and ticket "sh", the result will contains 1 session. It is command session.
    ///  </para>
    /// </summary>
    /// <remarks>version 3.0</remarks>
    public class GetSessionListByRoleTicketV2 : GatewayStoredProcedure<GetSessionListByRoleTicketV2, GetSessionListByRoleTicketV2.Input, GetSessionListByRoleTicketV2.Output, GetSessionListByRoleTicketV2.Variables>
    {
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        const string dzdo_CATEGORY = "dzdo";
        const string EVENTID_ROLE = "0"; // dzdo read the Role
        const string EVENTID_ROLE_V2 = "4"; // dzdo read the expanded Role
        const string EVENTID_TICKET = "2"; // dzdo read the ticket
        /// <summary>
        /// Roles and tickets arrive as one string, with the values separated by ';'.
        /// </summary>
        static readonly char[] elementDelimiter = new char[] { ';' };

        /// <summary>
        /// Turns a ';'-separated list into equality tests on TextValue, joined with OR and escaped
        /// as N'' literals. For example, "a;b" gives "((TextValue = N'a')OR(TextValue = N'b'))",
        /// apart from the spacing that Build adds. A null or empty input returns an empty string.
        /// </summary>
        static string BuildAuditTrailEventParameterValueSql(string elements)
        {
            string[] strarray = null;
            if (!string.IsNullOrEmpty(elements))
            {
                strarray = elements.Split(elementDelimiter);
            }
            if (strarray != null)
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < strarray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(strarray[i]))
                    {
                        // The opening parenthesis is written only while handling the first
                        // element, and the closing one only while handling the last.
                        if (i == 0)
                            sb.Append("(");

                        string condition = SqlHelper.Build(
                                                        "(",
                                                        AuditTrailEventParameterValues.TextValue,
                                                        "=",
                                                        @"N'" + StringPredicate.EscapeNormalString(strarray[i]) + @"'",
                                                        ")"
                                                        );

                        if (i != strarray.Length - 1)
                        {
                            sb.Append(condition);
                            sb.Append("OR");
                        }
                        else
                        {
                            sb.Append(condition);
                            sb.Append(")");
                        }
                    }
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        public struct Input
        {
            [InputMapping(0)]
            public string Roles;
            [InputMapping(1)]
            public string Tickets;
            [InputMapping(2)]
            public int AuditDatabaseId;

            public Input(string roles, string tickets, int auditDatabaseId)
            {
                this.Roles = roles;
                this.Tickets = tickets;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(AuditTrailEvent), AuditTrailEvent.SessionID)]
            public Guid SessionId;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Roles = 0,
            [Variable(Direction.Input)]
            Tickets = 1,
            [Variable(Direction.Input)]
            AuditDatabaseId = 2,
        }
        
        /// <summary>
        /// Log a message for debugging purpose.
        /// </summary>
        /// <param name="msg">The message you want to log.</param>
        public static void LogMessage(string msg, int auditDatabaseId)
        {
            // Opens its own audit store connection only so the message can go to the trace.
            string AuditStoreDbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(AuditStoreDbConnectionString))
            {
                conn.Open();
                SqlTrace.Trace(conn, "DEBUGTRACE = {0}", msg);
            }
        }
    
        /// <summary>
        /// Returns one column of distinct session ids. A session matches a role filter through a
        /// role event (id 0 or 4) and a ticket filter through a ticket event (id 2).
        /// </summary>
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        [SqlProcedure(Name = "GetSessionListByRoleTicketV2")]
        public static void StoredProcedure(string clientVersion, string roles, string tickets, int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            // The value is passed as the RAISERROR state argument, which must be between 0 and
            // 255.
            const byte augDbSizeExceed = 127; // aug buffer size for error message.
            // Rights are read through the caller's own in-process connection, before the audit
            // store is opened.
            AccessRight right = new AccessRight("context connection=true");
            // Either right is enough. Without both, a severity 16 error is sent to the client and
            // no query runs.
            if ((!right.CanPerformAudit) && (!right.CanManageAuditRole))
            {
                string msg = "Access denied.";
                string rightErrorString = String.Format("RAISERROR('{0}',16,{1})", msg, System.Convert.ToInt32(augDbSizeExceed));
                using (SqlCommand cmd = SqlHelper.CreateCommand(rightErrorString))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }
            // The role and ticket conditions both add their parameters to this one list. The whole
            // list must be attached to the command that runs the final SQL text.
            List<SqlParameter> oSqlParameterList = new List<SqlParameter>();
            String roleMultiSearchConditionalSql = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue, roles,
                "role", ref oSqlParameterList, true);
            String ticketMultiSearchConditionalSql = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue, tickets,
                "ticket", ref oSqlParameterList, true);

            // Stays empty when no usable role value was given. The role clause then adds no filter
            // at all.
            String conditionalSqlForRoles = string.Empty;
            if (!String.IsNullOrEmpty(roleMultiSearchConditionalSql))
            {
                // Only the 'role' parameter of dzdo role events is matched, so a ticket value
                // equal to a role name cannot satisfy the role filter.
                conditionalSqlForRoles = SqlHelper.Build
                (
                "AND",
                "(",
                AuditTrailCategory.Category,
                "=",
                String.Format("'{0}'", dzdo_CATEGORY),
                "AND",
                BaseAuditTrailEvent.EventID,
                "IN (",// only from dzdo role event
                String.Format("'{0}'", EVENTID_ROLE),
                ",",// only from dzdo expanded role event
                String.Format("'{0}'", EVENTID_ROLE_V2),
                ") AND",
                AuditParameter.Name,
                "=",
                @"N'role'",
                roleMultiSearchConditionalSql,
                ")"
                );
            }

            // Stays empty when no usable ticket value was given, in the same way as the role
            // clause.
            String conditionalSqlForTickets = string.Empty;
            if (!String.IsNullOrEmpty(ticketMultiSearchConditionalSql))
            {
                conditionalSqlForTickets = SqlHelper.Build
                (
                "AND",
                "(",
                AuditTrailCategory.Category,
                "=",
                String.Format("'{0}'", dzdo_CATEGORY),
                "AND",
                BaseAuditTrailEvent.EventID,
                "=",
                String.Format("'{0}'", EVENTID_TICKET),
                "AND",
                AuditParameter.Name,
                "=",
                @"N'ticket'",
                ticketMultiSearchConditionalSql,
                ")"
                );
            }

            String conditionalSqlConnectingRolesTickets = string.Empty;
            // With both filters present, a session must have a matching role event and a matching
            // ticket event. Those can be two different events, so the two id sets are intersected;
            // one WHERE clause applied to a single event row could never match both. For example,
            // roles "roled" and tickets "sh" give only the command session that has both.
            if (!String.IsNullOrEmpty(roleMultiSearchConditionalSql) && !String.IsNullOrEmpty(ticketMultiSearchConditionalSql))
            {
                conditionalSqlConnectingRolesTickets = Build
                (
                "SELECT DISTINCT", Session.SessionId,
                "FROM", typeof(Session),
                "WHERE", Session.SessionId,
                "IN (",
                "SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct),
                "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "INNER JOIN", typeof(AuditParameter),
                "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailEventParameterValues),
                "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                "WHERE", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                 string.IsNullOrEmpty(conditionalSqlForRoles) ? SqlHelper.Build(String.Empty) : conditionalSqlForRoles,
                "INTERSECT",
                "SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct),
                "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "INNER JOIN", typeof(AuditParameter),
                "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailEventParameterValues),
                "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                "WHERE", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                string.IsNullOrEmpty(conditionalSqlForTickets) ? SqlHelper.Build(String.Empty) : conditionalSqlForTickets,
                ")"
                );
            }
            else
            {
                // Here at most one of the two filters is present. With neither present, every
                // session that has any "Zalmevik Suite" event is returned.
                conditionalSqlConnectingRolesTickets = Build
                (
                "SELECT DISTINCT", Session.SessionId,
                "FROM", typeof(Session),
                "WHERE", Session.SessionId,
                "IN (",
                "SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct),
                "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "INNER JOIN", typeof(AuditParameter),
                "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailEventParameterValues),
                "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                "WHERE", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                string.IsNullOrEmpty(conditionalSqlForRoles) ? SqlHelper.Build(String.Empty) : conditionalSqlForRoles,
                string.IsNullOrEmpty(conditionalSqlForTickets) ? SqlHelper.Build(String.Empty) : conditionalSqlForTickets,
                ")"
                );
            }

            string AuditStoreDbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(AuditStoreDbConnectionString))
            {
                conn.Open();
                SqlTrace.Trace(conn, "sql = {0}", conditionalSqlConnectingRolesTickets);
                using (SqlCommand cmd = CreateCommand(conn, conditionalSqlConnectingRolesTickets))
                {
                    // Needed before execution, because the SQL text refers to these parameters by
                    // name.
                    cmd.Parameters.AddRange(oSqlParameterList.ToArray());
                    Execute(cmd);
                }
            }
        }
    }
}
