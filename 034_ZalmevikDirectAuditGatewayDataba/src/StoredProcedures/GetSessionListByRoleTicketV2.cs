/*
 * Finds the sessions whose audit trail holds any of the given role values and, when tickets are
 * also given, any of the given ticket values. Roles and tickets arrive as semicolon-separated
 * strings. BuildAuditTrailEventParameterValueSql turns each list into an OR group of equality
 * tests on the parameter text value. StoredProcedure wraps each group in a filter on the dzdo
 * category, the role or ticket event id and the parameter name. With both lists present the two
 * filtered session sets are intersected; otherwise whichever filter exists is appended to a single
 * query.
 */
using System;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlClient;
using System.Text;
using System.Security.Principal;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class GetSessionListByRoleTicketV2 : GatewayStoredProcedure<GetSessionListByRoleTicketV2, GetSessionListByRoleTicketV2.Input, GetSessionListByRoleTicketV2.Output, GetSessionListByRoleTicketV2.Variables>
    {
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string dzdo_CATEGORY = "dzdo";
        private const string EVENTID_ROLE = "0";
        private const string EVENTID_TICKET = "2";
        /// <summary>
        /// Only ';' separates list entries, and entries are not trimmed, so spaces around a value
        /// stay part of it.
        /// </summary>
        private static readonly char[] elementDelimiter = new char[] { ';' };

        ///<summary>
        /// Gets the sql fragments of role and ticket filters.
        ///</summary>
        private static string BuildAuditTrailEventParameterValueSql(string elements)
        {
            // For "a;b" the result is "(", then the test for a, then "OR", then the test for b,
            // then ")", with spacing as SqlHelper.Build produces it. For a single entry the first
            // index is also the last, so the group opens and closes around one test. Null or empty
            // input leaves splits null and returns an empty string, which the caller reads as no
            // filter.
            string[] splits = null;

            if (!string.IsNullOrEmpty(elements))
            {
                // RemoveEmptyEntries drops the blanks from input like "a;;b;", so the
                // IsNullOrEmpty test below never skips an entry and the first and last indexes
                // always open and close the group. Input made only of delimiters, such as ";",
                // yields no entries and returns an empty string.
                splits = elements.Split(elementDelimiter, StringSplitOptions.RemoveEmptyEntries);
            }

            if (splits != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < splits.Length; i++)
                {
                    if (!string.IsNullOrEmpty(splits[i]))
                    {
                        if (i == 0)
                        {
                            sb.Append("(");
                        }

                        // Each value is escaped by StringPredicate.EscapeNormalString and written
                        // as an N'' Unicode literal, so it is compared with the text value as an
                        // nvarchar string.
                        string test = SqlHelper.Build("(", AuditTrailEventParameterValues.TextValue, "=",
                            "N'" + StringPredicate.EscapeNormalString(splits[i]) + "'", ")");
                        if (i != (splits.Length - 1))
                        {
                            sb.Append(test);
                            sb.Append("OR");
                        }
                        else
                        {
                            sb.Append(test);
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

        /// <summary>
        /// Only the session id is returned, one row per distinct matching session.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditTrailEvent), AuditTrailEvent.ColumnIndex.SessionID)]
            public Guid SessionId;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Roles,
            [Variable(Direction.Input)]
            Tickets,
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        // used for test code for Logging.
        public static void LogMessage(string msg, int auditDatabaseId)
        {
            // Opens a separate audit store connection only to write msg through SqlTrace, and
            // closes it when the using block ends.
            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlTrace.Trace(connection, "DEBUGTRACE = {0}", msg);
            }
        }

        [SqlProcedure(Name = "GetSessionListByRoleTicketV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string roles, string tickets, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            // check permission
            AccessRight accessRight = new AccessRight(@"context connection=true");
            if (!accessRight.HasAuditEventPermission(
                 auditDatabaseId,
                 AuditTrailRight.Read))
            {
                // Raise exception
                byte RA_SEVERITY_USER_ERROR = 127;
                string errorSql = string.Format(@"RAISERROR('{0}',16,{1})", "Access denied.", RA_SEVERITY_USER_ERROR);
                using (SqlCommand cmd = SqlHelper.CreateCommand(errorSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // Either expression is empty when its list is null, empty or only delimiters. The
            // emptiness of these two strings, not of the raw parameters, decides which filters are
            // built and which query shape is used.
            string roleExpression = BuildAuditTrailEventParameterValueSql(roles);
            string ticketExpression = BuildAuditTrailEventParameterValueSql(tickets);

            string roleFilterSql = string.Empty;
            string ticketFilterSql = string.Empty;

            if (!string.IsNullOrEmpty(roleExpression))
            {
                // The role filter ties the value test to role events: dzdo category, event id 0
                // and parameter name role. It starts with AND so it can be appended straight after
                // the product-name test in the WHERE clause.
                roleFilterSql = SqlHelper.Build(
                    "AND", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'", dzdo_CATEGORY), "AND",
                    BaseAuditTrailEvent.EventID, "=", string.Format("'{0}'", EVENTID_ROLE), "AND",
                    AuditParameter.Name, "=", "N'role'", "AND",
                    roleExpression, ")");
            }

            if (!string.IsNullOrEmpty(ticketExpression))
            {
                // Same shape as the role filter, using event id 2 and parameter name ticket.
                ticketFilterSql = SqlHelper.Build(
                    "AND", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'", dzdo_CATEGORY), "AND",
                    BaseAuditTrailEvent.EventID, "=", string.Format("'{0}'", EVENTID_TICKET), "AND",
                    AuditParameter.Name, "=", "N'ticket'", "AND",
                    ticketExpression, ")");
            }

            string sqlText = string.Empty;
            // Role and ticket values sit on different events, so a single WHERE clause with both
            // filters ANDed would need one event to be both event 0 and event 2, and would match
            // nothing. Instead each filter gets its own subquery, and INTERSECT keeps only the
            // sessions found in both.
            if (!string.IsNullOrEmpty(roleExpression) && !string.IsNullOrEmpty(ticketExpression))
            {
                // Case 1
                sqlText = Build(
                    "SELECT DISTINCT",Session.SessionId, "FROM", typeof(Session), "WHERE",
                    Session.SessionId, "IN (",
                    "SELECT", "DISTINCT", AuditTrailEvent.SessionID, "FROM", typeof(AuditTrailEvent),
                    "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "WHERE", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), string.IsNullOrEmpty(roleFilterSql) ? SqlHelper.Build(string.Empty) : roleFilterSql,

                    "INTERSECT",

                    "SELECT", "DISTINCT", AuditTrailEvent.SessionID, "FROM", typeof(AuditTrailEvent),
                    "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "WHERE", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), string.IsNullOrEmpty(ticketFilterSql) ? SqlHelper.Build(string.Empty) : ticketFilterSql,
                    ")");
            }
            else
            {
                // With one list given, the other filter is an empty string and the subquery
                // applies only the present one. With both lists empty, no filter is added and
                // every session with an event under the product name is returned.
                sqlText = Build(
                    "SELECT DISTINCT", Session.SessionId, "FROM", typeof(Session), "WHERE",
                    Session.SessionId, "IN (",
                    "SELECT", "DISTINCT", AuditTrailEvent.SessionID, "FROM", typeof(AuditTrailEvent),
                    "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "WHERE", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), string.IsNullOrEmpty(roleFilterSql) ? SqlHelper.Build(string.Empty) : roleFilterSql,
                    string.IsNullOrEmpty(ticketFilterSql) ? SqlHelper.Build(string.Empty) : ticketFilterSql,
                    ")");
            }

            // The query runs on the audit store for auditDatabaseId, while the permission check
            // above used the context connection.
            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // The assembled SQL, including both filters, is traced before execution so it can
                // be inspected alongside the returned sessions.
                SqlTrace.Trace(connection, "sql = {0}", sqlText);

                using (SqlCommand command = CreateCommand(connection, sqlText))
                {
                    Execute(command);
                }

            }


        }
    }
}
