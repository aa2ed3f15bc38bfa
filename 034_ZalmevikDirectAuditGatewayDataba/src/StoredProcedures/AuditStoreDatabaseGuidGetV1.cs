/*
 * Fetches the identifying GUID of an audit store database through an output parameter.
 * StoredProcedure connects with a connection string built from the three inputs and runs the
 * DatabaseGuidGet command with an added @Guid output parameter. It then copies that value into the
 * out argument through SqlHelper.GetValue. The Input, Output and Variables types list the same
 * inputs and the single output for the GatewayStoredProcedure base.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseGuidGetV1 : GatewayStoredProcedure<AuditStoreDatabaseGuidGetV1, AuditStoreDatabaseGuidGetV1.Input, AuditStoreDatabaseGuidGetV1.Output, AuditStoreDatabaseGuidGetV1.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters, out Guid guid)
        {
            // Guid.Empty is the value the caller sees if nothing later overwrites it, for example
            // when the SqlException path is taken.
            guid = Guid.Empty;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand command = CreateCommand(sqlConnection, "DatabaseGuidGet", true))
                    {
                        // The parameter name must match the one DatabaseGuidGet declares. It is
                        // added before ExecuteNonQuery so that its value can be read back
                        // afterwards.
                        SqlParameter typeParam = new SqlParameter("@Guid", SqlDbType.UniqueIdentifier);
                        typeParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(typeParam);

                        command.ExecuteNonQuery();

                        // Variables.Guid shares its name with the @Guid parameter added above, and
                        // guid is passed by ref so that GetValue writes into the out argument
                        // directly.
                        SqlHelper.GetValue<Guid>(command, Variables.Guid, ref guid);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException reaches RaiseError; other exception types propagate unchanged.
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
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, SqlDbType.UniqueIdentifier)]
            public Guid Guid;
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
            Guid
        }	
    }
}
