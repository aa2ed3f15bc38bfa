/*
 * Returns the SIDs of connected agents of a given agent type from one audit store database. After
 * the client version check it builds the connection string from the database id and runs
 * ConnectedAgentList with @AgentType. It then passes the command to the base class's Execute. The
 * Output struct has a single ColumnMapping field, for the agent SID.
 */
using System;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseConnectedAgentList : GatewayStoredProcedure<AuditStoreDatabaseConnectedAgentList, AuditStoreDatabaseConnectedAgentList.Input, AuditStoreDatabaseConnectedAgentList.Output, AuditStoreDatabaseConnectedAgentList.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]            public int DatabaseId;

            [InputMapping((int)Variables.AgentType)]            public int AgentType;

            /// <param name="databaseId">Database id; can be found in Clients table</param>
            public Input(Int32 databaseId, Int32 agentType)
            {
                DatabaseId = databaseId;
                AgentType = agentType;
            }
        }

        public struct Output
        {
            [ColumnMapping]            public Byte[] AgentSid;
        }

        /// <summary>
        /// DatabaseId is 0 and AgentType is 1 in the integer mappings of Input.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]            DatabaseId,

            [Variable(Direction.Input)]            AgentType,
        }

        /// <param name="clientVersion">Version of product that is accessing the database.</param>
        /// <param name="databaseId">Database id; can be found in Clients table</param>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, Int32 agentType)
        {
            CheckVersion(clientVersion);

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "ConnectedAgentList", true))
                    {
                        // agentType is passed as an Int32 value, so SqlParameter infers an int SQL
                        // type for @AgentType.
                        command.Parameters.Add(new SqlParameter("@AgentType", agentType));
                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is passed to RaiseError; by then the using blocks have already
                // disposed the command and the connection.
                RaiseError(ex);
            }
        }
    }
}
