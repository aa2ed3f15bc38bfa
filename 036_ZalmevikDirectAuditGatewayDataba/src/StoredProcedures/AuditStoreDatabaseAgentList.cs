/*
 * Lists the agents recorded in one audit store database for a given collector SID. After the
 * client version check, the database id is turned into a connection string. AgentList is run on
 * that connection with @CollectorSid, and the command is handed to the base class's Execute. The
 * Output struct names its fields through ColumnMapping, while Variables lists only the two inputs,
 * so this procedure declares no output parameters.
 */
using System;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseAgentList : GatewayStoredProcedure<AuditStoreDatabaseAgentList, AuditStoreDatabaseAgentList.Input, AuditStoreDatabaseAgentList.Output, AuditStoreDatabaseAgentList.Variables>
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
            /// <summary>
            /// ColumnMapping takes no Variables index, so these fields are not linked to any member
            /// of the Variables enum.
            /// </summary>
            [ColumnMapping]            public Byte[] AgentSid;

            [ColumnMapping]            public String AuditMachineName;

            [ColumnMapping]            public String IPAddress;

            [ColumnMapping]            public Int32 UpdateInterval;

            [ColumnMapping]            public DateTime StartupTime;

            [ColumnMapping]            public DateTime LastUpdateTime;
            [ColumnMapping]            public DateTime CurrentTime;

            [ColumnMapping]            public AgentState State;

            [ColumnMapping]            public String StateDescription;

            [ColumnMapping]            public AgentType AgentType;
        }

        /// <summary>
        /// DatabaseId is 0 and CollectorSid is 1 in the integer mappings above; DatabaseId selects
        /// the connection and is never sent to AgentList.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]            DatabaseId,

            [Variable(Direction.Input)]            CollectorSid,
        }

        /// <param name="clientVersion">Version of product that is accessing the database.</param>
        /// <param name="databaseId">Database id; can be found in Clients table</param>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, Byte[] collectorSid)
        {
            CheckVersion(clientVersion);

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "AgentList", true))
                    {
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // The command's results are left to Execute; this method reads nothing
                        // back itself.
                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // A SqlException from opening the connection or running the command goes to
                // RaiseError, after the using blocks have already disposed both objects.
                RaiseError(ex);
            }
        }
    }
}
