/*
 * Deletes one audit store database registration by id from the AuditStoreDatabase table and
 * reports how many rows were removed. It first checks the client version and the remove
 * permission. It then reads the connection string for that database while its row still exists,
 * runs the delete through the SQL CLR pipe, and clears the connection pool for the removed
 * database. The installation's last update is set only when a row was actually deleted. Unlike the
 * getters in this folder, it runs a command built against the table instead of opening its own
 * SqlConnection.
 */
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseRemove : GatewayStoredProcedure<AuditStoreDatabaseRemove, AuditStoreDatabaseRemove.Input, AuditStoreDatabaseRemove.Output, AuditStoreDatabaseRemove.Variables>
    {
        #region Input/Output definition

        public struct Input
        {
            [InputMapping(0)]
            public int Id;

            public Input(int id)
            {
                Id = id;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id = 0,
            [Variable(Direction.Output)]
            Count = 1,
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }
        #endregion


        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int id, out int count)
        {
            CheckVersion(clientVersion);

            // Check Manage Audit Store Database Permission
            if (!CanRemoveAuditStoreDatabase(id))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseRemove stored procedure.");
            }

            
            // This is read before the DELETE because afterwards the id no longer refers to a row.
            // The string is needed later to clear that database's pool.
            string connectionString = GetAuditStoreDatabaseConnectionString(id);

            // The pieces form a DELETE on AuditStoreDatabase, filtered on its Id column against
            // the Id variable, followed by assigning @@ROWCOUNT (the rows that DELETE affected) to
            // the Count variable. For example, an existing id gives Count 1 and an unknown id
            // gives 0.
            string sql = Build("DELETE FROM", typeof(AuditStoreDatabase), "WHERE",
                                                AuditStoreDatabase.Id , "=", Variables.Id,
                                                "SET", Variables.Count,  "=@@ROWCOUNT");

            using (SqlCommand cmd = CreateCommand(sql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(id)));
                // ExecuteAndSend runs the batch and forwards its results to the caller; output
                // values such as Count are readable only after it returns.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // count is assigned first because it is an out parameter passed by ref to
                // GetValue, and ref requires an assigned variable.
                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
            
            // This runs after the delete so pooled connections to the removed database are
            // dropped. There is no try/catch here, so a SqlException from the delete skips both
            // this and the last-update step.
            ClearConnectionPool(connectionString);

            //if at least one record was removed, set installation last update
            if (count > 0)
            {
                SetInstallationLastUpdate();
            }
        }       
    }
}
