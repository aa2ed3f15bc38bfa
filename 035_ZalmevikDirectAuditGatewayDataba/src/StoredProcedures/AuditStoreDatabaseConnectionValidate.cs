/*
 * Checks that the gateway can reach one audit store database. It opens a connection using the
 * string GetAuditStoreDatabaseConnectionString returns for the id, then runs that database's
 * ConnectionValidate procedure. The Input, Output and Variables types tie the procedure's
 * parameters to fields through the enum positions, so DatabaseId maps to position 0 and Result to
 * position 1.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseConnectionValidate : GatewayStoredProcedure<AuditStoreDatabaseConnectionValidate, AuditStoreDatabaseConnectionValidate.Input, AuditStoreDatabaseConnectionValidate.Output, AuditStoreDatabaseConnectionValidate.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]public int DatabaseId;
            public Input(int databaseId)
            {
                this.DatabaseId = databaseId;
            }
        }
        public struct Output
        {
            [OutputMapping((int)Variables.Result,SqlDbType.Bit)]public bool Result;
        }
        public enum Variables
        {
            [Variable(Direction.Input)] DatabaseId,
            [Variable(Direction.Output)] Result,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, out bool result)
        {
            CheckVersion(clientVersion);
            // Result is set to false before the try, so a failure while opening or executing
            // leaves it false; it becomes true only after ExecuteNonQuery returns.
            result = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(GetAuditStoreDatabaseConnectionString(databaseId)))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, "ConnectionValidate", true))
                    {
                        cmd.ExecuteNonQuery();
                        result = true;
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // When opening the connection or running the remote procedure throws a
                // SqlException, the exception is handed to RaiseError and result is still false.
                RaiseError(sqlEx);
            }
        }
    }
}
