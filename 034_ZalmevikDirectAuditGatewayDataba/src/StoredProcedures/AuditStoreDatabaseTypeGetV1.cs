/*
 * Reads an integer type code from an audit store database through an output parameter.
 * StoredProcedure builds the connection string from the server, database and extra parameters,
 * then opens a connection. It runs DatabaseTypeGet with an added @Type int output parameter and
 * copies that value into the out argument through SqlHelper.GetValue. Input, Output and Variables
 * list the three inputs and the one output for the GatewayStoredProcedure base.
 */
using System.Data;
using System.Data.SqlClient;

using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseTypeGetV1 : GatewayStoredProcedure<AuditStoreDatabaseTypeGetV1, AuditStoreDatabaseTypeGetV1.Input, AuditStoreDatabaseTypeGetV1.Output, AuditStoreDatabaseTypeGetV1.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out int type)
        {
            // -1 is the value returned when no type is copied back, for instance after a
            // SqlException. It is set before the try so that the out argument is assigned on every
            // path.
            type = -1;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand command = CreateCommand(sqlConnection, "DatabaseTypeGet", true))
                    {
                        // Added before execution so that DatabaseTypeGet can fill it; the name
                        // must match the command's parameter.
                        SqlParameter typeParam = new SqlParameter("@Type", SqlDbType.Int);
                        typeParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(typeParam);

                        command.ExecuteNonQuery();

                        // Output parameters are populated once ExecuteNonQuery returns, so this
                        // read must follow it. Variables.Type shares its name with @Type.
                        SqlHelper.GetValue<int>(command, Variables.Type, ref type);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is routed to RaiseError.
                RaiseError(ex);
            }
        }

        public struct Input
        {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
            public string ServerName;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)]
            public string DatabaseName;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)]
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
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, SqlDbType.Int)]
            public int Type;
        }

        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            ServerName,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            DatabaseName,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AdditionalConnectionParameters,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            Type
        }	
    }
}
