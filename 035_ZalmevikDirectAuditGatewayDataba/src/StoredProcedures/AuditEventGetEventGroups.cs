/*
 * Returns the distinct event group names and descriptions from one audit store database, sorted by
 * group name, as the SQL CLR procedure AuditEventGetEventGroups. The procedure first checks the
 * client version. It then checks the caller's audit rights over the context connection. Next it
 * builds the query text and runs it on a new connection to the audit database chosen by
 * auditDatabaseId. A caller-set flag decides whether only visible groups are returned.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditEventGetEventGroups :
            GatewayStoredProcedure<AuditEventGetEventGroups, 
            AuditEventGetEventGroups.Input, 
            AuditEventGetEventGroups.Output, 
            AuditEventGetEventGroups.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId,

            [Variable(Direction.Input)]
            AllEventGroups,
        }

        public struct Input
        {
            /// <summary>
            /// The mapping indexes follow the order of the constructor arguments: 0 for the
            /// database id, 1 for the flag.
            /// </summary>
            [InputMapping(0)]
            public Int32 AuditDatabaseId;

            [InputMapping(1)]
            public bool AllEventGroups;

            public Input(Int32 auditDatabaseId, bool allEventGroups)
            {
                AuditDatabaseId = auditDatabaseId;
                AllEventGroups = allEventGroups;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(BaseAuditEventGroup), 1)]
            public String EventGroup;

            [ColumnMapping(typeof(BaseAuditEventGroup), 2)]
            public String EventGroupDescription;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventGetEventGroups")]
        public static void StoredProcedure(
                                    String clientVersion,
                                    Int32 auditDatabaseId,
                                    bool allEventGroups
                                    )
        {
            CheckVersion(clientVersion);
            
            AccessRight right = new AccessRight("context connection=true");
            // Either of the two rights lets the caller through; only when both are false is the
            // RAISERROR batch sent through the pipe on the context connection.
            if (!right.CanPerformAudit && !right.CanManageAuditRole)
            {
                const Byte accessDeniedErrorSeverity = 127;
                // In this RAISERROR call 16 is the severity, and the constant named as a severity
                // fills the state argument with 127.
                String sql =
                    String.Format(@"RAISERROR('{0}',16,{1})",
                                "Access denied.", accessDeniedErrorSeverity);

                using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }
            
            // With allEventGroups true the fragment is empty and every group row qualifies; with
            // false it adds AND Visible = N'True', so only rows whose Visible value equals the
            // text True remain.
            string sqlWhereClause = allEventGroups ? string.Empty :
                SqlHelper.Build(" AND ", BaseAuditEventGroup.Visible, " = ", @"N'True'");

            // WHERE 1=1 lets the optional AND fragment be appended as is, with no check for
            // whether a condition already exists.
            String sql2 = Build(
                "SELECT", "DISTINCT",
                BaseAuditEventGroup.EventGroup, ",",
                BaseAuditEventGroup.EventGroupDescription,
                "FROM", typeof(BaseAuditEventGroup),
                "WHERE", "1=1",
                sqlWhereClause,
                "ORDER BY", BaseAuditEventGroup.EventGroup, "ASC");

            string connectionString = GetAuditStoreDatabaseConnectionString(
                auditDatabaseId);

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlTrace.Trace(connection, "sql = {0}", sql2);
                using (SqlCommand cmd = CreateCommand(connection, sql2))
                {
                    Execute(cmd);
                }
            }
        }
    }
}
