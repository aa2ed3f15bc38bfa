/*
 * Lists the distinct parameter names and parameter types recorded for audit events of one
 * category, in a chosen audit store database, optionally narrowed to a list of event ids. After
 * the client version and access checks, an IN-condition fragment and its SqlParameters are built
 * from the eventIds text. The query joins parameters to their events and events to their
 * categories. The command receives both the Input-derived parameters and the IN-list parameters
 * before it runs. Parameter names Role and role are left out of the result.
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
    public class AuditEventGetEventParameterInfo :
            GatewayStoredProcedure<AuditEventGetEventParameterInfo, 
            AuditEventGetEventParameterInfo.Input, 
            AuditEventGetEventParameterInfo.Output, 
            AuditEventGetEventParameterInfo.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            Category,

            [Variable(Direction.Input)]
            EventIds,

            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        public struct Input
        {
            [InputMapping(0)]
            public string Category;

            [InputMapping(1)]
            public string EventIds;

            [InputMapping(2)]
            public Int32 AuditDatabaseId;

            public Input(string category, string eventIds, Int32 auditDatabaseId)
            {
                Category = category;
                EventIds = eventIds;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(AuditParameter), 4)]
            public String Name;

            /// <summary>
            /// The Int32 Type field receives the ParameterType column selected by the query.
            /// </summary>
            [ColumnMapping(typeof(AuditParameter), 2)]
            public Int32 Type;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventGetEventParameterInfo")]
        public static void StoredProcedure(
                                    String clientVersion,
                                    String category,
                                    String eventIds,
                                    Int32 auditDatabaseId
                                    )
        {
            CheckVersion(clientVersion);

            AccessRight right = new AccessRight("context connection=true");
            // Either right is enough; with neither, an Access denied RAISERROR with severity 16
            // and state 127 is sent over the context connection.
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

            // BuildInConditionSql returns SQL text for the event id condition and appends the
            // matching parameters to SqlParaList. The list must be added to the command later, or
            // the fragment's parameters would have no values.
            List<SqlParameter> SqlParaList = new List<SqlParameter>();
            string bEventIds = SearchHelper.BuildInConditionSql(
                  BaseAuditTrailEvent.EventID, 
                  eventIds,
                  "eventid",
                  ref SqlParaList);

            // The category is compared with the Variables.Category placeholder rather than a
            // literal, and its value comes from the parameters built from Input below. DISTINCT
            // collapses the same name and type pair appearing on many events.
            String sql2 = Build(
                "SELECT", "DISTINCT",
                AuditParameter.Name, ",",
                AuditParameter.ParameterType,
                "FROM", typeof(AuditParameter),
                "INNER", "JOIN", typeof(BaseAuditTrailEvent),
                "ON", AuditParameter.AuditEventID, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "WHERE", AuditTrailCategory.Category, "=", Variables.Category,
                bEventIds,
                "AND", AuditParameter.Name, " <> ", @"N'Role'",
                "AND", AuditParameter.Name, " <> ", @"N'role'");

            // The query runs against the audit store database for auditDatabaseId, not on the
            // context connection used for the rights check.
            string connectionString = GetAuditStoreDatabaseConnectionString(
                auditDatabaseId);

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlTrace.Trace(connection, "sql = {0}", sql2);
                using (SqlCommand cmd = CreateCommand(connection, sql2))
                {
                    // These SqlParameters are built from the Input fields and cover the category
                    // placeholder; the event id parameters from the list filled above are added
                    // next.
                    cmd.Parameters.AddRange(Parameters(new Input(category, eventIds, auditDatabaseId)));
                    cmd.Parameters.AddRange(SqlParaList.ToArray());
                    Execute(cmd);
                }
            }


        }
    }
}
