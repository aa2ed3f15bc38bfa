/*
 * Reads the identifying GUID of an audit store database named by server and database. It connects
 * to that database, calls its DatabaseGuidGet procedure with one output parameter, and copies the
 * value into the guid out parameter. Variables ties the two inputs and the output together by
 * position, and Output maps its Guid field to variable 2 as a uniqueidentifier. The class is
 * marked Obsolete.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete]
    public class AuditStoreDatabaseGuidGet : GatewayStoredProcedure<AuditStoreDatabaseGuidGet, AuditStoreDatabaseGuidGet.Input, AuditStoreDatabaseGuidGet.Output, AuditStoreDatabaseGuidGet.Variables>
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
            /// Guid sits at index 2, after the two inputs. Output refers to it through
            /// (int)Variables.Guid, so renumbering it changes which value lands in Output.Guid.
            /// </summary>
            [Variable(Direction.Output)]
            Guid = 2,
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Guid, System.Data.SqlDbType.UniqueIdentifier)]
            public System.Guid Guid;
        }
        #endregion


        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string server, string database, out System.Guid guid)
        {
            // An out parameter must be assigned on every path, including the catch path, where
            // Guid.Empty is what remains because no value was read.
            guid = System.Guid.Empty;
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, "DatabaseGuidGet"))
                    {
                        // The parameter is added with Output direction and no value. SQL Server
                        // fills it while ExecuteNonQuery runs, so it can only be read after that
                        // call.
                        SqlParameter guidParam = new SqlParameter("@Guid", System.Data.SqlDbType.UniqueIdentifier);
                        guidParam.Direction = System.Data.ParameterDirection.Output;
                        cmd.Parameters.Add(guidParam);

                        cmd.ExecuteNonQuery();

                        // SqlHelper.GetValue receives the Variables.Guid member to pick the value
                        // off cmd and writes it into guid by ref.
                        SqlHelper.GetValue(cmd, Variables.Guid, ref guid);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
