/*
 * A SQL CLR procedure fetches the service account domain SID from a reporting database. After the
 * client version check, it connects to the given server and database and calls
 * ServiceAccountDomainSidGet there with a VarBinary(85) output parameter. It then copies the value
 * into sid through the Sid variable mapping, following the same sequence as the reporting
 * authentication check but with a different procedure name and output type.
 */
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ReportingDatabaseServiceAccountDomainSidGet : GatewayStoredProcedure<
        ReportingDatabaseServiceAccountDomainSidGet, ReportingDatabaseServiceAccountDomainSidGet.Input,
        ReportingDatabaseServiceAccountDomainSidGet.Output, ReportingDatabaseServiceAccountDomainSidGet.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            Server,
            [Variable(Direction.Input)]
            Database,
            [Variable(Direction.Output)]
            Sid,
        }

        public struct Input
        {
            [InputMapping(ReportingDatabaseServiceAccountDomainSidGet.Variables.Server)]
            public string Server;
            [InputMapping(ReportingDatabaseServiceAccountDomainSidGet.Variables.Database)]
            public string Database;

            public Input(string server, string database)
            {
                this.Server = server;
                this.Database = database;
            }
        }

        public struct Output
        {
            [OutputMapping(ReportingDatabaseServiceAccountDomainSidGet.Variables.Sid, SqlDbType.VarBinary, 85)]
            public byte[] Sid;
        }


        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, out byte[] sid)
        {
            CheckVersion(clientVersion);
            // sid starts as null so that the out parameter is assigned on every path and can be
            // passed by ref, and it stays null if a SqlException is raised before the value is
            // read.
            sid = null;
            try
            {
                string connect = GetReportingDatabaseConnectionString(server, database);
                using (SqlConnection conn = new SqlConnection(connect))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, "ServiceAccountDomainSidGet", true))
                    {
                        // The size of 85 matches Output.Sid, so the output parameter and the
                        // mapped field agree on length.
                        SqlParameter parameter = new SqlParameter("@Sid", SqlDbType.VarBinary, 85);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);
                        cmd.ExecuteNonQuery();
                        SqlHelper.GetValue(cmd, Variables.Sid, ref sid);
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
