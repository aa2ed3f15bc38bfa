/*
 * Removes an agent, identified by its SID and a collector SID, from one audit store database and
 * reports a count through an out parameter. The caller must pass the client version check and then
 * one of two permission checks before anything else runs. AgentRemove is then run on a connection
 * built from the database id. @Count is added as an integer output parameter and read back after
 * ExecuteNonQuery through the Count member of Variables.
 */
using System;
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseAgentRemove : GatewayStoredProcedure<AuditStoreDatabaseAgentRemove, AuditStoreDatabaseAgentRemove.Input, AuditStoreDatabaseAgentRemove.Output, AuditStoreDatabaseAgentRemove.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]            public int DatabaseId;

            [InputMapping((int)Variables.AgentSid)]            public Byte[] AgentSid;

            [InputMapping((int)Variables.CollectorSid)]            public Byte[] CollectorSid;

            /// <param name="databaseId">Database id; can be found in Clients table</param>
            public Input(Int32 databaseId, Byte[] agentSid, Byte[] collectorSid)
            {
                DatabaseId = databaseId;
                AgentSid = agentSid;
                CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]            public Int32 Count;
        }

        /// <summary>
        /// Member order gives the mapping integers: DatabaseId is 0, AgentSid is 1, CollectorSid is
        /// 2 and Count is 3.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]            DatabaseId,

            [Variable(Direction.Input)]            AgentSid,

            [Variable(Direction.Input)]            CollectorSid,

            [Variable(Direction.Output)]            Count,
        }

        /// <param name="clientVersion">Version of product that is accessing the database.</param>
        /// <param name="databaseId">Database id; can be found in Clients table</param>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, Byte[] agentSid, Byte[] collectorSid, out Int32 count)
        {
            CheckVersion(clientVersion);

            // Either permission is enough. When CanManageAuditedMachine is true, && stops at the
            // first false operand, so the per-database check is never called. Only when it is
            // false does CanManageAuditStoreDatabaseAuditedMachine(databaseId) decide.
            if (!CanManageAuditedMachine && !CanManageAuditStoreDatabaseAuditedMachine(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAgentRemove stored procedure.");
            }

            // Set before the try because the catch can finish without assigning count, and an out
            // parameter must be assigned on every normal return.
            count = 0;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "AgentRemove", true))
                    {
                        command.Parameters.Add(new SqlParameter("@AgentSid", agentSid));
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        SqlParameter sqlParameterCount = new SqlParameter("@Count", SqlDbType.Int);
                        sqlParameterCount.Direction = ParameterDirection.Output;
                        command.Parameters.Add(sqlParameterCount);

                        // ExecuteNonQuery must finish before @Count is read, since output
                        // parameters are filled only after execution.
                        command.ExecuteNonQuery();
                        SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException ex)
            {
                // A SqlException from Open or ExecuteNonQuery leaves count at 0 and goes to
                // RaiseError.
                RaiseError(ex);
            }
        }
    }
}
