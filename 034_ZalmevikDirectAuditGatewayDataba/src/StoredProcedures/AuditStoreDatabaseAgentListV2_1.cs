using System;
using System.Data.SqlClient;
using System.Transactions;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedures for Audit Store
    /// </summary>
    public class AuditStoreDatabaseAgentListV2_1 : GatewayStoredProcedure<AuditStoreDatabaseAgentListV2_1, AuditStoreDatabaseAgentListV2_1.Input, AuditStoreDatabaseAgentListV2_1.Output, AuditStoreDatabaseAgentListV2_1.Variables>
    {
        /// <summary>
        /// Parameter
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Database Id
            /// </summary>
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;            

            /// <summary>
            /// Collector Sid
            /// </summary>
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;

            /// <summary>
            /// Input parameter.
            /// </summary>
            /// <param name="databaseId"></param>
            /// <param name="collectorSid"></param>
            public Input(int databaseId, byte[] collectorSid)
            {
                DatabaseId = databaseId;                
                CollectorSid = collectorSid;
            }
        }

        /// <summary>
        /// Return Rows
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Agent Sid
            /// </summary>
            [ColumnMapping]
            public byte[] AgentSid;

            /// <summary>
            /// Audit machine Name
            /// </summary>
            [ColumnMapping]
            public string AuditMachineName;

            /// <summary>
            /// IPAddress
            /// </summary>
            [ColumnMapping]
            public string IPAddress;

            /// <summary>
            /// Update interval
            /// </summary>
            [ColumnMapping]
            public int UpdateInterval;

            /// <summary>
            /// Startup time
            /// </summary>
            [ColumnMapping]
            public DateTime StartupTime;

            /// <summary>
            /// Last update time
            /// </summary>
            [ColumnMapping]
            public DateTime LastUpdateTime;

            /// <summary>
            /// Current time
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;

            /// <summary>
            /// Agent state
            /// </summary>
            [ColumnMapping]
            public AgentState State;

            /// <summary>
            /// State description
            /// </summary>
            [ColumnMapping]
            public string StateDescription;

            /// <summary>
            /// Agent type
            /// </summary>
            [ColumnMapping]
            public AgentType AgentType;

            /// <summary>
            /// Agent version
            /// </summary>
            [ColumnMapping]
            public string AgentVersion;
        }

        /// <summary>
        /// Local variables
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Member values are the ids used by InputMapping; reordering them changes which Input
            /// field maps to which variable.
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseId,

            [Variable(Direction.Input)]
            CollectorSid
        }

        /// <summary>
        /// List the agents of a collector in the Audit Store database
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="databaseId"> </param>
        /// <param name="collectorSid"></param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, byte[] collectorSid)
        {
            // The client version is checked first, so a mismatched client never opens the audit
            // store database.
            CheckVersion(clientVersion);

            try
            {
                // The database id selects which audit store database is queried; the agent rows
                // come from there, not from the gateway.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (
                        SqlCommand command = CreateCommand(connection, "AgentListV2_1", true))
                    {
                        // The parameter type is inferred from byte[]. A null collectorSid leaves
                        // the parameter without a value, which ADO.NET treats as not supplied
                        // rather than as SQL NULL.
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // Call Store Procedure
                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // A SqlException is passed through RaiseError; other exception types are not
                // caught.
                RaiseError(ex);
            }
        }
    }
}
