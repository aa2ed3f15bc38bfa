/*
 * Returns the distinct column values from the WashEvent rows of one session in a chosen audit
 * store database. The replay permission is checked before any connection is opened. The SELECT is
 * then assembled by Build from literal fragments, table and column identifiers and the SessionId
 * variable. Parameters are produced from an Input built from the same arguments, and Execute runs
 * the command.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.35.0.0")]
    public class WindowsSessionGetModules : GatewayStoredProcedure<WindowsSessionGetModules, WindowsSessionGetModules.Input, WindowsSessionGetModules.Output, WindowsSessionGetModules.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            // check replay permission
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // Build the select statement
            string sql = Build(new object[] {
                "SELECT DISTINCT",
                AllColumns,
                "FROM",
                typeof(Tables.WashEvent),
                "WITH (NOLOCK)",
                "WHERE",
                Tables.WashEvent.SessionId,
                "=",
                Variables.SessionId
            });

            // Do the work
            try
            {
                string cs = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (SqlConnection connection = new SqlConnection(cs))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // The Input carries both ids, but only @SessionId appears in the WHERE
                        // clause.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            [InputMapping(1)] public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }
        }
        public struct Output
        {
            /// <summary>
            /// The single output column is the module of a WashEvent row.
            /// </summary>
            [ColumnMapping(typeof(Tables.WashEvent), Tables.WashEvent.Module)]
            public string Module;
        }
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] AuditDatabaseId,
        }
    }
}
