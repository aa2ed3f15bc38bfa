/*
 * Returns the event groups and their descriptions from the audit store database chosen by
 * auditDatabaseId, but only to callers who hold audit rights or audit role management rights. The
 * entry point first checks the client version and then reads the caller's rights. Next it builds a
 * SELECT DISTINCT over the event group table, opens a separate connection to that audit store and
 * passes the command to the base class's Execute. Input, Output and Variables describe to the
 * generic base the procedure's inputs, result columns and SQL variables.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
#pragma warning disable 1591

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditEventGetEventGroups : GatewayStoredProcedure<AuditEventGetEventGroups, AuditEventGetEventGroups.Input, AuditEventGetEventGroups.Output, AuditEventGetEventGroups.Variables>
    {
#pragma warning disable 1591
        public struct Input
        {
            [InputMapping(0)]
            public int AuditDatabaseId;

            [InputMapping(1)]
            public bool AllEventGroups;

            public Input(int auditDatabaseId, bool allEventGroups)
            {
                AuditDatabaseId = auditDatabaseId;
                AllEventGroups = allEventGroups;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(BaseAuditEventGroup), BaseAuditEventGroup.EventGroup)]
            public string EventGroup;
            [ColumnMapping(typeof(BaseAuditEventGroup), BaseAuditEventGroup.EventGroupDescription)]
            public string EventGroupDescription;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Input)]
            AllEventGroups
        }

        [SqlProcedure(Name = "AuditEventGetEventGroups")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure( string clientVersion, int auditDatabaseId, bool allEventGroups)
        {
            CheckVersion(clientVersion);
            // Rights are read through the caller's own context connection, while the data query
            // below runs on its own connection to the selected audit store.
            AccessRight accessRight = new AccessRight("context connection=true");
            // Either right is enough. A caller with neither gets a severity 16 error with state
            // 127 through the pipe, and the method returns without querying.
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

            // "1=1" lets the optional visibility clause begin with AND. With allEventGroups false,
            // only rows whose Visible column equals N'True' are listed. With it true, every group
            // is returned. Rows are sorted by group name.
            string sql = StoredProcedure<AuditEventGetEventGroups, Input, Output, Variables>.Build(
                "SELECT", "DISTINCT", BaseAuditEventGroup.EventGroup, ",", BaseAuditEventGroup.EventGroupDescription,
                "FROM", typeof(BaseAuditEventGroup),
                "WHERE", "1=1", allEventGroups ? string.Empty : SqlHelper.Build(" AND ", BaseAuditEventGroup.Visible, " = ", "N'True'"),
                "ORDER BY", BaseAuditEventGroup.EventGroup, "ASC"
            );
            string conStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(conStr))
            {
                conn.Open();

                SqlTrace.Trace(conn, "sql = {0}", sql);

                // No parameters are attached, because this query text contains no variables.
                using (SqlCommand cmd = CreateCommand(conn, sql))
                {
                    Execute(cmd);
                }
            }
        }
#pragma warning restore 1591
    }
}
