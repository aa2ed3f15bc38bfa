/*
 * Lists the agents of one audit store database for a collector SID by running AgentListV2_1 on a
 * connection built from the database id. The steps follow a fixed order: the client version check,
 * the connection string lookup, opening the connection, adding @CollectorSid, and handing the
 * command to Execute from the base class. Output declares its fields through ColumnMapping, ending
 * with AgentVersion. Variables declares only DatabaseId and CollectorSid as inputs.
 */
using System;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.Data;
using Zalmevik.DirectAudit.Common.SqlClr.Security;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseAgentListV2_1 : GatewayStoredProcedure<AuditStoreDatabaseAgentListV2_1, AuditStoreDatabaseAgentListV2_1.Input, AuditStoreDatabaseAgentListV2_1.Output, AuditStoreDatabaseAgentListV2_1.Variables>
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

            /// <summary>
            /// AgentVersion is a string field, so the version is held as text rather than as a
            /// parsed number.
            /// </summary>
            [ColumnMapping]            public String AgentVersion;
        }

        /// <summary>
        /// The integer values, DatabaseId 0 and CollectorSid 1, are what the InputMapping
        /// attributes in Input refer to.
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
                // The database id is used only to build this connection string; the command itself
                // receives only @CollectorSid.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, "AgentListV2_1", true))
                    {
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // Execute receives the command while both using blocks are still open, so
                        // the connection is still usable during the call.
                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Any SqlException, including one from connection.Open, ends up here; other
                // exception types are not caught.
                RaiseError(ex);
            }
        }
    }
}
