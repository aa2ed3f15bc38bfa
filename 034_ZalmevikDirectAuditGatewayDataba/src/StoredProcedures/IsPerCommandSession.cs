/*
 * Reports whether a session was recorded per command, judged from its first argument row.
 * StoredProcedure checks the client version, then reads the sequence 0 argument for the session
 * from the audit store chosen by auditDatabaseId. It sets the perCommand output to true when that
 * text does not contain commandSessionIdentifier, and to false when it does. If the session has no
 * such row, an exception is thrown and the output is never set.
 */
using System;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlClient;
using System.Data;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class IsPerCommandSession : GatewayStoredProcedure<IsPerCommandSession, IsPerCommandSession.Input, IsPerCommandSession.Output, IsPerCommandSession.Variables>
    {
        /// <summary>
        /// Matched with string.Contains, which is ordinal and case-sensitive, so a differently
        /// cased occurrence does not count and the session is treated as per command.
        /// </summary>
        private static readonly string commandSessionIdentifier = "zalmevikda";
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        public struct Output
        {            
            /// <summary>
            /// Output position 2 follows the two input positions and matches the PerCommand output
            /// variable, which is returned as a SQL bit.
            /// </summary>
            [OutputMapping(2, SqlDbType.Bit)]
            public bool PerCommand;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Output)]
            PerCommand,
        }

        [SqlProcedure(Name = "IsPerCommandSession")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, out bool perCommand)
        {
            CheckVersion(clientVersion);

            // Sequence 0 selects the session's first argument row. TOP 1 returns at most one row
            // even if several rows share that sequence.
            string sql = StoredProcedure<IsPerCommandSession, Input, Output, Variables>.Build(
                "SELECT TOP 1", Argument.Arg,
                "FROM", typeof(Argument), "WHERE",
                Argument.SessionId, "=", sessionId, "AND",
                Argument.Sequence, "=", "0");

            // Get connection string
            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                string execCommandWithArgs = "";

                using (SqlCommand command = CreateCommand(connection, sql))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        execCommandWithArgs = (string)reader[0];
                    }
                    else
                    {
                        throw new Exception(string.Format("Cannot find Argument for session :{0}", sessionId));
                    }
                }

                // Example: if the argument text contains commandSessionIdentifier, perCommand
                // becomes false. Any other text, including an empty string, gives true.
                perCommand = !execCommandWithArgs.Contains(commandSessionIdentifier);
            }
        }
    }
}
