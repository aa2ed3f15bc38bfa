/*
 * Returns the distinct audit session ids, from a caller-supplied list, whose events carry matching
 * role or ticket parameter values. It first validates every session id, and for each session that
 * exists it checks that the caller may read its audit trail. BuildAuditTrailEventParameterValueSql
 * turns each semicolon-separated role or ticket list into an OR group of value tests. When both
 * lists yield a group, two filtered SELECTs are joined with INTERSECT, so a session must match
 * both. Otherwise a single SELECT applies whichever filter exists. The query runs on the audit
 * store database chosen by auditDatabaseId, and results are shaped by Output and Variables.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.98.0.0")]
    public class GetSessionListByRoleTicket : GatewayStoredProcedure<GetSessionListByRoleTicket, GetSessionListByRoleTicket.Input, GetSessionListByRoleTicket.Output, GetSessionListByRoleTicket.Variables>
    {
        /// <summary>
        /// Product name that every query requires in the product table's Name column.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string dzdo_CATEGORY = "dzdo";
        /// <summary>
        /// Event id values, compared as text, that mark role events and ticket events in the dzdo
        /// category.
        /// </summary>
        private const string EVENTID_ROLE = "0";
        private const string EVENTID_TICKET = "2";

        /// <summary>
        /// Separator for the role and ticket lists; with RemoveEmptyEntries, doubled or trailing
        /// separators add no items.
        /// </summary>
        private static readonly char[] elementDelimiter = { ';' };
        /// <summary>
        /// Builds one parenthesised OR chain of equality tests on the parameter text value. For
        /// example, "a;b" gives "(" then the test for a, "OR", the test for b, then ")". A null or
        /// empty input returns an empty string, and so does ";;", which splits to no items. Callers
        /// read an empty result as "no filter".
        /// </summary>
        private static string BuildAuditTrailEventParameterValueSql(string elements)
        {
            string[] items = null;
            if (!string.IsNullOrEmpty(elements))
            {
                items = elements.Split(elementDelimiter, StringSplitOptions.RemoveEmptyEntries);
            }
            if (items != null)
            {
                StringBuilder sbSql = new StringBuilder();
                for (int i = 0; i < items.Length; i++)
                {
                    if (!string.IsNullOrEmpty(items[i]))
                    {
                        // The opening parenthesis goes only before the first item and the closing
                        // one only after the last, so the group wraps the whole chain.
                        if (i == 0)
                        {
                            sbSql.Append("(");
                        }
                        // Each value is escaped by StringPredicate.EscapeNormalString and written
                        // as an N'' Unicode literal.
                        string condition = SqlHelper.Build("(", AuditTrailEventParameterValues.TextValue,
                            "=", "N'" + StringPredicate.EscapeNormalString(items[i]) + "'", ")");
                        // "OR" goes between conditions and never after the last one.
                        if (i != items.Length - 1)
                        {
                            sbSql.Append(condition);
                            sbSql.Append("OR");
                        }
                        else
                        {
                            sbSql.Append(condition);
                            sbSql.Append(")");
                        }
                    }
                }
                return sbSql.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Opens its own connection to the audit store database for the given id and writes msg to
        /// SqlTrace with a DEBUGTRACE prefix.
        /// </summary>
        public static void LogMessage(string msg, int auditDatabaseId)
        {
            string connectionString = GatewayStoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlTrace.Trace(connection, "DEBUGTRACE = {0}", msg);

            }
        }

        [SqlProcedure(Name = "GetSessionListByRoleTicket")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string roles, string tickets, string sessionIds, int auditDatabaseId)
        {
            // The version check runs before any input is parsed or any SQL is built.
            GatewayStoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.CheckVersion(clientVersion);
            if (!string.IsNullOrEmpty(sessionIds))
            {
                // Entries are comma-separated and may be bare GUIDs or N'...'-quoted GUIDs.
                string[] sessionArray = sessionIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> validatedIds = new List<string>();
                foreach (string gId in sessionArray)
                {
                    Guid guid = Guid.Empty;
                    try
                    {
                        string val = gId.Trim();
                        // Removes the leading N' and the final character: "N'abc'" (length 6)
                        // becomes Substring(2, 3) = "abc".
                        if (val.StartsWith("N'"))
                        {
                            val = val.Substring(2, val.Length - 3);
                        }
                        // A parse failure is swallowed and guid keeps its initial Guid.Empty
                        // value, so the check below rejects the entry with a single error message.
                        guid = new Guid(val);
                    }
                    catch (Exception)
                    { }
                    if (guid == Guid.Empty)
                    {
                        throw new Exception("Incorrect value for input parameter sessionIds");
                    }
                    // Permission is tested only for sessions that exist; an id with no session
                    // passes and is still added to the list.
                    if (GatewayStoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.SessionExists(guid, auditDatabaseId) && !GatewayStoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.CanReadAuditTrail(guid, auditDatabaseId))
                    {
                        RaiseUnauthorizedException("You have no permission to execute GetSessionListByRoleTicket stored procedure");
                    }
                    // The id is re-quoted from the parsed Guid, so only standard GUID text reaches
                    // the IN list, for example "N'…',N'…'".
                    validatedIds.Add("N'" + guid.ToString() + "'");
                }
                sessionIds = string.Join(",", validatedIds);
            }
            // With no session ids the list is "NULL", so the query stays valid and matches no rows.
            if (string.IsNullOrEmpty(sessionIds))
            {
                sessionIds = "NULL";
            }
            // Each condition is empty when its list is null, empty or only separators, which
            // leaves that filter out below.
            string roleCondition = BuildAuditTrailEventParameterValueSql(roles);
            string ticketCondition = BuildAuditTrailEventParameterValueSql(tickets);

            string roleSql = string.Empty;
            string ticketSql = string.Empty;
            if (!string.IsNullOrEmpty(roleCondition))
            {
                // Role filter: the event must be in category dzdo with the role event id, have a
                // parameter named role, and have a value equal to one of the roles.
                roleSql = SqlHelper.Build("AND",
                    "(", AuditTrailCategory.Category, "=", String.Format("'{0}'", dzdo_CATEGORY),
                    "AND", BaseAuditTrailEvent.EventID, "=", String.Format("'{0}'", EVENTID_ROLE),
                    "AND", AuditParameter.Name, "=", "N'role'",
                    "AND", roleCondition, ")");
            }

            if (!string.IsNullOrEmpty(ticketCondition))
            {
                // Ticket filter: the same shape as the role filter, using the ticket event id and
                // the parameter named ticket.
                ticketSql = SqlHelper.Build("AND",
                    "(", AuditTrailCategory.Category, "=", String.Format("'{0}'", dzdo_CATEGORY),
                    "AND", BaseAuditTrailEvent.EventID, "=", String.Format("'{0}'", EVENTID_TICKET),
                    "AND", AuditParameter.Name, "=", "N'ticket'",
                    "AND", ticketCondition, ")");
            }

            string strSql = string.Empty;
            // With both lists present, the first half carries only roleSql and the second only
            // ticketSql, so INTERSECT keeps sessions that have both a matching role event and a
            // matching ticket event.
            if (!string.IsNullOrEmpty(roleCondition) && !string.IsNullOrEmpty(ticketCondition))
            {
                strSql = StoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.Build("SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                    "FROM", typeof(AuditTrailEvent),
                    "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "WHERE", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                    string.IsNullOrEmpty(roleSql) ? SqlHelper.Build(string.Empty) : roleSql,
                    "AND", AuditTrailEvent.SessionID, "IN (", sessionIds, ")",
                "INTERSECT",
                "SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                    "FROM", typeof(AuditTrailEvent),
                    "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "WHERE", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                    string.IsNullOrEmpty(ticketSql) ? SqlHelper.Build(string.Empty) : ticketSql,
                    "AND", AuditTrailEvent.SessionID, "IN (", sessionIds, ")"
                );
            }
            else
            {
                // With at most one filter, a single query applies it. With neither, it returns
                // every listed session that has a product event joined to parameter rows.
                strSql = StoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.Build("SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                    "FROM", typeof(AuditTrailEvent),
                    "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "WHERE", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                    string.IsNullOrEmpty(roleSql) ? SqlHelper.Build(string.Empty) : roleSql,
                    string.IsNullOrEmpty(ticketSql) ? SqlHelper.Build(string.Empty) : ticketSql,
                    "AND", AuditTrailEvent.SessionID, "IN (", sessionIds, ")"
                );
            }

            // The query runs on the audit store database, and the SQL text is traced before it
            // executes.
            string connectionString = GatewayStoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlTrace.Trace(connection, "sql = {0}", strSql);
                using (SqlCommand command = StoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.CreateCommand(connection, strSql))
                {
                    GatewayStoredProcedure<GetSessionListByRoleTicket, Input, Output, Variables>.Execute(command);
                }
            }
        }
        #region Input/Output Mapping
        /// <summary>
        /// Carries the procedure's inputs except clientVersion; each field is bound to a Variables
        /// entry by its InputMapping attribute.
        /// </summary>
        public struct Input
        {
            [InputMapping((Int32)Variables.Roles)]
            public string Roles;
            [InputMapping((Int32)Variables.Tickets)]
            public string Tickets;
            [InputMapping((Int32)Variables.SessionIds)]
            public string SessionIds;
            [InputMapping((Int32)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;
            public Input(string roles, string tickets, string sessionIds, int auditDatabaseId)
            {
                SessionIds = sessionIds;
                Roles = roles;
                Tickets = tickets;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Each result row has a single session-id column, mapped into SessionId.
            /// </summary>
            [ColumnMapping(typeof(AuditTrailEvent), (Int32)AuditTrailEvent.SessionID)]
            public Guid SessionId;
        }

        /// <summary>
        /// Values run 0 to 3 in declaration order, and InputMapping uses these integers, so
        /// reordering entries changes which input each field binds to.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Roles = 0,
            [Variable(Direction.Input)]
            Tickets,
            [Variable(Direction.Input)]
            SessionIds,
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }
        #endregion
    }
}
