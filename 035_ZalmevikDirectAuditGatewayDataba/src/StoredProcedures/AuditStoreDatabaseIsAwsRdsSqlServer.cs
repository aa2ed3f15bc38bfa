/*
 * Asks an audit store database for its IsAwsRdsSqlServer flag and returns it as a bit. The nested
 * Input, Output and Variables types describe the procedure's parameters to the
 * GatewayStoredProcedure base. Input holds three inputs at ordinals 0 to 2, Output holds one bit
 * at ordinal 3, and Variables lists the same four names in that order with their directions.
 * StoredProcedure builds a connection string from the three inputs, opens the connection and runs
 * the remote procedure. It then reads @Result back into the out parameter, and any SqlException is
 * handed to RaiseError.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseIsAwsRdsSqlServer
        : GatewayStoredProcedure<AuditStoreDatabaseIsAwsRdsSqlServer, AuditStoreDatabaseIsAwsRdsSqlServer.Input, AuditStoreDatabaseIsAwsRdsSqlServer.Output, AuditStoreDatabaseIsAwsRdsSqlServer.Variables>
    {
        /// <summary>
        /// The InputMapping ordinals 0 to 2 follow the order of the server, database and
        /// additionalConnectionParameters arguments of StoredProcedure.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string DatabaseName;
            [InputMapping(2)]
            public string AdditionalConnectionParameters;
            public Input(string server, string database, string additionalConnectionParameters)
            {
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Ordinal 3 comes after the three inputs, matching the position of the out bool result
            /// argument.
            /// </summary>
            [OutputMapping(3, SqlDbType.Bit)]
            public bool Result;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,
            [Variable(Direction.Input)]
            DatabaseName,
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,
            [Variable(Direction.Output)]
            Result,
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid,
                                  ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out bool result)
        {
            // The out argument must be set before the try, so false is what remains if a
            // SqlException is thrown before the value is read.
            result = false;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "IsAwsRdsSqlServer", true))
                    {
                        // @Result must be registered as a Bit output before execution so that it
                        // carries the remote procedure's value afterwards.
                        SqlParameter param = new SqlParameter("@Result", SqlDbType.Bit);
                        param.Direction = ParameterDirection.Output;
                        command.Parameters.Add(param);

                        command.ExecuteNonQuery();
                        // This reads only after ExecuteNonQuery has completed, because output
                        // parameter values are not available before then.
                        SqlHelper.GetValue(command, Variables.Result, ref result);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here; any other exception, such as one from building
                // the connection string, passes to the caller unchanged.
                RaiseError(ex);
            }
        }
    }
}
