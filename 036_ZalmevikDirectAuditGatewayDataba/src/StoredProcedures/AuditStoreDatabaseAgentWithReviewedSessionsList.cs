/*
 * Runs the AgentWithReviewedSessionsList procedure against the audit store database chosen by
 * databaseId and hands the command to Execute. The version check comes first. Then a connection
 * string is looked up for the id, a connection is opened, and the command is built and run. The
 * Output struct names the single AgentSid column.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseAgentWithReviewedSessionsList : GatewayStoredProcedure<AuditStoreDatabaseAgentWithReviewedSessionsList, AuditStoreDatabaseAgentWithReviewedSessionsList.Input, AuditStoreDatabaseAgentWithReviewedSessionsList.Output, AuditStoreDatabaseAgentWithReviewedSessionsList.Variables>
    {
        #region SQL CLR Stored Procedure Implementation

        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            // Called outside the try, so an exception from the version check never reaches the
            // SqlException handler below.
            CheckVersion(clientVersion);
            try
            {
                string ConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection Connection = new SqlConnection(ConnectionString))
                {
                    Connection.Open();

                    using (SqlCommand Command = StoredProcedure<AuditStoreDatabaseAgentWithReviewedSessionsList, Input, Output, Variables>.CreateCommand(Connection, "AgentWithReviewedSessionsList", true))
                    {
                        Execute(Command);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is routed to RaiseError; any other exception type propagates
                // as is.
                RaiseError(exception);
            }
        }
        #endregion
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 DatabaseId;

            public Input(Int32 databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        public struct Output
        {
            [ColumnMapping]
            public byte[] AgentSid;
        }
    }
}
