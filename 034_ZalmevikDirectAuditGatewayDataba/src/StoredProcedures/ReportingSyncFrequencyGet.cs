/*
 * Reads the three reporting sync settings (interval, interval unit, schedule) from system
 * properties in one batch. The batch also counts how many rows the three reads returned. It runs
 * through SqlContext.Pipe, and its output variables are read back afterwards. The three values are
 * copied out only when all three reads found a row.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using String = System.String;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ReportingSyncFrequencyGet : GatewayStoredProcedure<ReportingSyncFrequencyGet, ReportingSyncFrequencyGet.Input, ReportingSyncFrequencyGet.Output, ReportingSyncFrequencyGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, out int interval, out int intervalUnit, out int schedule, out int count)
        {
            CheckVersion(clientVersion);

            // @@ROWCOUNT reflects only the statement just before it, so each read is followed at
            // once by its SET, and the sum is accumulated in Count. Example: three found
            // properties give 1, then 2, then 3.
            String sql = Build(
                BuildGetSystemProperty(SystemPropertyItem.ReportingSyncInterval, Variables.Interval),
                "SET", Variables.Count, "= @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.ReportingSyncIntervalUnit, Variables.IntervalUnit),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.ReportingSyncSchedule, Variables.Schedule),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input()));

                // ExecuteAndSend sends any result rows to the client, and the output parameters
                // can be read once it returns.
                SqlContext.Pipe.ExecuteAndSend(command);

                // A ref argument needs definite assignment, so count is zeroed before GetValue
                // fills it.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);

                // The three values default to 0 and keep that value unless the row count below
                // reaches 3.
                interval = intervalUnit = schedule = 0;

                if (count == 3)
                {
                    SqlHelper.GetValue(command, Variables.Interval, ref interval);
                    SqlHelper.GetValue(command, Variables.IntervalUnit, ref intervalUnit);
                    SqlHelper.GetValue(command, Variables.Schedule, ref schedule);
                    // A full read of all three properties is reported to the caller as count 1.
                    count = 1;
                }
            }
        }

        /// <summary>
        /// Ordinals 0 to 3 match the implicit values of the Variables members.
        /// </summary>
        public struct Output
        {
            [OutputMapping(0, SqlDbType.Int)]
            public int Interval;
            [OutputMapping(1, SqlDbType.Int)]
            public int IntervalUnit;
            [OutputMapping(2, SqlDbType.Int)]
            public int Schedule;
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Interval,
            [Variable(Direction.Output)]
            IntervalUnit,
            [Variable(Direction.Output)]
            Schedule,
            [Variable(Direction.Output)]
            Count,
        }
    }
}
