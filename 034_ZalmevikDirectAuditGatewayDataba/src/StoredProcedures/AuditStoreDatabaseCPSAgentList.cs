namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>Provides a list of agents for the specified database</summary>
    public class AuditStoreDatabaseCPSAgentList
        : GatewayStoredProcedure<AuditStoreDatabaseCPSAgentList, AuditStoreDatabaseCPSAgentList.Input, AuditStoreDatabaseCPSAgentList.Output, AuditStoreDatabaseCPSAgentList.Variables>
    {
        /// <summary>Provides a list of agents for the specified database</summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, byte[] collectorSid)
        {
            // The version check runs before the try block, so a failure here is not wrapped by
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
                    // An explicit connection is needed because CPSAgentList runs in the audit
                    // store database selected by databaseId, not in the central database.
                    connection.Open();

                    // Create the procedure using the partial object name
                    using (SqlCommand command = StoredProcedure<AuditStoreDatabaseCPSAgentList, Input, Output, Variables>.CreateCommand(connection, "CPSAgentList", true))
                    {
                        // Add the parameters
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // The rows from CPSAgentList are streamed back to the caller and must line
                        // up with the Output struct below.
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SQL errors are rethrown through RaiseError; other exceptions pass through
                // unchanged.
                RaiseError(e);
            }
        }

        /// <summary>Input</summary>
        public struct Input
        {
            /// <summary>
            /// Mapping index 0 is databaseId and 1 is collectorSid, matching the StoredProcedure
            /// parameters after clientVersion.
            /// </summary>
            [InputMapping(0)]
            public int  DatabaseId;
            [InputMapping(1)]
            public byte[] CollectorSid;

            /// <summary>Constructor</summary>
            public Input(int databaseId, byte[] collectorSid)
            {
                this.DatabaseId  = databaseId;
                this.CollectorSid  = collectorSid;
            }
        }

        /// <summary>Output</summary>
        public struct Output
        {
            [ColumnMapping]
            public byte[] AgentSid;
            [ColumnMapping]
            public string AuditMachineName;
            [ColumnMapping]
            public string IPAddress;
            [ColumnMapping]
            public int UpdateInterval;
            [ColumnMapping]
            public DateTime StartupTime;
            [ColumnMapping]
            public DateTime LastUpdateTime;
            [ColumnMapping]
            public DateTime CurrentTime;
            /// <summary>
            /// This set of columns is shorter than the one in AgentListV3, so the two Output
            /// structs cannot be swapped.
            /// </summary>
            [ColumnMapping]
            public AgentType AgentType;
        }

        /// <summary>Local variables</summary>
        public enum Variables
        {
            [Variable(Direction.Input)]  DatabaseId,
            [Variable(Direction.Input)]  CollectorSid,
        }
    }
}
