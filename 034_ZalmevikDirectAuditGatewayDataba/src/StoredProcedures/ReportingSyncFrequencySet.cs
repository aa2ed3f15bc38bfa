/*
 * Writes the reporting sync interval, interval unit and schedule into system properties in one
 * batch. Before any SQL is built, it checks the client version and whether the caller has
 * CanManageReporting. The batch sums the rows affected by the three writes into Count, and the
 * procedure then reduces that sum to a 1 or 0 success flag.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ReportingSyncFrequencySet : GatewayStoredProcedure<ReportingSyncFrequencySet, ReportingSyncFrequencySet.Input, ReportingSyncFrequencySet.Output, ReportingSyncFrequencySet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int interval, int intervalUnit, int schedule, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageReporting)
            {
                // This runs for callers without CanManageReporting, before the SQL batch is built
                // or executed.
                RaiseUnauthorizedException(@"You have no permission to execute ReportingSyncFrequencySet stored procedure.");
            }

            // Each write is followed at once by a SET that captures @@ROWCOUNT, because the next
            // statement would overwrite it. The running total lands in Count.
            string sql = Build(
                BuildSetSystemProperty(SystemPropertyItem.ReportingSyncInterval, Variables.Interval),
                "SET", Variables.Count, "= @@ROWCOUNT",
                BuildSetSystemProperty(SystemPropertyItem.ReportingSyncIntervalUnit, Variables.IntervalUnit),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildSetSystemProperty(SystemPropertyItem.ReportingSyncSchedule, Variables.Schedule),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT");
           
            using (SqlCommand command = CreateCommand(sql))
            {
                // The constructor's argument order fills InputMapping 0, 1 and 2, which line up
                // with the Interval, IntervalUnit and Schedule variables.
                command.Parameters.AddRange(Parameters(new Input(interval, intervalUnit, schedule)));

                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);

                // Example: all three writes affect one row each, so 3 becomes 1. If one write
                // affects no rows, the total of 2 becomes 0.
                count = count == 3 ? 1 : 0;
            }
        }

        /// <summary>
        /// Holds the three values sent to the batch, mapped by ordinal.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int Interval;
            [InputMapping(1)]
            public int IntervalUnit;
            [InputMapping(2)]
            public int Schedule;
            public Input(int interval, int intervalUnit, int schedule)
            {
                this.Interval = interval;
                this.IntervalUnit = intervalUnit;
                this.Schedule = schedule;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Count uses ordinal 3 because ordinals 0 to 2 are taken by the three inputs.
            /// </summary>
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The implicit values 0 to 3 match the input and output mapping ordinals.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Interval,
            [Variable(Direction.Input)]
            IntervalUnit,
            [Variable(Direction.Input)]
            Schedule,
            [Variable(Direction.Output)]
            Count,
        }
    }
}
