/*
 * Stores the alert processing interval and its unit as two system properties in one batch, and
 * reports through count whether both writes took effect. The client version and alert rights are
 * checked first. Then the SQL text is built, the Input values are bound as parameters, the batch
 * runs through the SQL pipe, and the summed Count variable is read back.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AlertProcessingIntervalSet :
        GatewayStoredProcedure<AlertProcessingIntervalSet, AlertProcessingIntervalSet.Input, AlertProcessingIntervalSet.Output, AlertProcessingIntervalSet.Variables>
    {
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, int interval, int intervalUnit, out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManageAlerts)
                RaiseUnauthorizedException("You have no permission to execute AlertProcessingIntervalSet stored procedure.");

            // Each SET reads @@ROWCOUNT right after a property statement, so those SET lines must
            // stay directly behind them; if they moved, they would count some other statement's
            // rows.
            var procSetupSql = Build(
                BuildSetSystemProperty(SystemPropertyItem.AlertProcessingInterval, Variables.Interval, null),
                "SET", Variables.Count, "= @@ROWCOUNT",
                BuildSetSystemProperty(SystemPropertyItem.AlertProcessingIntervalUnit, Variables.IntervalUnit, null),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");

            using (var command = CreateCommand(procSetupSql))
            {
                command.Parameters.AddRange(Parameters(new Input(interval, intervalUnit)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // count must be assigned before it can be passed by ref to GetValue.
                count = 0;
                command.GetValue(Variables.Count, ref count);
                // Turns the sum into a flag: one row per property gives 1 + 1 = 2 and yields 1,
                // while 1 + 0 = 1 or 0 + 0 = 0 yields 0.
                count = (count == 2 ? 1 : 0);
            }
        }

        public struct Input
        {
            [InputMapping(0)] public int Interval;
            [InputMapping(1)] public int IntervalUnit;
            public Input(int interval, int intervalUnit) { Interval = interval; IntervalUnit = intervalUnit; }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)] public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)] Interval,
            [Variable(Direction.Input)] IntervalUnit,
            [Variable(Direction.Output)] Count,
        }
    }
}
