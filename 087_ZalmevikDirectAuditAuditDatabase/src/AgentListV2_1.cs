/*
 * Returns to the calling client every Agent row whose CollectorSid equals the given collector SID,
 * along with the server's current UTC time. The version check runs first. A SELECT text is then
 * assembled from Agent column references and the CollectorSid variable, the byte array is bound as
 * a parameter through the Input struct, and the resulting rows are streamed back over the SQL CLR
 * pipe. Output mirrors the SELECT list field for field, and Variables links Input's single field
 * to the parameter in the WHERE clause.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AgentListV2_1 : AuditDatabaseStoredProcedure<AgentListV2_1, AgentListV2_1.Input, AgentListV2_1.Output,
        AgentListV2_1.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(
            string clientVersion,
            byte[] collectorSid)
        {
            // Called before the query is built or run, so whatever it does with the client's
            // version happens before the database is read.
            CheckVersion(clientVersion);

            // GETUTCDATE() is seventh in the list, between LastUpdateTime and State, so each row
            // carries the database server's UTC time. Output.CurrentTime sits at the same
            // position, so if either list changes, both must be kept in the same order.
            string commandText = Build(
                "SELECT",
                    List(Tables.Agent.AgentSid,
                        Tables.Agent.AuditMachineName,
                        Tables.Agent.IPAddress,
                        Tables.Agent.UpdateInterval,
                        Tables.Agent.StartupTime,
                        Tables.Agent.LastUpdateTime,
                        "GETUTCDATE()",
                        Tables.Agent.State,
                        Tables.Agent.StateDescription,
                        Tables.Agent.AgentType,
                        Tables.Agent.AgentVersion),
                "FROM",
                    typeof(Tables.Agent),
                "WHERE",
                    Tables.Agent.CollectorSid, "=", Variables.CollectorSid
              );

            using (SqlCommand command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(
                        Parameters(new Input(collectorSid)));
                // ExecuteAndSend runs the query and sends its result set straight to the client.
                // Nothing is read back here, so a collector SID with no agents just yields an
                // empty result set.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            /// <summary>
            /// The cast to int ties this field to the CollectorSid variable used in the WHERE
            /// clause.
            /// </summary>
            [InputMapping((int)Variables.CollectorSid)] public byte[] CollectorSid;

            public Input(
                byte[] collectorSid)
            {
                CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.AgentSid)]
            public byte[] AgentSid;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.AuditMachineName)]
            public string AuditMachineName;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.IPAddress)]
            public string IPAddress;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.UpdateInterval)]
            public int UpdateInterval;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.StartupTime)]
            public DateTime StartupTime;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.LastUpdateTime)]
            public DateTime LastUpdateTime;
            /// <summary>
            /// This is the only mapping without a table column. It receives the GETUTCDATE() value,
            /// so a reader can compare LastUpdateTime against the database clock rather than its
            /// own.
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.State)]
            public AgentState State;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.StateDescription)]
            public string StateDescription;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.AgentType)]
            public AgentType AgentType;
            [ColumnMapping(typeof(Tables.Agent), (int)Tables.Agent.AgentVersion)]
            public string AgentVersion;
        }

        public enum Variables
        {
            [Variable(Direction.Input)] CollectorSid
        }
    }
}
