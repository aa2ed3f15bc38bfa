namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

    /// <summary>Provides a list of agents for the specified database</summary>
    public class AuditStoreDatabaseAgentWithReviewedSessionsList
        : GatewayStoredProcedure<AuditStoreDatabaseAgentWithReviewedSessionsList, AuditStoreDatabaseAgentWithReviewedSessionsList.Input, AuditStoreDatabaseAgentWithReviewedSessionsList.Output, AuditStoreDatabaseAgentWithReviewedSessionsList.Variables>
    {
        /// <summary>Provides a list of agents for the specified database</summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            // This runs before the try block, so a version failure is not routed through
            // RaiseError.
            CheckVersion(clientVersion);

            try
            {
                // On a cloud installation, there can be multiple audit store database connection strings
                // defined. The caller passes us a database ID, which tells us which connection string
                // (and therefore database) to use
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                // Create the connection
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    // The procedure is run against the audit store database resolved from
                    // databaseId.
                    connection.Open();

                    // Create the procedure using the partial object name
                    using (SqlCommand command = StoredProcedure<AuditStoreDatabaseAgentWithReviewedSessionsList, Input, Output, Variables>.CreateCommand(connection, "AgentWithReviewedSessionsList", true))
                    {
                        // Execute the command and return all the rows in the result set
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is converted; other exceptions propagate unchanged.
                RaiseError(e);
            }
        }

        /// <summary>Input</summary>
        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;

            /// <summary>Constructor</summary>
            public Input(int databaseId)
            {
                this.DatabaseId = databaseId;
            }
        }

        /// <summary>Output</summary>
        public struct Output
        {
            /// <summary>
            /// The only column mapped is AgentSid, so AgentWithReviewedSessionsList must return a
            /// column with that name.
            /// </summary>
            [ColumnMapping]
            public byte[] AgentSid;
        }

        /// <summary>Local variables</summary>
        public enum Variables
        {
            /// <summary>
            /// DatabaseId is the only input, and no parameter is added to the command itself.
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseId
        }
    }
}
