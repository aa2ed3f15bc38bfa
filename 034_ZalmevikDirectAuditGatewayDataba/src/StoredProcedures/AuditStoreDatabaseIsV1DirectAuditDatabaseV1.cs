/*
 * Asks an audit store database, through its IsV1DirectAuditDatabase command, for a yes/no answer
 * returned as a bit. StoredProcedure connects using a connection string built from the three
 * inputs and runs the command with an @Result bit output parameter. It then copies that value into
 * the out argument through SqlHelper.GetValue. Input, Output and Variables describe the three
 * inputs and the one output for the GatewayStoredProcedure base.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseIsV1DirectAuditDatabaseV1 : GatewayStoredProcedure<AuditStoreDatabaseIsV1DirectAuditDatabaseV1, AuditStoreDatabaseIsV1DirectAuditDatabaseV1.Input, AuditStoreDatabaseIsV1DirectAuditDatabaseV1.Output, AuditStoreDatabaseIsV1DirectAuditDatabaseV1.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out bool result)
        {
            // false is the result seen on any path where the output value is not copied, such as
            // the SqlException path.
            result = false;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand command = CreateCommand(sqlConnection, "IsV1DirectAuditDatabase", true))
                    {
                        // SqlDbType.Bit maps to bool on the .NET side, which is why GetValue is
                        // called with bool.
                        SqlParameter resultParam = new SqlParameter("@Result", SqlDbType.Bit);
                        resultParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(resultParam);

                        command.ExecuteNonQuery();

                        // Variables.Result matches the @Result parameter name. The value is read
                        // only after ExecuteNonQuery has completed, when output parameters are
                        // filled.
                        SqlHelper.GetValue<bool>(command, Variables.Result, ref result);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Other exception types are not caught here and propagate to the caller.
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
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, SqlDbType.Bit)]
            public bool Result;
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
            Result
        }
    }
}
