/*
 * Asks a separate audit store database for its type code through an output parameter. The
 * connection string comes from the server, database and extra parameters, and a new SqlConnection
 * to that database is opened. DatabaseTypeGet is run with an added @Type output parameter, whose
 * value is copied into type. A SqlException from any step goes to RaiseError.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseTypeGetV1 : GatewayStoredProcedure<AuditStoreDatabaseTypeGetV1, AuditStoreDatabaseTypeGetV1.Input, AuditStoreDatabaseTypeGetV1.Output, AuditStoreDatabaseTypeGetV1.Variables>
    {

        [global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
					string server,
					string database,
					string additionalConnectionParameters,
					out int type
				) {
        
        		// -1 is the result left in type whenever no value is read back from @Type.
        		type = -1;
        
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(
                    server,
                    database,
                    additionalConnectionParameters);

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (var command = global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseTypeGetV1.CreateCommand(connection, "DatabaseTypeGet", true))
                    {
                        // @Type is added by hand after CreateCommand, since this output parameter
                        // is the only value wanted; no rows are read.
                        var typeParameter = new SqlParameter("@Type", SqlDbType.Int);
                        typeParameter.Direction = ParameterDirection.Output;
                        command.Parameters.Add(typeParameter);

                        // ExecuteNonQuery is enough because the answer arrives in @Type, which is
                        // filled once the call completes.
                        command.ExecuteNonQuery();

                        // GetValue is given Variables.Type to locate @Type on the command, so the
                        // enum member and the "@Type" name must stay matched.
                        SqlHelper.GetValue<int>(command, Variables.Type, ref type);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is routed here; other exceptions propagate, and the using
                // blocks dispose the command and connection in both cases.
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
					/// OutputMapping 3 follows the three inputs at 0 to 2 and matches
					/// Variables.Type, the fourth member.
					/// </summary>
					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, SqlDbType.Int)]
					public int Type;

        }
        public enum Variables
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     ServerName = 0,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     DatabaseName,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     AdditionalConnectionParameters,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Type
        }
    }
}
