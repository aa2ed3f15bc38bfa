using System.Data.SqlClient;
using System.Transactions;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Represents a connected agent list stored procedure
    /// </summary>
    public class AuditStoreDatabaseConnectedAgentList : GatewayStoredProcedure<
        AuditStoreDatabaseConnectedAgentList,
        AuditStoreDatabaseConnectedAgentList.Input,
        AuditStoreDatabaseConnectedAgentList.Output,
        AuditStoreDatabaseConnectedAgentList.Variables>
    {
        #region Entry

        /// <summary>
        /// Represents a stored procedure
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, int agentType)
        {
            // The version check runs first, before any database lookup.
            CheckVersion(clientVersion);

            try
            {
                // Get connection string of audit store database
                string auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                // Open connection
                using (SqlConnection connection = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, "ConnectedAgentList", true))
                    {
                        // Casting to object selects the SqlParameter value constructor; an int
                        // literal would otherwise risk binding to the SqlDbType overload and being
                        // taken as a type instead of a value.
                        command.Parameters.Add(new SqlParameter("@AgentType", (object)agentType));

                        // Rows are relayed as a single AgentSid column per connected agent,
                        // matching Output.
                        Execute(command);
                    }
                }
            }
            catch (SqlException exception)
            {
                // SQL errors from the audit store are converted for the caller; other exception
                // types are not caught here.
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
            /// Agent type
            /// </summary>
            [InputMapping((int)Variables.AgentType)]
            public int AgentType;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> class
            /// </summary>
            /// <param name="databaseId">Id of the database to retrieve</param>
            public Input(int databaseId, int agentType)
            {
                this.DatabaseId = databaseId;
                this.AgentType = agentType;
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
            /// The agent sid
            /// </summary>
            [ColumnMapping]
            public byte[] AgentSid;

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
            /// Agent type
            /// </summary>
            [Variable]
            AgentType,

            #endregion
        }

        #endregion
    }
}
