using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Represents a count stored procedure
    /// </summary>
    public class AuditStoreDatabaseAgentCountGet : GatewayStoredProcedure<
        AuditStoreDatabaseAgentCountGet,
        AuditStoreDatabaseAgentCountGet.Input,
        AuditStoreDatabaseAgentCountGet.Output,
        AuditStoreDatabaseAgentCountGet.Variables>
    {
        #region Entry

        /// <summary>
        /// Represents a stored procedure
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, byte[] collectorSid, out int connectedCount, out int disconnectedCount)
        {
            // The version check happens before both counts are initialised, so a refused call
            // raises before any result is set.
            CheckVersion(clientVersion);

            // Both out parameters start at zero so a SqlException in the try block leaves defined
            // results rather than unassigned ones.
            connectedCount = 0;
            disconnectedCount = 0;

            try
            {
                // Get connection string of audit store database
                string auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);

                // Open connection
                using (SqlConnection connection = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, "AgentCountGet", true))
                    {
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // Both counts are declared as Int output parameters; the inner procedure
                        // must set them or they stay at their initial value.
                        command.Parameters.Add(new SqlParameter("@ConnectedCount", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        command.Parameters.Add(new SqlParameter("@DisconnectedCount", SqlDbType.Int) { Direction = ParameterDirection.Output });

                        // ExecuteNonQuery is used because the results come back only through
                        // output parameters, not as rows.
                        command.ExecuteNonQuery();

                        // Connected and disconnected counts are read separately, each by its
                        // Variables member, so the enum names must match the parameters.
                        SqlHelper.GetValue<int>(command, Variables.ConnectedCount, ref connectedCount);
                        SqlHelper.GetValue<int>(command, Variables.DisconnectedCount, ref disconnectedCount);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Counts already read before the error keep their values; any not yet read stay at
                // zero.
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
            /// This field maps by the integer value of Variables.CollectorSid, so the enum order
            /// must stay in step.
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
            /// The count of connected agents.
            /// </summary>
            [OutputMapping((int)Variables.ConnectedCount, SqlDbType.Int)]
            public int ConnectedCount;

            /// <summary>
            /// The count of disconected agents.
            /// </summary>
            [OutputMapping((int)Variables.DisconnectedCount, SqlDbType.Int)]
            public int DisconnectedCount;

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

            [Variable]
            CollectorSid,

            /// <summary>
            /// Out members are paired with the OutputMapping fields in Output; adding or reordering
            /// members shifts that pairing.
            /// </summary>
            [Variable(Direction.Output)]
            ConnectedCount,

            [Variable(Direction.Output)]
            DisconnectedCount,

            #endregion
        }

        #endregion
    }
}
