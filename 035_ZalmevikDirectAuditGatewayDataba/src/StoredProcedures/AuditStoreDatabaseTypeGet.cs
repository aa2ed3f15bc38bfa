/*
 * Returns the type code of an audit store database named by server and database. It connects to
 * that database, calls its DatabaseTypeGet procedure with one integer output parameter, and copies
 * the result into type. Variables fixes the positions of the two inputs and the Type output, and
 * Output maps Type to variable 2 as a SQL int. The class is marked Obsolete.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete]
    public class AuditStoreDatabaseTypeGet : GatewayStoredProcedure<AuditStoreDatabaseTypeGet, AuditStoreDatabaseTypeGet.Input, AuditStoreDatabaseTypeGet.Output, AuditStoreDatabaseTypeGet.Variables>
    {
        #region Input/Output definition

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
            /// <summary>
            /// Type is the only output and sits at index 2; Output.Type refers to it through
            /// (int)Variables.Type.
            /// </summary>
            [Variable(Direction.Output)]
            Type = 2,
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Type, System.Data.SqlDbType.Int)]
            public int Type;
        }
        #endregion


        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, out int type)
        {
            // -1 is what the out parameter holds when the call fails before GetValue runs; out
            // parameters must be assigned on every path.
            type = -1;
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, "DatabaseTypeGet"))
                    {
                        // This is an output-only int with no value set; SQL Server fills it when
                        // ExecuteNonQuery completes.
                        SqlParameter typeParam = new SqlParameter("@Type", System.Data.SqlDbType.Int);
                        typeParam.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(typeParam);

                        cmd.ExecuteNonQuery();

                        // GetValue finds the parameter through Variables.Type and writes it into
                        // type by ref.
                        SqlHelper.GetValue(cmd, Variables.Type, ref type);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handed to RaiseError; other exceptions propagate.
                RaiseError(ex);
            }
        }
    }
}
