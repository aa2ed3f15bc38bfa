/*
 * Asks a separate audit store database for its version string through an output parameter. After
 * the client version check, a connection string is built from the server, database and extra
 * parameters, and a new SqlConnection is opened. VersionGet is run with an added @Version output
 * parameter, whose value is copied into version. A SqlException from any of these steps goes to
 * RaiseError.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseVersionGetV1 : GatewayStoredProcedure<AuditStoreDatabaseVersionGetV1, AuditStoreDatabaseVersionGetV1.Input, AuditStoreDatabaseVersionGetV1.Output, AuditStoreDatabaseVersionGetV1.Variables>
    {

        [global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
					string clientVersion,
					string server,
					string database,
					string additionalConnectionParameters,
					out string version
				) {
            // The client version is checked before any connection to the remote store is
            // attempted.
            CheckVersion(clientVersion);
       
        
        		// version starts empty, the value the caller sees if nothing is read back from
        		// @Version.
        		version = string.Empty;
        
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(
                    server,
                    database,
                    additionalConnectionParameters);

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (var command = global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseVersionGetV1.CreateCommand(connection, "VersionGet", true))
                    {
                        // @Version is an NVarChar of size 10, the same size as the OutputMapping
                        // on Output.Version. An output parameter of a variable-length type needs
                        // an explicit size.
                        var versionParameter = new SqlParameter("@Version", SqlDbType.NVarChar, 10);
                        versionParameter.Direction = ParameterDirection.Output;
                        command.Parameters.Add(versionParameter);

                        // ExecuteNonQuery is used because only the output parameter carries the
                        // answer.
                        command.ExecuteNonQuery();

                        SqlHelper.GetValue<string>(command, Variables.Version, ref version);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is routed to RaiseError; other exceptions propagate, and the
                // using blocks dispose the command and connection in both cases.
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
					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, SqlDbType.NVarChar, 10)]
					public string Version;

        }
        /// <summary>
        /// The implicit values put Version at 3, matching OutputMapping(3) after the inputs at 0 to
        /// 2.
        /// </summary>
        public enum Variables
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     ServerName = 0,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     DatabaseName,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     AdditionalConnectionParameters,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Version
        }
    }
}
