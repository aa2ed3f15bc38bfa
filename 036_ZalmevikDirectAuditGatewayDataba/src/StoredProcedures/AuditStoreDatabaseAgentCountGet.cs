/*
 * Asks one audit store database, chosen by id, how many agents are connected and how many are
 * disconnected, and returns both counts as out parameters. After the client version check it
 * builds the connection string from the database id. It then runs AgentCountGet with @CollectorSid
 * as input and two integer output parameters, and copies those outputs into connectedCount and
 * disconnectedCount. The Variables enum numbers the four parameters, and the mapping attributes on
 * Input and Output refer to those numbers.
 */
using System;
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseAgentCountGet : GatewayStoredProcedure<AuditStoreDatabaseAgentCountGet, AuditStoreDatabaseAgentCountGet.Input, AuditStoreDatabaseAgentCountGet.Output, AuditStoreDatabaseAgentCountGet.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]            public int DatabaseId;

            [InputMapping((int)Variables.CollectorSid)]            public Byte[] CollectorSid;

            /// <param name="databaseId">Database id; can be found in Clients table</param>
            public Input(Int32 databaseId, Byte[] collectorSid)
            {
                DatabaseId = databaseId;
                CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.ConnectedCount, SqlDbType.Int)]            public Int32 ConnectedCount;

            [OutputMapping((int)Variables.DisconnectedCount, SqlDbType.Int)]            public Int32 DisconnectedCount;
        }

        /// <summary>
        /// Member order fixes the integers used by the mappings: DatabaseId is 0, CollectorSid is
        /// 1, ConnectedCount is 2 and DisconnectedCount is 3.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]            DatabaseId,

            [Variable(Direction.Input)]            CollectorSid,

            [Variable(Direction.Output)]            ConnectedCount,

            [Variable(Direction.Output)]            DisconnectedCount,
        }

        /// <param name="clientVersion">Version of product that is accessing the database.</param>
        /// <param name="databaseId">Database id; can be found in Clients table</param>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, Byte[] collectorSid, out Int32 connectedCount, out Int32 disconnectedCount)
        {
            CheckVersion(clientVersion);

            // Both out parameters get 0 first because the catch path can complete without
            // assigning them, and every out parameter must be set on each normal return.
            connectedCount = 0;
            disconnectedCount = 0;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "AgentCountGet", true))
                    {
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // Output parameters are built with an explicit SqlDbType because they
                        // carry no value to infer a type from; Int matches the Int32 out
                        // parameters.
                        SqlParameter sqlParameterConnectedCount = new SqlParameter("@ConnectedCount", SqlDbType.Int);
                        sqlParameterConnectedCount.Direction = ParameterDirection.Output;
                        command.Parameters.Add(sqlParameterConnectedCount);

                        SqlParameter sqlParameterDisconnectedCount = new SqlParameter("@DisconnectedCount", SqlDbType.Int);
                        sqlParameterDisconnectedCount.Direction = ParameterDirection.Output;
                        command.Parameters.Add(sqlParameterDisconnectedCount);

                        // Output values exist only after execution, so both reads come after
                        // ExecuteNonQuery; if it throws, both counts stay 0.
                        command.ExecuteNonQuery();
                        SqlHelper.GetValue<int>(command, Variables.ConnectedCount, ref connectedCount);
                        SqlHelper.GetValue<int>(command, Variables.DisconnectedCount, ref disconnectedCount);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is routed to RaiseError; other exception types propagate out
                // of the method.
                RaiseError(ex);
            }
        }
    }
}
