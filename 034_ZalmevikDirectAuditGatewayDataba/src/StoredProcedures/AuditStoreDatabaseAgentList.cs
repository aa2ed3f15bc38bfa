using System;
using System.Data.SqlClient;
using System.Transactions;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Represents a list stored procedure
    /// </summary>
    public class AuditStoreDatabaseAgentList : GatewayStoredProcedure<
        AuditStoreDatabaseAgentList,
        AuditStoreDatabaseAgentList.Input,
        AuditStoreDatabaseAgentList.Output,
        AuditStoreDatabaseAgentList.Variables>
    {
        #region Entry

        /// <summary>
        /// Represents a stored procedure
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, byte[] collectorSid)
        {
            // The client version is checked before any lookup or connection, so a rejected caller
            // never reaches the audit store database.
            CheckVersion(clientVersion);

            try
            {
                // Get connection string of audit store database
                string auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                // Open connection
                using (SqlConnection connection = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    connection.Open();

                    // The command targets the audit store's own AgentList procedure; the name must
                    // match that procedure exactly, since the call is only passed on.
                    using (SqlCommand command = CreateCommand(connection, "AgentList", true))
                    {
                        // The collector SID is passed through unchanged, so an empty or null value
                        // reaches the audit store procedure as given and its filtering is decided
                        // there.
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));

                        // Execute relays the result rows of the inner procedure to the caller; the
                        // column layout must stay in step with Output.
                        Execute(command);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is converted here; other exceptions, including a failed
                // connection string lookup that is not a SqlException, propagate as they are.
                RaiseError(exception);
            }
        }

        #endregion

        #region Inputs

        /// <summary>
        /// Represents a input structure
        /// </summary>
        public struct Input
        {
            #region Members

            /// <summary>
            /// Audit store database Id of the current database
            /// </summary>
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;

            /// <summary>
            /// The InputMapping index ties this field to the CollectorSid variable, so reordering
            /// Variables changes which value it maps to.
            /// </summary>
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> class
            /// </summary>
            /// <param name="databaseId">Id of the database to retrieve</param>
            public Input(int databaseId, byte[] collectorSid)
            {
                // Field order in the constructor matches the procedure parameters: database id
                // first, then collector SID.
                this.DatabaseId = databaseId;
                this.CollectorSid = collectorSid;
            }

            #endregion
        }

        #endregion

        #region Outputs

        /// <summary>
        /// Represents an output structure
        /// </summary>
        public struct Output
        {
            #region Members

            /// <summary>
            /// This agent identifier.
            /// </summary>
            [ColumnMapping]
            public byte[] AgentSid;

            /// <summary>
            /// Agent machine name.
            /// </summary>
            [ColumnMapping]
            public string AuditMachineName;

            /// <summary>
            /// Ip Address that collector bind to.
            /// </summary>
            [ColumnMapping]
            public string IPAddress;

            /// <summary>
            /// Update interval in seconds
            /// </summary>
            [ColumnMapping]
            public int UpdateInterval;

            /// <summary>
            /// Startup time of the agent.
            /// </summary>
            [ColumnMapping]
            public DateTime StartupTime;

            /// <summary>
            /// The last time when agent send heartbeat.
            /// </summary>
            [ColumnMapping]
            public DateTime LastUpdateTime;

            /// <summary>
            /// The current time of database.
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;

            /// <summary>
            /// Agent state.
            /// </summary>
            [ColumnMapping]
            public AgentState State;

            /// <summary>
            /// Real state is state + state.description. the real state string = State.ToString() + ": " + StateDescription
            /// </summary>
            [ColumnMapping]
            public string StateDescription;

            /// <summary>
            /// The agent type column is added last, after StateDescription, so result sets are
            /// expected to carry it as the final column.
            /// </summary>
            [ColumnMapping]
            public AgentType AgentType;

            #endregion
        }

        #endregion

        #region Variables

        /// <summary>
        /// Represents variables that maps to SQL stored procedure variables
        /// </summary>
        public enum Variables
        {
            #region Members

            /// <summary>
            /// Id of database to retrieve
            /// </summary>
            [Variable]
            DatabaseId,

            /// <summary>
            /// This member must keep its position after DatabaseId because Input maps to it by its
            /// integer value.
            /// </summary>
            [Variable]
            CollectorSid

            #endregion
        }

        #endregion
    }
}
