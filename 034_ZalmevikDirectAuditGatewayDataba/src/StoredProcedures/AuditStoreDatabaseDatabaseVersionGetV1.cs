/*
 * Reads the version result set from an audit store database and passes it straight back to the
 * caller of this SQL CLR procedure. StoredProcedure builds a connection string from the server,
 * database and extra parameters, opens a connection, runs the command named DatabaseVersionGet and
 * streams its reader through the SqlContext pipe. Input, Output and Variables describe the same
 * three inputs and the one returned column to the GatewayStoredProcedure base.
 */
using System.Data.SqlClient;

using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.DatabaseVersion;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseDatabaseVersionGetV1 : GatewayStoredProcedure<AuditStoreDatabaseDatabaseVersionGetV1, AuditStoreDatabaseDatabaseVersionGetV1.Input, AuditStoreDatabaseDatabaseVersionGetV1.Output, AuditStoreDatabaseDatabaseVersionGetV1.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, string additionalConnectionParameters)
        {
            // Only SqlException is caught and handed to RaiseError; any other exception leaves the
            // method unchanged.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand command = CreateCommand(sqlConnection, "DatabaseVersionGet", true))
                    {
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Send forwards every row of the reader as a result set to the calling
                            // session, so nothing is copied into Output here. The reader must
                            // still be open when it is sent, which is why this call sits inside
                            // its using block.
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
            /// <summary>
            /// Maps the first column, index 0, of DatabaseVersionGetResultset to this field.
            /// </summary>
            [ColumnMapping(typeof(DatabaseVersionGetResultset), 0)]
            public string Version;
        }

        /// <summary>
        /// Member order follows the Input fields. There is no output member because the version
        /// comes back as a result set rather than as an output parameter.
        /// </summary>
        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            ServerName,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            DatabaseName,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AdditionalConnectionParameters
        }
    }
}
