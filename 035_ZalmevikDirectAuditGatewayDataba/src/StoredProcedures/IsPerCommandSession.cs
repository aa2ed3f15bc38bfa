/*
 * Decides whether an audit session is a per-command session by reading the argument stored at
 * sequence 0 for that session in the audit store chosen by auditDatabaseId. After the version
 * check, one query fetches that argument and its text is searched for a fixed identifier. The
 * result goes to the perCommand output: true when the identifier is absent and false when it is
 * present. A session with no such argument row raises an exception, and perCommand is not set in
 * that case.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{

    /// <summary>
    ///  <para>Stored Procedure to filter perCommand session out.</para> 
    /// </summary>
    /// <remarks>version 1.0</remarks>
    public class IsPerCommandSession : GatewayStoredProcedure<IsPerCommandSession, IsPerCommandSession.Input, IsPerCommandSession.Output, IsPerCommandSession.Variables>
    {
        /// <summary>
        /// Substring looked for in the session's first argument. Its presence makes perCommand
        /// false.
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
            /// Bound to output variable index 2 as a SQL bit, matching PerCommand in Variables.
            /// </summary>
            [OutputMapping(2, SqlDbType.Bit)]
            public bool PerCommand;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,
            [Variable(Direction.Input)]
            AuditDatabaseId = 1,
            [Variable(Direction.Output)]
            PerCommand = 2,
        }

        [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        [SqlProcedure(Name = "IsPerCommandSession")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, int auditDatabaseId, out bool perCommand)
        {
            CheckVersion(clientVersion);
            // Sequence 0 is the first argument of the session, and TOP 1 keeps the read to a
            // single row even if more match.
            string sql = Build(
                "SELECT TOP 1", // The first select is for Login session
                Argument.Arg,
                "FROM",
                typeof(Argument),
                "WHERE",
                Argument.SessionId,
                "=",
                sessionId,
                "AND",
                Argument.Sequence,
                "=",
                "0"
                );

            string AuditStoreDbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(AuditStoreDbConnectionString))
            {
                conn.Open();
                string argValue = "";
                using (SqlCommand cmd = CreateCommand(conn, sql))
                {
                    using (SqlDataReader re = cmd.ExecuteReader())
                    {
                        if (re.Read())
                        {
                            argValue = (string)re[0];
                        }
                        else
                        {
                            // Having no argument row is treated as an error rather than given a
                            // default result.
                            throw new Exception(String.Format("Cannot find Argument for session :{0}", sessionId));
                        }
                    }
                    // String.Contains is an ordinal, case-sensitive match. For example, an
                    // argument of "zalmevikda -c ls" gives false, while "ls -l" gives true.
                    perCommand = !argValue.Contains(commandSessionIdentifier);
                }
            }
        }
    }
}
