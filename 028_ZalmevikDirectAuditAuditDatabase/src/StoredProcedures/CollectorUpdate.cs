/*
 * Registers or refreshes one collector's row in the Collector table and reports how many rows the
 * statement changed. StoredProcedure checks the client version and may derive the startup time
 * from an uptime. It then builds a single batch that inserts the row when no row has the given SID
 * and otherwise updates it. The caller's arguments are bound through Input, whose InputMapping
 * indexes follow the procedure's parameter order after clientVersion. The Variables enum names the
 * batch variables, with Count as the only output, and Output maps that count at index 9, right
 * after the nine inputs.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorUpdate : AuditDatabaseStoredProcedure<CollectorUpdate, CollectorUpdate.Input, CollectorUpdate.Output, CollectorUpdate.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            byte[] collectorSid,
            string collectorName,
            string ipAddress,
            int portNumber,
            int updateInterval,
            DateTime startupTime,
            [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)] SqlInt64 upTimeTicks,
            byte state,
            string stateDescription,
            out int count)
        {
            CheckVersion(clientVersion);
            // A single UTC timestamp is taken once and used both for LastUpdateTime and for the
            // uptime calculation, so the two agree within a call.
            DateTime now = DateTime.UtcNow;
            // When upTimeTicks is given it overrides the startupTime argument; for example an
            // uptime of 36,000,000,000 ticks (one hour) yields a startup time one hour before now.
            if (!upTimeTicks.IsNull)
            {
                startupTime = now - TimeSpan.FromTicks(upTimeTicks.Value);
            }
            // The existence test and the INSERT or UPDATE run in one batch, and the final SET
            // copies @@ROWCOUNT from whichever branch ran into Count. startupTime and now are
            // passed into Build as values rather than through Variables, unlike the other columns.
            string sql = Build(
                "IF NOT EXISTS(SELECT", Collector.CollectorSid, "FROM", typeof(Collector), "WHERE", Collector.CollectorSid, "=", Variables.CollectorSid, ")",
                "BEGIN",
                    "INSERT INTO", typeof(Collector), "(", List(new object[]
                        {
                            Collector.CollectorSid,
                            Collector.CollectorName,
                            Collector.IPAddress,
                            Collector.PortNumber,
                            Collector.UpdateInterval,
                            Collector.StartupTime,
                            Collector.LastUpdateTime,
                            Collector.State,
                            Collector.StateDescription,
                        }), ") VALUES(", List(new object[]
                        {
                            Variables.CollectorSid,
                            Variables.CollectorName,
                            Variables.IPAddress,
                            Variables.PortNumber,
                            Variables.UpdateInterval,
                            startupTime,
                            now,
                            Variables.State,
                            Variables.StateDescription
                        }), ")",
                "END ELSE",
                "BEGIN",
                    "UPDATE", typeof(Collector),
                    "SET", List(new object[]
                        {
                            ToSql(Collector.CollectorName, "=", Variables.CollectorName),
                            ToSql(Collector.IPAddress, "=", Variables.IPAddress),
                            ToSql(Collector.PortNumber, "=", Variables.PortNumber),
                            ToSql(Collector.UpdateInterval, "=", Variables.UpdateInterval),
                            ToSql(Collector.LastUpdateTime, "=", now),
                            ToSql(Collector.StartupTime, "=", startupTime),
                            ToSql(Collector.State, "=", Variables.State),
                            ToSql(Collector.StateDescription, "=", Variables.StateDescription),
                        }),
                    "WHERE", Collector.CollectorSid, "=", Variables.CollectorSid,
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                // UpTimeTicks is converted from SqlInt64 to long? so a SQL NULL becomes a C# null,
                // and the byte state is cast to CollectorState without a range check. The two
                // DefineReferenceTableColumn calls tie the CollectorName and StateDescription
                // variables to the matching Collector columns.
                command.Parameters.AddRange(Parameters(
                    new Input
                    {
                        CollectorSid = collectorSid,
                        CollectorName = collectorName,
                        IPAddress = ipAddress,
                        PortNumber = portNumber,
                        UpdateInterval = updateInterval,
                        StartupTime = startupTime,
                        UpTimeTicks = upTimeTicks.IsNull ? null : upTimeTicks.Value,
                        State = (CollectorState)state,
                        StateDescription = stateDescription
                    }).
                    DefineReferenceTableColumn(Variables.CollectorName, Collector.CollectorName).
                    DefineReferenceTableColumn(Variables.StateDescription, Collector.StateDescription));
                SqlContext.Pipe.ExecuteAndSend(command);
                // count is an out parameter and must be assigned before it is passed by ref; 0 is
                // its starting value before the Count variable is read from the command.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Field order and the InputMapping indexes 0 to 8 match the procedure parameters that
        /// follow clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public byte[] CollectorSid;
            [InputMapping(1)]
            public string CollectorName;
            [InputMapping(2)]
            public string IPAddress;
            [InputMapping(3)]
            public int PortNumber;
            [InputMapping(4)]
            public int UpdateInterval;
            [InputMapping(5)]
            public DateTime StartupTime;
            [InputMapping(6)]
            public long? UpTimeTicks;
            [InputMapping(7)]
            public CollectorState State;
            [InputMapping(8)]
            public string StateDescription;

            /// <summary>
            /// Copies each argument into the field of the same name without checks.
            /// </summary>
            public Input(byte[] collectorSid, string collectorName, string ipAddress, int portNumber, int updateInterval, DateTime startupTime, long? upTimeTicks, CollectorState state, string stateDescription)
            {
                CollectorSid = collectorSid;
                CollectorName = collectorName;
                IPAddress = ipAddress;
                PortNumber = portNumber;
                UpdateInterval = updateInterval;
                StartupTime = startupTime;
                UpTimeTicks = upTimeTicks;
                State = state;
                StateDescription = stateDescription;
            }
        }

        public struct Output
        {
            [OutputMapping(9, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            CollectorSid,
            [Variable(Direction.Input)]
            CollectorName,
            [Variable(Direction.Input)]
            IPAddress,
            [Variable(Direction.Input)]
            PortNumber,
            [Variable(Direction.Input)]
            UpdateInterval,
            [Variable(Direction.Input)]
            StartupTime,
            [Variable(Direction.Input)]
            UpTimeTicks,
            [Variable(Direction.Input)]
            State,
            [Variable(Direction.Input)]
            StateDescription,
            [Variable(Direction.Output)]
            Count
        }
    }
}
