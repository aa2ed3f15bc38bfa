/*
 * Lists the agents of one audit store database for a collector SID through AgentListV3. Each row
 * includes the site, offline store sizes and several status values. The flow is: the version
 * check, the connection string from the database id, opening the connection, adding @CollectorSid,
 * and passing the command to the base class's Execute. ColumnMapping fields in Output describe the
 * row, and Variables carries only the two inputs, so there are no output parameters.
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
    public class AuditStoreDatabaseAgentListV3 : GatewayStoredProcedure<AuditStoreDatabaseAgentListV3, AuditStoreDatabaseAgentListV3.Input, AuditStoreDatabaseAgentListV3.Output, AuditStoreDatabaseAgentListV3.Variables>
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

            [ColumnMapping]            public String AgentVersion;

            [ColumnMapping]            public String Site;

            /// <summary>
            /// From SessionOfflineStoreSize onward every field is nullable, so each of these values
            /// can be absent for an agent, unlike the earlier non-nullable fields.
            /// </summary>
            [ColumnMapping]            public Int64? SessionOfflineStoreSize;

            [ColumnMapping]            public Int64? AuditTrailOfflineStoreSize;
            [ColumnMapping]            public Int64? FbSessionOfflineStoreSize;
            /// <summary>
            /// FreeDiskSpace, SessionAuditing, DeploymentType and AdvancedMonitoring are nullable
            /// bytes, so each value lies between 0 and 255 when present.
            /// </summary>
            [ColumnMapping]            public Byte? FreeDiskSpace;
            [ColumnMapping]            public Byte? SessionAuditing;
            [ColumnMapping]            public Byte? DeploymentType;
            [ColumnMapping]            public Byte? AdvancedMonitoring;
            /// <summary>
            /// DespoolRate is the only nullable Int32; the three store sizes use Int64, which holds
            /// values past Int32's limit of 2147483647.
            /// </summary>
            [ColumnMapping]            public Int32? DespoolRate;
        }

        /// <summary>
        /// DatabaseId maps to 0 and CollectorSid maps to 1 through the int casts in Input.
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
                    // Only @CollectorSid is added, because the database id has already been used
                    // to pick the connection.
                    using (SqlCommand command = CreateCommand(connection, "AgentListV3", true))
                    {
                        command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // Runs the command through the base class while the connection is still
                        // open inside the using blocks.
                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Catches only SqlException and passes it to RaiseError.
                RaiseError(ex);
            }
        }
    }
}
