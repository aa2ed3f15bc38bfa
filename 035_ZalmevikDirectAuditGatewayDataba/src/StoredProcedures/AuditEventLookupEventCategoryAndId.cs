/*
 * Finds the distinct category and event id pairs that belong to given event groups, optionally
 * limited to one level, in a chosen audit store database. GetSql builds the query text and fills a
 * parameter list; both StoredProcedure and RunSql call it so they run the same query.
 * StoredProcedure first checks the client version and the caller's rights on the context
 * connection, then opens a connection to the audit database and hands the parameterized command to
 * the base class's Execute. RunSql opens its own connection and yields typed Output rows to
 * in-process callers instead.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditEventLookupEventCategoryAndId :
            GatewayStoredProcedure<AuditEventLookupEventCategoryAndId, 
            AuditEventLookupEventCategoryAndId.Input, 
            AuditEventLookupEventCategoryAndId.Output, 
            AuditEventLookupEventCategoryAndId.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            EventTypes,

            [Variable(Direction.Input)]
            Role,

            [Variable(Direction.Input)]
            Level,

            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        public struct Input
        {
            [InputMapping(0)]
            public String EventTypes;

            [InputMapping(1)]
            public String Role;

            /// <summary>
            /// A Level of -1 turns off level filtering in GetSql.
            /// </summary>
            [InputMapping(2)]
            public Int16 Level;

            [InputMapping(3)]
            public Int32 AuditDatabaseId;

            public Input(String eventTypes, String role, Int16 level, Int32 auditDatabaseId)
            {
                EventTypes = eventTypes;
                Role = role;
                Level = level;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(BaseAuditEventGroup), 3)]
            public String Category;

            [ColumnMapping(typeof(BaseAuditEventGroup), 4)]
            public Int32 EventId;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventLookupEventCategoryAndId")]
        public static void StoredProcedure(
                                    String clientVersion,
                                    String eventTypes,
                                    String role,
                                    Int16 level,
                                    Int32 auditDatabaseId)
        {
            CheckVersion(clientVersion);

            AccessRight right = new AccessRight("context connection=true");
            // Either right lets the caller through; with neither, an Access denied RAISERROR with
            // severity 16 and state 127 is sent through the pipe.
            if (!right.CanPerformAudit && !right.CanManageAuditRole)
            {
                const Byte accessDeniedErrorSeverity = 127;
                String sql =
                    String.Format(@"RAISERROR('{0}',16,{1})",
                                  "Access denied.", accessDeniedErrorSeverity);

                using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            string connectString = GetAuditStoreDatabaseConnectionString(
                auditDatabaseId);

            // The query goes to the audit store database for auditDatabaseId, not to the context
            // connection used for the rights check.
            using (SqlConnection connection = new SqlConnection(connectString))
            {
                connection.Open();

                // GetSql fills this list through its ref argument, and the same list is added to
                // the command so the condition's parameters have values.
                List<SqlParameter> SqlParaList = new List<SqlParameter>();
                string sql = GetSql(eventTypes, level, ref SqlParaList);

                using (SqlCommand cmd = CreateCommand(connection,sql))
                {
                    cmd.Parameters.AddRange(SqlParaList.ToArray());
                    Execute(cmd);
                }
            }
        }

        /// <summary>
        /// Builds the query text and, through the ref list, its parameters. The event group
        /// condition comes from BuildMultiSearchConditionalSql applied to the eventTypes text.
        /// WHERE 1=1 lets both optional fragments start with AND. Example: level 3 appends AND
        /// (Level = '3'), with the number as a quoted literal; level -1 appends nothing, so rows of
        /// every level match.
        /// </summary>
        public static string GetSql(string eventTypes, short level, ref List<SqlParameter> sqlParameters)
        {
            var conditionSql = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventTypes, "eventgroup", ref sqlParameters, true);

            return SqlHelper.Build(
                "SELECT DISTINCT",
                BaseAuditEventGroup.Category, ",",
                BaseAuditEventGroup.EventID,
                "FROM", typeof(BaseAuditEventGroup),
                "WHERE", "1=1",
                conditionSql,
                level == -1 ? string.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=", string.Format(@"'{0}'", level), ")")
                );
        }

        /// <summary>
        /// Runs the GetSql query directly and yields each row as an Output instead of going through
        /// the base class's Execute. As an iterator it does nothing until enumeration starts. The
        /// connection and reader stay open while the caller enumerates and are disposed when
        /// enumeration ends or the enumerator is disposed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static IEnumerable<Output> RunSql(Input input)
        {
            using (var connection = new SqlConnection(GetAuditStoreDatabaseConnectionString(
                input.AuditDatabaseId)))
            {
                connection.Open();

                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                string sql = GetSql(input.EventTypes, input.Level, ref sqlParameters);

                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.AddRange(sqlParameters.ToArray());
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Output output = new Output();
                            // Ordinals 0 and 1 follow the SELECT list, Category then EventID;
                            // GetString and GetInt32 throw if the column holds NULL.
                            output.Category = reader.GetString(0);
                            output.EventId = reader.GetInt32(1);
                            yield return output;
                        }
                    }
                }
            }
        }

    }
}
