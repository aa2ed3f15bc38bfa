using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Represents a remove stored procedure
    /// </summary>
    public class AuditStoreDatabaseAgentRemove : GatewayStoredProcedure<
        AuditStoreDatabaseAgentRemove,
        AuditStoreDatabaseAgentRemove.Input,
        AuditStoreDatabaseAgentRemove.Output,
        AuditStoreDatabaseAgentRemove.Variables>
    {
        #region Entry

        /// <summary>
        /// Represents a stored procedure
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, byte[] agentSid, byte[] collectorSid, out int count)
        {
            // The version check runs before the permission check, so an outdated client is refused
            // before rights are evaluated.
            CheckVersion(clientVersion);

            // Either the global right to manage audited machines or the right on this particular
            // audit store database is enough; the per-database check is only made when the global
            // one is missing.
            if (!CanManageAuditedMachine && !CanManageAuditStoreDatabaseAuditedMachine(databaseId))
            {
                // Removal stops here for a caller holding neither right, before any connection to
                // the audit store is opened.
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAgentRemove stored procedure.");
            }

            // The out parameter has to be assigned before the try block so the method compiles and
            // a failed call reports zero removed.
            count = 0;

            try
            {
                // Get connection string of audit store database
                string auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                // Open connection
                using (SqlConnection connection = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, "AgentRemove", true))
                    {
                        command.Parameters.Add(new SqlParameter("@AgentSid", agentSid));
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // The count comes back only as an output parameter, which is why
                        // ExecuteNonQuery is used rather than Execute.
                        command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });

                        command.ExecuteNonQuery();

                        // The value is read only after ExecuteNonQuery has finished, since output
                        // parameters are filled in when the command completes.
                        SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException exception)
            {
                // After a SqlException, count keeps the zero set earlier, unless the error
                // surfaced after it was read.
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
            /// Audit store database Id of the current audit store database
            /// </summary>
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;

            [InputMapping((int)Variables.AgentSid)]
            public byte[] AgentSid;

            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> class
            /// </summary>
            /// <param name="databaseId">Id of the audit store database</param>
            public Input(int databaseId, byte[] agentSid, byte[] collectorSid)
            {
                this.DatabaseId = databaseId;
                this.AgentSid = agentSid;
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
            /// Removed count
            /// </summary>
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;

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
            /// Id of audit store database
            /// </summary>
            [Variable]
            DatabaseId,

            [Variable]
            AgentSid,

            [Variable]
            CollectorSid,

            /// <summary>
            /// The Out direction must match the output parameter added to the command, and
            /// Output.Count maps to this member's value.
            /// </summary>
            [Variable(Direction.Output)]
            Count,

            #endregion
        }

        #endregion
    }
}
