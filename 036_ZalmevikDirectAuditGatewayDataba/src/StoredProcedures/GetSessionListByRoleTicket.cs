/*
 * Returns the distinct session IDs, from a chosen audit store, whose audit events match the given
 * role and ticket search terms. It first parses the comma-separated session IDs, rejecting any
 * that fail to parse and checking read permission on each session that exists. Each ID is then
 * bound as a numbered SQL parameter. SearchHelper turns the role and ticket terms into conditions,
 * adding its parameters to the same list, and those conditions are wrapped in category, event-ID
 * and parameter-name filters. With both kinds of term the query intersects two selects; otherwise
 * it runs a single select.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Client.Search;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// The generic arguments pass this class and its nested Input, Output and Variables types to
    /// the base, which links procedure variables to Input fields and result columns to Output
    /// fields.
    /// </summary>
    public class GetSessionListByRoleTicket :
        GatewayStoredProcedure<GetSessionListByRoleTicket, GetSessionListByRoleTicket.Input,
            GetSessionListByRoleTicket.Output, GetSessionListByRoleTicket.Variables>
    {
        /// <summary>
        /// These constants are placed into the SQL text as quoted literals rather than bound as
        /// parameters.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = @"Zalmevik Suite";
        private const string dzdo_CATEGORY = @"dzdo";
        /// <summary>
        /// Role events are matched on either of two event IDs, so both role constants go into one
        /// IN list.
        /// </summary>
        private const string EVENTID_ROLE = @"0";
        private const string EVENTID_ROLE_V2 = @"4";
        /// <summary>
        /// Ticket events are matched on this single event ID with a plain equality.
        /// </summary>
        private const string EVENTID_TICKET = @"2";

        /// <summary>
        /// Input's InputMapping attributes cast these members to int, so each Input field is tied
        /// to one of these positions.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Roles,
            [Variable(Direction.Input)]
            Tickets,
            [Variable(Direction.Input)]
            SessionIds,
            [Variable(Direction.Input)]
            AuditDatabaseId    //ID of Audit Database
        }
        /// <summary>
        /// Opens its own connection to the audit store chosen by auditDatabaseId and writes msg
        /// through SqlTrace. Nothing in this class calls it.
        /// </summary>
        public static void LogMessage(string msg, int auditDatabaseId)
        {
            var dbConStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (var con = new SqlConnection(dbConStr))
            {
                con.Open();
                SqlTrace.Trace(con, "DEBUGTRACE = {0}", msg);
            }
        }

        /// <summary>
        /// Registered under the name GetSessionListByRoleTicket, with the execution identity set to
        /// the local system SID.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "GetSessionListByRoleTicket")]
        public static void StoredProcedure(String clientVersion, String roles, String tickets, String sessionIds, int auditDatabaseId)
        {
            // The client version is checked before any input is parsed or any database is opened.
            CheckVersion(clientVersion);

            // The order of this list sets the parameter numbering used below.
            var sessionIdList = new List<Guid>();
            if (!string.IsNullOrEmpty(sessionIds))
            {
                // RemoveEmptyEntries drops empty pieces, so "a,,b" yields two entries. A
                // whitespace-only piece is kept, trims to nothing and then fails parsing.
                string[] sessionIdArray = sessionIds.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var id in sessionIdArray)
                {
                    Guid sessionId = Guid.Empty;
                    try
                    {
                        string id1 = id.Trim();
                        // For example, " N'<guid>' " trims to N'<guid>', and Substring(2, Length -
                        // 3) drops the two-character prefix and the closing quote, leaving the
                        // bare GUID text.
                        if (id1.StartsWith("N'") && id1.EndsWith("'"))
                        {
                            //
                            // Strip "N'" and "'" from the input guid
                            // Any change you need to revisit this 
                            //
                            id1 = id1.Substring(2, id1.Length - 3);
                        }
                        // If the Guid constructor throws on malformed text, the empty catch leaves
                        // sessionId at its initial value, so the check below rejects it.
                        sessionId = new Guid(id1);
                    }
                    catch (Exception)
                    {
                        //
                        // If this value is not guid, we will throw exception in the following code
                        //
                    }

                    // A single bad entry aborts the whole call before any query is built.
                    if (sessionId == Guid.Empty)
                    {
                        throw new System.Exception("Incorrect value for input parameter sessionIds");
                    }

                    // The ID is kept in the filter even when SessionExists reports the session
                    // missing. In that case the permission check below is skipped.
                    sessionIdList.Add(sessionId);

                    if (SessionExists(sessionId, auditDatabaseId))
                    {
                        // RaiseUnauthorizedException is called for an existing session the caller
                        // cannot read, so permission is checked per session and not once per call.
                        if (!CanReadAuditTrail(sessionId, auditDatabaseId))
                        {
                            RaiseUnauthorizedException("You have no permission to execute GetSessionListByRoleTicket stored procedure");
                        }
                    }
                }
            }

            var parameters = new List<SqlParameter>();

            var sessionIdParameterNames = new List<string>();
            // For example, two IDs give @sessionId0 and @sessionId1, and sessionIdParameters
            // becomes "@sessionId0,@sessionId1".
            for (int i = 0; i < sessionIdList.Count; i++)
            {
                string parameterName = "@sessionId" + i;
                sessionIdParameterNames.Add(parameterName);
                parameters.Add(new SqlParameter(parameterName, sessionIdList[i]));
            }
            // With no session IDs the list is "NULL", so the query stays valid and matches no rows.
            string sessionIdParameters = sessionIdParameterNames.Count > 0 ? string.Join(",", sessionIdParameterNames.ToArray()) : "NULL";

            // search roles for AuditEventId = dzdo.logger.introNetDzdoRole_v2
            string roleSearch = SearchHelper.BuildMultiSearchConditionalSql(
                AuditTrailEventParameterValues.TextValue, roles, @"role", ref parameters, true);
            // search tickets for AuditEventId = dzdo.logger.introNetDzdoTicket_v2
            string ticketSearch = SearchHelper.BuildMultiSearchConditionalSql(
                AuditTrailEventParameterValues.TextValue, tickets, @"ticket", ref parameters, true);

            // An empty clause adds no role or ticket filter to the query.
            string extraRoleWhereClause = String.Empty;
            string extraTicketWhereClause = String.Empty;

            if (!String.IsNullOrEmpty(roleSearch))
            {
                // This builds "AND ( category = dzdo AND event ID IN (role IDs) AND parameter name
                // = N'role'" followed by roleSearch and a closing ")", so the search terms apply
                // only to role parameters of role events.
                extraRoleWhereClause = SqlHelper.Build("AND", "(",
                         AuditTrailCategory.Category, "=", @"'" + dzdo_CATEGORY + @"'", "AND",
                         BaseAuditTrailEvent.EventID, "IN (", @"'" + EVENTID_ROLE + @"'", ",", @"'" + EVENTID_ROLE_V2 + @"'", ") AND",
                         AuditParameter.Name, "=", @"N'role'",
                         roleSearch, ")");
            }
            // This is the same shape as the role clause, but with the ticket event ID and
            // parameter name N'ticket'.
            if (!String.IsNullOrEmpty(ticketSearch))
            {
                extraTicketWhereClause = SqlHelper.Build("AND", "(",
                         AuditTrailCategory.Category, "=", @"'" + dzdo_CATEGORY + @"'", "AND",
                         BaseAuditTrailEvent.EventID, "=", @"'" + EVENTID_TICKET + @"'", "AND",
                         AuditParameter.Name, "=", @"N'ticket'",
                         ticketSearch, ")");
            }

            string sql;
            // With both searches present, ANDing both clauses in one WHERE would require a single
            // parameter row named both role and ticket, which matches nothing. INTERSECT instead
            // keeps the sessions that have a matching role event and, separately, a matching
            // ticket event.
            if (!string.IsNullOrEmpty(roleSearch) && !string.IsNullOrEmpty(ticketSearch))
            {
                sql =
                    Build("SELECT", "DISTINCT", AuditTrailEvent.SessionID,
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
                        "WHERE", AuditTrailProduct.Name,
                        "=", @"'" + ZALMEVIK_SUITE_PRODUCTNAME + @"'",
                        String.IsNullOrEmpty(extraRoleWhereClause) ? SqlHelper.Build(String.Empty) : extraRoleWhereClause,
                        "AND",
                        AuditTrailEvent.SessionID, "IN (",
                        sessionIdParameters, ")",
                    "INTERSECT",
                    "SELECT", "DISTINCT", AuditTrailEvent.SessionID, "FROM", typeof(AuditTrailEvent), "INNER JOIN", typeof(BaseAuditTrailEvent), "ON",
                        BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                        "INNER JOIN", typeof(AuditTrailCategory),
                            "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                        "INNER JOIN", typeof(AuditTrailProduct),
                            "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                        "INNER JOIN", typeof(AuditParameter),
                            "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                        "INNER JOIN", typeof(AuditTrailEventParameterValues),
                            "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                        "WHERE", AuditTrailProduct.Name,
                        "=", @"'" + ZALMEVIK_SUITE_PRODUCTNAME + @"'",
                        String.IsNullOrEmpty(extraTicketWhereClause) ? SqlHelper.Build(String.Empty) : extraTicketWhereClause,
                        "AND",
                        AuditTrailEvent.SessionID, "IN (",
                        sessionIdParameters, ")"
                );
            }
            else
            {
                // This branch is reached only when at most one search is non-empty, so at most one
                // extra clause is added. When both are empty, only the product-name and session-ID
                // filters apply.
                sql =
                    Build("SELECT", "DISTINCT", AuditTrailEvent.SessionID,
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
                        "WHERE", AuditTrailProduct.Name, "=", @"'" + ZALMEVIK_SUITE_PRODUCTNAME + @"'",
                        String.IsNullOrEmpty(extraRoleWhereClause) ? SqlHelper.Build(String.Empty) : extraRoleWhereClause,
                        String.IsNullOrEmpty(extraTicketWhereClause) ? SqlHelper.Build(String.Empty) : extraTicketWhereClause,
                        "AND", AuditTrailEvent.SessionID, "IN (", sessionIdParameters, ")"
                );
            }
            // The query runs against the audit store picked by auditDatabaseId, the same store
            // used for the per-session permission checks.
            var dbConStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (var con = new SqlConnection(dbConStr))
            {
                con.Open();
                // The final SQL text is traced before it runs, which shows the built clauses but
                // not the bound values.
                SqlTrace.Trace(con, "sql = {0}", sql);

                using (var command = CreateCommand(con, sql))
                {
                    // The list holds the session ID parameters plus those SearchHelper appended
                    // through ref. Its names must match the placeholders embedded in sql.
                    command.Parameters.AddRange(parameters.ToArray());
                    // Each row returned carries only the SessionID column, which matches Output's
                    // single mapped field.
                    Execute(command);
                }
            }
        }

        private static readonly char[] elementDelimiter = { ';' };

        /// <summary>
        /// Mirrors the procedure's inputs apart from clientVersion. The constructor assigns each
        /// field by name, so its argument order differs from the field order without effect.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Roles)]
            public string Roles;
            [InputMapping((int)Variables.Tickets)]
            public string Tickets;
            [InputMapping((int)Variables.SessionIds)]
            public string SessionIds;
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(string roles, string tickets, string sessionIds, int auditDatabaseId)
            {
                SessionIds = sessionIds;
                Roles = roles;
                Tickets = tickets;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Holds one result row. The ColumnMapping attribute ties SessionId to the SessionID column
        /// of AuditTrailEvent.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditTrailEvent), (int)AuditTrailEvent.SessionID)]
            public Guid SessionId;
        }
    }
}
