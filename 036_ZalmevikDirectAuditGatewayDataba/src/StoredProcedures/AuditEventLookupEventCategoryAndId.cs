/*
 * Maps event group names and an optional level to the distinct category and event ID pairs stored
 * in an audit store database. GetSql builds the query text and fills a parameter list from the
 * eventTypes search string, and both entry points share it. StoredProcedure is the SQL CLR
 * procedure: it checks the client version and the caller's rights, then runs the query on the
 * audit store through the base class's Execute. RunSql is an iterator for callers inside the
 * assembly; it runs the same query and yields Output values itself.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
#pragma warning disable 1591

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditEventLookupEventCategoryAndId : GatewayStoredProcedure<AuditEventLookupEventCategoryAndId, AuditEventLookupEventCategoryAndId.Input, AuditEventLookupEventCategoryAndId.Output, AuditEventLookupEventCategoryAndId.Variables>
    {
#pragma warning disable 1591
        public struct Input
        {
            [InputMapping(0)]
            public string EventTypes;

            [InputMapping(1)]
            public string Role;

            [InputMapping(2)]
            public short Level;

            [InputMapping(3)]
            public int AuditDatabaseId;

            public Input(string eventTypes, string role, short level, int auditDatabaseId)
            {
                EventTypes = eventTypes;
                Role = role;
                Level = level;
                AuditDatabaseId = auditDatabaseId;
            }
        }
        public struct Output
        {
            [ColumnMapping(typeof(BaseAuditEventGroup), BaseAuditEventGroup.Category)]
            public string Category;
            [ColumnMapping(typeof(BaseAuditEventGroup), BaseAuditEventGroup.EventID)]
            public int EventId;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            EventTypes,
            [Variable(Direction.Input)]
            Role,
            [Variable(Direction.Input)]
            Level,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        [SqlProcedure(Name = "AuditEventLookupEventCategoryAndId")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure( 
            string clientVersion,
            string eventTypes,
            string role,
            short level,
            int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            AccessRight accessRight = new AccessRight("context connection=true");
            // Either right is enough. A caller with neither gets a severity 16 error with state
            // 127 through the pipe and receives no rows.
            if (!accessRight.CanPerformAudit && !accessRight.CanManageAuditRole)
            {
                const byte error = 127;
                string cmdStr = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", error);
                using (SqlCommand sqlCmd = SqlHelper.CreateCommand(cmdStr))
                {
                    SqlContext.Pipe.ExecuteAndSend(sqlCmd);
                }
                return;
            }

            // The query goes to the audit store for auditDatabaseId. The SQL is built only after
            // that connection is open, and only the search parameters from GetSql are attached,
            // since the text has no other variables.
            string conStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

            using (SqlConnection conn = new SqlConnection(conStr))
            {
                conn.Open();
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                string sql = GetSql(eventTypes, level, ref sqlParameters);
                using (SqlCommand cmd = CreateCommand(conn, sql))
                {
                    cmd.Parameters.AddRange(sqlParameters.ToArray());
                    Execute(cmd);
                }
            }
        }

        /// <summary>
        /// SearchHelper turns eventTypes into a condition on the event group column and appends the
        /// matching parameters to sqlParameters, with "eventgroup" as its naming argument. The
        /// caller must attach that list to whatever command runs the returned text. The fragment
        /// follows "1=1" with no connective added here.
        /// </summary>
        public static string GetSql(string eventTypes, short level,ref List<SqlParameter> sqlParameters)
        {
            string sqlPart1 = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventTypes, "eventgroup",ref sqlParameters, true);
            // A level of -1 adds no level filter. Any other value compares Level with that number
            // as a quoted literal; for example, level 3 yields Level = '3' inside parentheses.
            string sql = SqlHelper.Build(
                "SELECT DISTINCT", BaseAuditEventGroup.Category, ",", BaseAuditEventGroup.EventID,
                "FROM", typeof(BaseAuditEventGroup),
                "WHERE", 
                    "1=1",
                    sqlPart1,
                    level == -1? string.Empty: SqlHelper.Build(
                        "AND (",
                            BaseAuditEventGroup.Level, "=", string.Format("'{0}'", level),
                        ")"
                    )
            );
            return sql;
#pragma warning restore 1591
        }

        /// <summary>
        /// Execute the sql string  
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static IEnumerable<Output> RunSql(
            Input input 
            )
        {
            // As an iterator, nothing runs until the first MoveNext, and only then is the
            // connection opened. The connection and command are disposed when enumeration finishes
            // or the enumerator is disposed early.
            using (SqlConnection conn = new SqlConnection(GetAuditStoreDatabaseConnectionString(
                input.AuditDatabaseId)))
            {
                conn.Open();
                List<SqlParameter> sqlParameters = new List<SqlParameter>();                
                // Uses the same builder as the stored procedure, so both paths return the same
                // rows for the same EventTypes and Level.
                string sql = GetSql(input.EventTypes, input.Level,ref sqlParameters);                
                using(SqlCommand cmd = new SqlCommand(sql,conn))
                {
#pragma warning disable 1591
                    // The search parameters must be attached, because the text from GetSql refers
                    // to them.
                    cmd.Parameters.AddRange(sqlParameters.ToArray());
#pragma warning restore 1591
                    // Columns are read by position: 0 is Category and 1 is EventID, matching the
                    // SELECT order in GetSql. If that order changes, these reads must change with
                    // it.
                    SqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // GetString and GetInt32 throw on a NULL value, so a row with a NULL
                        // category or event ID ends the enumeration with an exception.
                        yield return new Output
                        {
                            Category = dr.GetString(0),
                            EventId = dr.GetInt32(1)
                        };
                    }
                }
            }
        }
    }
}
