//+------------------------------------------------------------------------+
//  Description:
//
//  Gets the distinct list of modules within a Windows Session.
//
//-------------------------------------------------------------------------

using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

using SqlClr = Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Returns one row per distinct module recorded in a session's WashEvent rows, read from the
    /// audit store database that auditDatabaseId selects.
    /// </summary>
    [Obsolete("19.35.0.0")]
    public class WindowsSessionGetModules
        : GatewayStoredProcedure<
            WindowsSessionGetModules,
            WindowsSessionGetModules.Input,
            WindowsSessionGetModules.Output,
            WindowsSessionGetModules.Variables>
    {
        public enum Variables
        {
            [SqlClr.Variable(SqlClr.Direction.Input)]
            SessionId,

            [SqlClr.Variable(SqlClr.Direction.Input)]
            AuditDatabaseId
        }

        public struct Input
        {
            [SqlClr.InputMapping(0)]
            public Guid SessionId;
            [SqlClr.InputMapping(1)]
            public Int32 AuditDatabaseId;

            public Input(Guid sessionId, Int32 auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Maps the single result field to the Module column of WashEvent.
            /// </summary>
            [SqlClr.ColumnMapping(typeof(WashEvent), WashEvent.Columns.Module)]
            public String Module;
        }

        /// <summary>
        /// Unlike WindowsSessionGetMetadata2, the permission check runs before anything shows the
        /// session exists and before any connection is opened.
        /// </summary>
        [SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, Int32 auditDatabaseId)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Check permission
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // Prepare scripts
            String script = Build(
                    "SELECT DISTINCT",
                    AllColumns,
                    "FROM", typeof(WashEvent), "WITH (NOLOCK)",
                    "WHERE", WashEvent.SessionId, "=", Variables.SessionId
                );

            // SELECT DISTINCT collapses repeated modules. Three events in module A and one in
            // module B give two rows.
            try
            {
                String connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, script))
                    {
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
                        // Execute runs the script against the open connection. The connection is
                        // disposed when its using block ends.
                        Execute(command);
                    }
                }

            }
            catch (SqlException ex)
            {
                // Only SqlException from the connection or the query is routed to RaiseError.
                RaiseError(ex);
            }
        }
    }
}
