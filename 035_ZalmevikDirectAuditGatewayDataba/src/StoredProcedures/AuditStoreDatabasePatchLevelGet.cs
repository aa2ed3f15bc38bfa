using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get patch level from audit store.
    /// </summary>
    public class AuditStoreDatabasePatchLevelGet : GatewayStoredProcedure<AuditStoreDatabasePatchLevelGet, AuditStoreDatabasePatchLevelGet.Input, AuditStoreDatabasePatchLevelGet.Output, AuditStoreDatabasePatchLevelGet.Variables>
    {
        /// <summary>
        /// Get patch level from audit store.
        /// </summary>
        /// <param name="server">database server name</param>
        /// <param name="database">database name</param>
        /// <param name="additionalConnectionParameters">additional connection parameters</param>
        /// <param name="patchLevel">Patch level</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out int patchLevel)
        {
            // patchLevel starts at 0, so the out parameter has a value when a SqlException goes to
            // RaiseError before the read.
            patchLevel = 0;

            try
            {
                // The connection string depends only on the given server, database and extra
                // parameters, not on an id. There is no clientVersion and so no CheckVersion call.
                var connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // call the stored procedure in the audit store database
                    using(var sqlCommand = CreateCommand(connection, "DatabasePatchLevelGet", true))
                    {
                        // output parameters
                        var patchLevelParameter = new SqlParameter("@PatchLevel", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Output
                        };
                        // @PatchLevel is the only parameter. It is read back through
                        // Variables.PatchLevel, which matches OutputMapping(3).
                        sqlCommand.Parameters.Add(patchLevelParameter);

                        // execute
                        sqlCommand.ExecuteNonQuery();

                        // get output values
                        SqlHelper.GetValue(sqlCommand, Variables.PatchLevel, ref patchLevel);
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is routed to RaiseError. Other exceptions propagate unchanged.
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// database server name
            /// </summary>
            [InputMapping(0)]
            public string ServerName;

            /// <summary>
            /// database name
            /// </summary>
            [InputMapping(1)]
            public string DatabaseName;

            /// <summary>
            /// additional connection parameters
            /// </summary>
            [InputMapping(2)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// Constructor .
            /// </summary>
            /// <param name="server">database server name</param>
            /// <param name="database">database name</param>
            /// <param name="additionalConnectionParameters">additional connection parameters</param>
            public Input(string server, string database, string additionalConnectionParameters)
            {
                // Indices 0–2 map the inputs, and index 3 is the patchLevel output.
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// patch level
            /// </summary>
            [OutputMapping(3, SqlDbType.Int)]
            public int PatchLevel;
        }

        /// <summary>
        /// The variables.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Database server name.
            /// </summary>
            [Variable(Direction.Input)]
            ServerName,

            /// <summary>
            /// Database name.
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseName,

            /// <summary>
            /// additional connection parameters
            /// </summary>
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,

            /// <summary>
            /// Patch level
            /// </summary>
            [Variable(Direction.Output)]
            PatchLevel,
        }
    }
}
