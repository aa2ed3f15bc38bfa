#define CODE_ANALYSIS

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Security.Principal;
    using System.Transactions;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Class to represent Server Property stored procedure
    /// </summary>
    public class ServerPropertyGetV1 : GatewayStoredProcedure<ServerPropertyGetV1, ServerPropertyGetV1.Input, ServerPropertyGetV1.Output, ServerPropertyGetV1.Variables>
    {
        /// <summary>
        /// Executes ServerPropertyGet stored procedure
        /// </summary>
        /// <param name="clientVersion">Server client version</param>
        /// <param name="server">Database Instance name</param>
        /// <param name="additionalConnectionParameters">Additional Connection Parameters</param>
        /// <param name="propertyName">Property Name</param>
        /// <param name="result">Property Value</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate")]
        public static void StoredProcedure(string clientVersion, string server, string additionalConnectionParameters, string propertyName, out object result)
        {
            // The version check runs before result is assigned and outside the try, so a failure
            // here is never turned into RaiseError.
            ServerPropertyGetV1.CheckVersion(clientVersion);

            // set the default value
            result = null;

            // Only SqlException is caught. Exceptions from building the connection string that are
            // not SqlException pass through.
            try
            {
                // Get connection string
                string serverConnectionString = GetAuditStoreDatabaseConnectionString(server, null, additionalConnectionParameters);

                // Get a SqlClient Command
                using (SqlConnection conn = new SqlConnection(serverConnectionString))
                {
                    // No database name is passed, because SERVERPROPERTY reports on the instance
                    // as a whole rather than on a database.
                    conn.Open();
                    // Only the parameter name is formatted in, giving "SELECT
                    // SERVERPROPERTY(@property)". The text of propertyName itself never enters the
                    // SQL string.
                    string query =
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "SELECT SERVERPROPERTY({0})",
                            new object[] { "@property" });
                    // This is a text query, so CreateCommand gets no procedure name.
                    using (SqlCommand cmd = ServerPropertyGetV1.CreateCommand(conn, query))
                    {
                        // SERVERPROPERTY returns NULL for an unknown property name. ExecuteScalar
                        // then yields DBNull.Value, not null, so callers must check for both.
                        cmd.Parameters.Add(new SqlParameter("@property", propertyName));

                        // Get the return value
                        result = cmd.ExecuteScalar();
                        // The explicit object array keeps result as one format argument. A bare
                        // null would otherwise bind as a null params array.
                        SqlTrace.Trace(conn, "ServerPropertyGetV1 result: {0}", new object[] { result });
                    }
                }
            }
            catch (SqlException se)
            {
                // Only SqlException is converted. If execution fails, result stays null.
                RaiseError(se);
            }
        }

        /// <summary>
        /// Input parameters
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Instance name
            /// </summary>
            [InputMapping(0)]
            public string ServerName;

            /// <summary>
            /// Additional Connection Parameters
            /// </summary>
            [InputMapping(1)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// Property Name
            /// </summary>
            [InputMapping(2)]
            public string PropertyName;

            /// <summary>
            /// Constructor to create an Input structure
            /// </summary>
            /// <param name="server">Database Instance name</param>
            /// <param name="additionalConnectionParameters">Additional Connection Parameters</param>
            /// <param name="propertyName">Property Name</param>
            public Input(string server, string additionalConnectionParameters, string propertyName)
            {
                // There is no DatabaseName here, unlike the other procedures. The inputs take
                // indexes 0 to 2, and Output.Result takes index 3 as SqlDbType.Variant.
                this.ServerName = server;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
                this.PropertyName = propertyName;
            }
        }

        /// <summary>
        /// Output Parameters
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Property value
            /// </summary>
            [OutputMapping(3, SqlDbType.Variant)]
            public object Result;
        }

        /// <summary>
        /// Defines the output variables
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Database Instance name
            /// </summary>
            [Variable(Direction.Input)]
            ServerName,

            /// <summary>
            /// Additional Connection Parameters
            /// </summary>
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,

            /// <summary>
            /// Property Name
            /// </summary>
            [Variable(Direction.Input)]
            PropertyName,

            /// <summary>
            /// Property Value
            /// </summary>
            [Variable(Direction.Output)]
            Result
        }
    }
}
