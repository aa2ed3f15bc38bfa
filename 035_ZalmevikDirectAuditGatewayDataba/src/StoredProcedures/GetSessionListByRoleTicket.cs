using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// The purpose of the procedure is to return session identifiers for DZDO audit trail events which contain the 
    /// same Role Name and Role MFA Unlock Ticket. Additionally, having the groups of session identifiers provided 
    /// as an input filter-parameter, the procedure filters the returned session identifiers which belong to both 
    /// the role name and role ticket and input session identifiers collections.
    /// Please note that in version 19.98.0.0 SessionId and HostId column datatype was changed from uniqueidentifier to bigint.
    /// Therefore this store procedure is obsolete in the latest versions of DA.
    /// </summary>
    /// <date>2012-03-05</date>
    [Obsolete("19.98.0.0")]
    public class GetSessionListByRoleTicket : GatewayStoredProcedure<GetSessionListByRoleTicket, GetSessionListByRoleTicket.Input, GetSessionListByRoleTicket.Output, GetSessionListByRoleTicket.Variables>
    {
        /// <summary>
        /// These literals are written into the SQL text in quotes. They must not contain a single
        /// quote.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        const string dzdo_CATEGORY = "dzdo";
        const string EVENTID_ROLE = "0"; 
        const string EVENTID_ROLE_V2 = "4"; 
        const string EVENTID_TICKET = "2";   // Event Id for the role/ticket name/value pair


        /// <summary>
        /// Delimiter for array elements
        /// </summary>
        static readonly char[] elementDelimiter = new char[] { ';' };


        /// <summary>
        /// Input structure mapping.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Role names.
            /// </summary>

            [InputMapping((int)Variables.Roles)]
            public string Roles;

            /// <summary>
            /// Role tickets.
            /// </summary>
            [InputMapping((int)Variables.Tickets)]
            public string Tickets;


            /// <summary>
            /// Initializes a new instance of <see cref="Input"/> structure.
            /// </summary>
            /// <param name="roles">Role names.</param>
            /// <param name="tickets">Role tickets.</param>
            /// <param name="sessionIds">Session Ids.</param>
            /// <param name="auditDatabaseId">AuditDatabaseId.</param>
            public Input(string roles, string tickets, string sessionIds, int auditDatabaseId)
            {
                this.SessionIds = sessionIds;
                this.Roles = roles;
                this.Tickets = tickets;
                this.AuditDatabaseId = auditDatabaseId;
            }

            /// <summary>
            /// Session Ids. The operation will return SessionIds which consists of input SessionIds also. 
            /// </summary>
            [InputMapping((int)Variables.SessionIds)]
            public string SessionIds;
            /// <summary>
            /// AuditDatabaseId
            /// </summary>
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;
        }

        /// <summary>
        /// Output structure mapping.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Session Id.
            /// </summary>
            [ColumnMapping(typeof(AuditTrailEvent), (uint)AuditTrailEvent.Columns.SessionID)]
            public Guid SessionId;

        }

        /// <summary>
        /// Variables enumeration.
        /// </summary>
        /// <example>
        /// Enumeration contains input and output variables according to convention:
        /// [&lt;Name&gt; (= ordinal position)]
        /// </example>
        public enum Variables
        {
            /// <summary>
            /// The ordinal values must match the order of the InputMapping fields in Input.
            /// </summary>
            [Variable(Direction.Input)]
            Roles = 0,
            [Variable(Direction.Input)]
            Tickets = 1,
            [Variable(Direction.Input)]
            SessionIds = 2,
            [Variable(Direction.Input)]
            AuditDatabaseId = 3,
        }

        /// <summary>
        /// For debug
        /// </summary>
        /// <param name="msg"></param>
        public static void LogMessage(String msg, int auditDatabaseId)
        {
            // Each call opens its own connection to the audit store, so this is costly to use
            // inside loops.
            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                SqlTrace.Trace(conn, "DEBUGTRACE = {0}", msg);
            }
        }

        /// <summary>
        /// StoredProcedure method which will return Session Ids by the provided Role Name, Role MFA Unlock Ticket Name, Category and Extended Event
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// Attributes
        /// ExecuteAs - User who will execute the procedure. User shall have appropriate permissions in database.
        /// ExecuteBy - Who will execute the procedure.
        /// Name - Unique name for the store procedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "GetSessionListByRoleTicket")]
        public static void StoredProcedure(
            string clientVersion,
            string roles,
            string tickets,
            string sessionIds,
            int auditDatabaseId)
        {
            // The client version is checked before any input is parsed or any database is touched.
            CheckVersion(clientVersion);

            List<Guid> sessionGuids = new List<Guid>();

            //check permissions for SessionIds
            if (!string.IsNullOrEmpty(sessionIds))
            {
                // Ids are separated by commas. This is not the ';' elementDelimiter declared on
                // the class. Empty entries, as in "a,,b", are dropped.
                string[] arrSessionIds = sessionIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var ssid in arrSessionIds)
                {
                    Guid guid = Guid.Empty;
                    try
                    {
                        string strId = ssid.Trim();
                        // Strips a T-SQL Unicode literal wrapper. For "N'xyz'" it takes Length - 3
                        // characters from index 2, which drops the leading N' and the trailing
                        // quote. The closing quote is assumed, not checked.
                        if (strId.StartsWith("N'"))
                        {
                            strId = strId.Substring(2, strId.Length - 3);
                        }

                        // A malformed id throws here and leaves guid as Guid.Empty. The check
                        // below then turns it into one clear error for the caller.
                        guid = new Guid(strId);
                    }
                    catch (Exception)
                    {
                        //incorrect value
                    }

                    // An id that parses to the all-zero Guid is rejected the same way as text that
                    // failed to parse.
                    if (guid == Guid.Empty)
                        throw new Exception("Incorrect value for input parameter sessionIds");

                    // The permission check applies only to sessions that exist. An unknown id
                    // skips it, is still added, and then matches no rows.
                    if (SessionExists(guid, auditDatabaseId))
                    {
                        // One unreadable session aborts the whole call, so no partial result is
                        // returned.
                        if (!CanReadAuditTrail(guid, auditDatabaseId))
                        {
                            RaiseUnauthorizedException("You have no permission to execute GetSessionListByRoleTicket stored procedure");
                        }
                    }

                    sessionGuids.Add(guid);
                }
            }


            //Parameter
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Each session id gets its own parameter, so no caller text reaches the SQL. With
            // three sessions the list is "@sessionId0,@sessionId1,@sessionId2".
            List<string> sessionIdParameterNames = new List<string>();
            for (int i = 0; i < sessionGuids.Count; i++)
            {
                string parameterName = "@sessionId" + i;
                parameters.Add(new SqlParameter(parameterName, sessionGuids[i]));
                sessionIdParameterNames.Add(parameterName);
            }
            // With no session ids the list is "NULL", so the query stays valid and matches no rows.
            string sessionIdList = sessionIdParameterNames.Count > 0 ? string.Join(",", sessionIdParameterNames) : "NULL";

            // These calls add their own parameters to the same list. The role and ticket prefixes
            // keep their names apart from each other and from @sessionId.
            string eventParameterValueSearchSqlForRole = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue, roles, "role", ref parameters, true);
            string eventParameterValueSearchSqlForTicket = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue, tickets, "ticket", ref parameters, true);


            //Generate the sql for Role filter
            string categoryAndExtendedEventFilterSql = string.Empty;

            // This stays empty when the tickets input produces no search SQL.
            string ticketFilter = string.Empty;
            if (!string.IsNullOrEmpty(eventParameterValueSearchSqlForRole))
            {
                // The role filter accepts either event id, EVENTID_ROLE or EVENTID_ROLE_V2, so
                // both event formats are matched.
                categoryAndExtendedEventFilterSql = SqlHelper.Build("AND", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'", dzdo_CATEGORY), "AND", BaseAuditTrailEvent.EventID, "IN (", string.Format("'{0}'", EVENTID_ROLE), ",", string.Format("'{0}'", EVENTID_ROLE_V2), ") AND", AuditParameter.Name, "=", "N'role'", eventParameterValueSearchSqlForRole, ")");
            }

            if (!string.IsNullOrEmpty(eventParameterValueSearchSqlForTicket))
            {
                ticketFilter = SqlHelper.Build("AND", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'", dzdo_CATEGORY), "AND", BaseAuditTrailEvent.EventID, "=", string.Format("'{0}'", EVENTID_TICKET), "AND", AuditParameter.Name, "=", "N'ticket'", eventParameterValueSearchSqlForTicket, ")");
            }

            string queryStructure = string.Empty;

            // Both filters present: the result is the INTERSECT of sessions with a matching role
            // event and sessions with a matching ticket event. The two conditions are tested in
            // separate SELECTs because role and ticket are different events, so a single event row
            // would never satisfy both.
            if (!string.IsNullOrEmpty(eventParameterValueSearchSqlForRole) && !string.IsNullOrEmpty(eventParameterValueSearchSqlForTicket))
            {
                queryStructure = Build("SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                                        "FROM", typeof(AuditTrailEvent),
                                        "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id,
                                        "=", AuditTrailEvent.Id,
                                        "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                                        "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                                        "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                                        "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                                        "WHERE", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                                        string.IsNullOrEmpty(categoryAndExtendedEventFilterSql) ? SqlHelper.Build(string.Empty) : categoryAndExtendedEventFilterSql,
                                         "AND",AuditTrailEvent.SessionID, "IN (", sessionIdList, ")",
                                              "INTERSECT",
                                              "SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                                        "FROM", typeof(AuditTrailEvent),
                                        "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id,
                                        "=", AuditTrailEvent.Id,
                                        "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                                        "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                                        "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                                        "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                                        "WHERE", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                                        string.IsNullOrEmpty(ticketFilter) ? SqlHelper.Build(string.Empty) : ticketFilter,
                                         "AND", AuditTrailEvent.SessionID, "IN (", sessionIdList, ")"
                                   );
            }
            else
            {
                // At most one of the two filters is non-empty here, so putting both in one WHERE
                // clause filters on whichever was given. With neither given, only the product name
                // and session list restrict the rows.
                queryStructure = Build("SELECT", "DISTINCT", AuditTrailEvent.SessionID,
                                        "FROM", typeof(AuditTrailEvent),
                                        "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id,
                                        "=", AuditTrailEvent.Id,
                                        "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                                        "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                                        "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                                        "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                                        "WHERE", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                                        string.IsNullOrEmpty(categoryAndExtendedEventFilterSql) ? SqlHelper.Build(string.Empty) : categoryAndExtendedEventFilterSql,
                                        string.IsNullOrEmpty(ticketFilter) ? SqlHelper.Build(string.Empty) : ticketFilter,
                                         "AND", AuditTrailEvent.SessionID, "IN (", sessionIdList, ")"
                                   );
            }

            // The query runs against the audit store chosen by auditDatabaseId, not against the
            // gateway connection.
            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                // The generated SQL is traced before it runs. Parameter values are not part of
                // this text.
                SqlTrace.Trace(conn, "sql = {0}", queryStructure);
                using (SqlCommand cmd = CreateCommand(conn, queryStructure))
                {
                    // The parameters are added after the command is created and before Execute,
                    // which streams the result rows back to the caller.
                    cmd.Parameters.AddRange(parameters.ToArray());
                    Execute(cmd);
                } // cmd
            }
        }
    }
}
