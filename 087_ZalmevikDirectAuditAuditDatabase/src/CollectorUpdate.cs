/*
 * Inserts a Collector row keyed by the collector's SID when none exists, and otherwise updates
 * that row's name, address, port, interval, times and state. It returns the affected row count
 * through an out parameter. The stored procedure checks the client version, fixes one UTC
 * timestamp for the call and may recompute the startup time from an uptime. It then builds a
 * single T-SQL batch, binds the Input values as parameters named by the Variables enum, runs the
 * batch through the SQL CLR pipe and reads Count back. Input, Output and Variables list the same
 * values in the same order: positions 0 to 8 for input and 9 for the count.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    [Obsolete("19.39.0.0")]
    public class CollectorUpdate : AuditDatabaseStoredProcedure<CollectorUpdate, CollectorUpdate.Input, CollectorUpdate.Output, CollectorUpdate.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid, string collectorName, string ipAddress, int portNumber, int updateInterval, DateTime startupTime, [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)] SqlInt64 upTimeTicks, byte state, string stateDescription, out int count)
        {
            CheckVersion(clientVersion);

            // The timestamp is taken once, so the derived startup time and the stored
            // LastUpdateTime come from the same instant.
            var lastUpdateTime = DateTime.UtcNow;

            // A supplied uptime overrides the caller's startupTime. For example, 36,000,000,000
            // ticks is one hour at 10,000,000 ticks per second, so the startup time becomes one
            // hour before lastUpdateTime. A null uptime keeps startupTime as passed.
            if (!upTimeTicks.IsNull)
                startupTime = lastUpdateTime - TimeSpan.FromTicks(upTimeTicks.Value);

            // The existence check and the write run in one batch. @@ROWCOUNT is read right after
            // the IF/ELSE, so Count holds the rows affected by whichever INSERT or UPDATE ran. The
            // two times go to Build as values, not as Variables, while every other written column
            // comes from a bound parameter.
            var sql = Build(
                "IF NOT EXISTS(SELECT", Collector.CollectorSid, "FROM", typeof(Collector), "WHERE", Collector.CollectorSid, "=", Variables.CollectorSid, ")",
                "BEGIN",
                    "INSERT INTO", typeof(Collector), "(", List(
                        Collector.CollectorSid,
                        Collector.CollectorName,
                        Collector.IPAddress,
                        Collector.PortNumber,
                        Collector.UpdateInterval,
                        Collector.StartupTime,
                        Collector.LastUpdateTime,
                        Collector.State,
                        Collector.StateDescription), ") VALUES(", List(
                        Variables.CollectorSid,
                        Variables.CollectorName,
                        Variables.IPAddress,
                        Variables.PortNumber,
                        Variables.UpdateInterval,
                        startupTime,
                        lastUpdateTime,
                        Variables.State,
                        Variables.StateDescription), ")",
                "END ELSE", "BEGIN",
                    "UPDATE", typeof(Collector), "SET", List(
                        ToSql(Collector.CollectorName, "=", Variables.CollectorName),
                        ToSql(Collector.IPAddress, "=", Variables.IPAddress),
                        ToSql(Collector.PortNumber, "=", Variables.PortNumber),
                        ToSql(Collector.UpdateInterval, "=", Variables.UpdateInterval),
                        ToSql(Collector.LastUpdateTime, "=", lastUpdateTime),
                        ToSql(Collector.StartupTime, "=", startupTime),
                        ToSql(Collector.State, "=", Variables.State),
                        ToSql(Collector.StateDescription, "=", Variables.StateDescription)
                        ), "WHERE", Collector.CollectorSid, "=", Variables.CollectorSid,
                "END",
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (var command = CreateCommand(sql))
            {
                // Only the two string variables get a reference to their Collector table column.
                // The raw state byte is cast to CollectorState as it stands, and a null SqlInt64
                // becomes a null long?.
                command.Parameters.AddRange(Parameters(
                    new Input(
                        collectorSid,
                        collectorName,
                        ipAddress,
                        portNumber,
                        updateInterval,
                        startupTime,
                        upTimeTicks.IsNull? null : (long?)upTimeTicks.Value,
                        (CollectorState)state,
                        stateDescription)
                        ).DefineReferenceTableColumn(Variables.CollectorName,
                        Collector.CollectorName).DefineReferenceTableColumn(Variables.StateDescription,
                        Collector.StateDescription));

                SqlContext.Pipe.ExecuteAndSend(command);

                // An out parameter must be definitely assigned before it can be passed by ref.
                // Count therefore starts at 0 and keeps that value if GetValue does not set it.
                count = 0;
                command.GetValue(Variables.Count, ref count);
            }
        }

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
            /// <summary>
            /// Position 9 follows the nine input positions and matches Count as the tenth Variables
            /// member.
            /// </summary>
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
