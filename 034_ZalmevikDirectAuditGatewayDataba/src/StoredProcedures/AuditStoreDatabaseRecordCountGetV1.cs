namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>Returns the number of records stored in the specified audit database</summary>
    public class AuditStoreDatabaseRecordCountGetV1
        : GatewayStoredProcedure<AuditStoreDatabaseRecordCountGetV1, AuditStoreDatabaseRecordCountGetV1.Input, AuditStoreDatabaseRecordCountGetV1.Output, AuditStoreDatabaseRecordCountGetV1.Variables>
    {
        /// <summary>Returns the number of records stored in the specified audit store database</summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string additionalConnectionParameters, out int count)
        {
            // The version check runs before count is assigned, so if it throws, the out value is
            // never returned.
            CheckVersion(clientVersion);

            // Set some sensible default values
            count = 0; 
            
            // In this procedure the audit store is located from an explicit server, database and
            // extra parameters rather than from a database ID.
            try
            {
                // Extract the connection string to use to connect to the audit store. 
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                // Create the connection that this command will execute on
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Create the procedure using the partial object name
                    using (SqlCommand command = StoredProcedure<AuditStoreDatabaseRecordCountGetV1, Input, Output, Variables>.CreateCommand(connection, "RecordCountGet", true))
                    {
                        // @Count is declared as Int to match the mapping OutputMapping(3,
                        // SqlDbType.Int) on Output.Count.
                        SqlParameter countParameter = new SqlParameter("@Count", System.Data.SqlDbType.Int);
                        // Set up the output parameters
                        countParameter.Direction = System.Data.ParameterDirection.Output;
                        command.Parameters.Add(countParameter);
                        // ExecuteNonQuery is used because the result comes back only through the
                        // output parameter, not as rows.
                        command.ExecuteNonQuery();

                        // Extract the SQL output parameters from the command and store them in the out variables
                        SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException e)
            {
                // After a SQL error, count keeps its default of 0 unless RaiseError throws.
                RaiseError(e);
            }
        }

        /// <summary>Input</summary>
        public struct Input
        {
            /// <summary>
            /// Indexes 0 to 2 follow server, database and additionalConnectionParameters; index 3
            /// is the out count parameter.
            /// </summary>
            [InputMapping(0)]
            public string ServerName;
            [InputMapping(1)]
            public string DatabaseName;
            [InputMapping(2)]
            public string AdditionalConnectionParameters;
            
            /// <summary>Constructor</summary>
            public Input(string server, string database, string additionalConnectionParameters)
            {
                this.ServerName = server;
                this.DatabaseName = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }


        /// <summary>Output</summary>
        public struct Output
        {
            /// <summary>
            /// Position 3 is the out parameter that follows the three inputs in the StoredProcedure
            /// signature.
            /// </summary>
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>Local variables</summary>
        public enum Variables
        {
            [Variable(Direction.Input)]  ServerName,
            [Variable(Direction.Input)]  DatabaseName,
            [Variable(Direction.Input)]  AdditionalConnectionParameters,
            [Variable(Direction.Output)] Count,
        }

    }
}
