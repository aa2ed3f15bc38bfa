/*
 * Reports whether a database with a given name exists on a server. After CheckVersion,
 * StoredProcedure connects with a connection string built from the server and extra parameters,
 * with null in place of the database. It then runs a parameterized query against sys.databases.
 * The out flag becomes true only when the query returns a non-empty name. Input, Output and
 * Variables list the three inputs and the one bit output for the GatewayStoredProcedure base.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DatabaseExistsV1 : GatewayStoredProcedure<DatabaseExistsV1, DatabaseExistsV1.Input, DatabaseExistsV1.Output, DatabaseExistsV1.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, 
            string additionalConnectionParameters, out bool exists)
        {
            CheckVersion(clientVersion);
            exists = false;

            try
            {
                // null is passed instead of database, so the named database is never used for the
                // connection; it appears only as the query parameter below.
                string connectionString = GetAuditStoreDatabaseConnectionString(server, null, additionalConnectionParameters);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    // Unlike the other procedures, this passes SQL text to CreateCommand and no
                    // third argument.
                    using (SqlCommand command = CreateCommand(sqlConnection, "SELECT sys.databases.name FROM sys.databases WHERE sys.databases.name = @dbname"))
                    {
                        // The name is supplied as a parameter rather than concatenated into the
                        // query text.
                        command.Parameters.AddWithValue("@dbname", database);

                        // ExecuteScalar returns the first column of the first row, or null when no
                        // row matches. The as cast also turns DBNull or any non-string value into
                        // null. For example, a present database "Audit1" gives name "Audit1", and
                        // an absent one gives null.
                        string name = command.ExecuteScalar() as string;
                        SqlTrace.Trace(sqlConnection, "DatabaseExistsV1 name: {0}", name);

                        // exists stays false for both null and empty names.
                        if (!string.IsNullOrEmpty(name))
                        {
                            exists = true;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException goes to RaiseError.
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
            public bool Exists;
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
            Exists
        }
    }
}
