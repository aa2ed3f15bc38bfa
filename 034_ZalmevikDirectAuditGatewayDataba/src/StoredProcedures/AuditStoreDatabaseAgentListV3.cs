/*
 * Lists the agents recorded in one audit store database, narrowed by a collector SID. The stored
 * procedure first checks the client version, then uses the database ID to pick a connection
 * string, opens that audit store database and runs the "AgentListV3" procedure there through
 * Execute. Input, Output and Variables describe the procedure's parameters and result columns to
 * the shared GatewayStoredProcedure machinery. SQL errors are passed to RaiseError.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>Provides a list of agents for the specified database</summary>
    public class AuditStoreDatabaseAgentListV3
        : GatewayStoredProcedure<AuditStoreDatabaseAgentListV3, AuditStoreDatabaseAgentListV3.Input, AuditStoreDatabaseAgentListV3.Output, AuditStoreDatabaseAgentListV3.Variables>
    {
        /// <summary>Provides a list of agents for the specified database</summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, byte[] collectorSid)
        {
            // This runs before the try block, so anything it throws is not passed to RaiseError.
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
                    // The using block disposes the connection when control leaves it, whether
                    // Execute returns normally or throws.
                    connection.Open();

                    // Create the procedure using the partial object name
                    using (SqlCommand command = StoredProcedure<AuditStoreDatabaseAgentListV3, Input, Output, Variables>.CreateCommand(connection, "AgentListV3", true))
                    {
                        // Add the parameters
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // Only @CollectorSid is sent to the remote procedure; databaseId is used
                        // only to choose the connection and is never passed as a parameter.
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is caught here; other exception types reach the caller
                // unchanged.
                RaiseError(e);
            }
        }

        /// <summary>Input</summary>
        public struct Input
        {
            /// <summary>
            /// Mapping positions 0 and 1 follow the order of the constructor arguments and of the
            /// Input entries in Variables.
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
            /// State and AgentType are read into enum fields rather than raw numbers.
            /// </summary>
            [ColumnMapping]
            public AgentState State;
            [ColumnMapping]
            public string StateDescription;
            [ColumnMapping]
            public AgentType AgentType;
            [ColumnMapping]
            public string AgentVersion;
            [ColumnMapping]
            public string Site;

            /// <summary>
            /// From here on, the fields are nullable, so a NULL column value can be held as null
            /// instead of failing or turning into a zero.
            /// </summary>
            [ColumnMapping]
            public long? SessionOfflineStoreSize;

            [ColumnMapping]
            public long? AuditTrailOfflineStoreSize;

            [ColumnMapping]
            public long? FbSessionOfflineStoreSize;

            [ColumnMapping]
            public byte? FreeDiskSpace;

            [ColumnMapping]
            public byte? SessionAuditing;

            [ColumnMapping]
            public byte? DeploymentType;

            [ColumnMapping]
            public byte? AdvancedMonitoring;

            [ColumnMapping]
            public int? DespoolRate;
        }

        /// <summary>Local variables</summary>
        public enum Variables
        {
            /// <summary>
            /// These names and their order match the Input fields DatabaseId and CollectorSid.
            /// </summary>
            [Variable(Direction.Input)]  DatabaseId,
            [Variable(Direction.Input)]  CollectorSid,
        }
    }
}
