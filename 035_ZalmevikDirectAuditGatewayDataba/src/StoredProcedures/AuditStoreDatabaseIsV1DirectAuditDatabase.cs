/*
 * Asks an audit store database, named by server and database, whether it is a version 1
 * DirectAudit database. It calls that database's IsV1DirectAuditDatabase procedure and returns the
 * bit output as a bool. Variables ties the inputs and the Result output together by position, and
 * Output maps Result to variable 2 as a SQL bit. The class is marked Obsolete.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete]
    public class AuditStoreDatabaseIsV1DirectAuditDatabase : GatewayStoredProcedure<AuditStoreDatabaseIsV1DirectAuditDatabase, AuditStoreDatabaseIsV1DirectAuditDatabase.Input, AuditStoreDatabaseIsV1DirectAuditDatabase.Output, AuditStoreDatabaseIsV1DirectAuditDatabase.Variables>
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
            /// Result follows the two inputs at index 2; Output.Result refers to it through
            /// (int)Variables.Result.
            /// </summary>
            [Variable(Direction.Output)]
            Result = 2,
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Result, System.Data.SqlDbType.Bit)]
            public bool Result;
        }
        #endregion


        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, out bool result)
        {
            // The out parameter must be assigned on all paths. false is the value left when the
            // call fails before GetValue runs.
            result = false;
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, "IsV1DirectAuditDatabase"))
                    {
                        // A SQL bit output maps to a .NET bool, so 1 becomes true and 0 becomes
                        // false.
                        SqlParameter resultParam = new SqlParameter("@Result", System.Data.SqlDbType.Bit);
                        resultParam.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(resultParam);

                        cmd.ExecuteNonQuery();

                        // This is read only after ExecuteNonQuery returns, because output
                        // parameters are filled when the command completes.
                        SqlHelper.GetValue(cmd, Variables.Result, ref result);
                    }
                }
            }
            catch (SqlException ex)
            {
                // SqlException is passed to RaiseError; other exception types are not caught here.
                RaiseError(ex);
            }
        }
    }
}
