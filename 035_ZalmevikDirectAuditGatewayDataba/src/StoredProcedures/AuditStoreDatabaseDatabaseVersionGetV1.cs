/*
 * Asks a separate audit store database for its schema version and streams the answer to the
 * caller. A connection string is built from the server, database and extra parameters, and a new
 * SqlConnection to that database is opened. DatabaseVersionGet is run there and its reader is
 * passed straight to SqlContext.Pipe. SQL errors from any of these steps are handed to RaiseError.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseDatabaseVersionGetV1 : GatewayStoredProcedure<AuditStoreDatabaseDatabaseVersionGetV1, AuditStoreDatabaseDatabaseVersionGetV1.Input, AuditStoreDatabaseDatabaseVersionGetV1.Output, AuditStoreDatabaseDatabaseVersionGetV1.Variables>
    {

        [global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
					string server,
					string database,
					string additionalConnectionParameters
				) {
        
            // Only SqlException is caught; other exceptions propagate, and the using blocks
            // dispose the reader, command and connection either way.
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(
                    server,
                    database,
                    additionalConnectionParameters);

                // This connection targets the remote audit store, not the context connection, so
                // it is opened explicitly before the command runs.
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (var command = global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseDatabaseVersionGetV1.CreateCommand(connection, "DatabaseVersionGet", true))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            // Send passes the reader's rows to the caller as they are, so the
                            // result shape is whatever DatabaseVersionGet returns.
                            SqlContext.Pipe.Send(reader);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
        
        public struct Input
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
					public string ServerName;

					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)]
					public string DatabaseName;

					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)]
					public string AdditionalConnectionParameters;

					public Input(
						string server,
						string database,
						string additionalConnectionParameters
				) { 
						this.ServerName = server;
						this.DatabaseName = database;
						this.AdditionalConnectionParameters = additionalConnectionParameters;
				}
        }

        public struct Output
        {
					/// <summary>
					/// Version is taken from column 0 of the DatabaseVersionGetResultset result set
					/// rather than from an output parameter.
					/// </summary>
					[global::Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(DatabaseVersion.DatabaseVersionGetResultset), 0)]
					public string Version;

        }
        public enum Variables
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     ServerName = 0,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     DatabaseName,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     AdditionalConnectionParameters
        }
    }
}
