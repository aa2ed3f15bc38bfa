/*
 * One SQL CLR stored procedure tells whether a given server and database hold an audit store. It
 * connects with a connection string built from the server, database and additional connection
 * parameters, then counts the extended properties named serviceConnectionPoint. The out flag
 * starts false and becomes true only when exactly one such property exists. A SqlException along
 * the way is passed to RaiseError.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class IsV1DirectAuditDatabaseV1 : GatewayStoredProcedure<IsV1DirectAuditDatabaseV1, IsV1DirectAuditDatabaseV1.Input, IsV1DirectAuditDatabaseV1.Output, IsV1DirectAuditDatabaseV1.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.ServerName)]
            public string ServerName;

            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;

            [InputMapping((int)Variables.AdditionalConnectionParameters)]
            public string AdditionalConnectionParameters;

            public Input(string server, string database, string additionalConnectionParameters)
            {
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// Result is returned to the caller as a SQL bit through the Result variable.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Result, System.Data.SqlDbType.Bit)]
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

        /// <summary>
        /// Unlike the setup-ready procedures, this one takes no client version and makes no
        /// CheckVersion call.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String server, String database, String additionalConnectionParameters, out bool result)
        {
            result = false;

            try
            {
                // Get the database connection string to database specified by managementdb
                var connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                // connect to the database, querying to find out if this DB has our service connection point information.
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    connection.Open();

                    // make a query, then see if the service connection point is present in the extended properties collection.
                    string numRowsQuery = String.Format("SELECT COUNT(value) FROM sys.extended_properties WHERE name = '{0}'", "serviceConnectionPoint");
                    // The property name is a fixed literal inserted with String.Format, so no
                    // caller-supplied value becomes part of the query text.
                    using (var cmd = CreateCommand(connection, numRowsQuery))
                    {
                        var count = (Int32)cmd.ExecuteScalar();
                        // Example: one serviceConnectionPoint property gives true; zero gives
                        // false, and so would two, since only a count of exactly 1 passes.
                        result = (count == 1 ? true : false); // service connection point being there or not is the end result.
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
