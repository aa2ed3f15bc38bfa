/*
 * Returns the version of an audit store database named by server and database. It opens a
 * connection to that database, runs its DatabaseVersionGet procedure, and streams the returned
 * rows straight back to the caller through SqlContext.Pipe. Unlike the neighbouring getters, the
 * value comes back as a result set, so the Output struct maps it by column rather than through an
 * output parameter. The class is marked Obsolete.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete]
    public class AuditStoreDatabaseDatabaseVersionGet : GatewayStoredProcedure<AuditStoreDatabaseDatabaseVersionGet, AuditStoreDatabaseDatabaseVersionGet.Input, AuditStoreDatabaseDatabaseVersionGet.Output, AuditStoreDatabaseDatabaseVersionGet.Variables>
    {
        #region InputOutput definition

        public struct Input
        {
            [InputMapping(0)]
            public string ServerName;

            [InputMapping(1)]
            public string DatabaseName;

            public Input(string server, string database)
            {
                ServerName = server;
                DatabaseName = database;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName = 0,
            [Variable(Direction.Input)]
            DatabaseName = 1,
        }

        public struct Output
        {
            /// <summary>
            /// Version comes from column 0 of the DatabaseVersion.DatabaseVersionGetResultset
            /// shape. Variables has no member for it because nothing is returned as an output
            /// parameter.
            /// </summary>
            [ColumnMapping(typeof(DatabaseVersion.DatabaseVersionGetResultset), 0)]
            public string Version;
        }

        #endregion  

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database)
        {
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, "DatabaseVersionGet"))
                    {
                        // Pipe.Send reads the rows as it forwards them, so it has to run inside
                        // this using block while the reader is still open.
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            SqlContext.Pipe.Send(reader);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught and handed to RaiseError; any other exception
                // propagates unchanged.
                RaiseError(ex);
            }
        }
    }
}
