/*
 * A SQL CLR procedure stores the reporting sync interval, interval unit and schedule as three
 * system properties in one batch and reports whether all three were written. Callers must pass the
 * client version check and have CanManageReporting. The batch is sent through SqlContext.Pipe, and
 * its Count variable adds up @@ROWCOUNT after each property write before the total is turned into
 * a 1 or 0 flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ReportingSyncFrequencySet : GatewayStoredProcedure<
        ReportingSyncFrequencySet, ReportingSyncFrequencySet.Input,
        ReportingSyncFrequencySet.Output, ReportingSyncFrequencySet.Variables>
    {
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

        public struct Input
        {
            [InputMapping(ReportingSyncFrequencySet.Variables.Interval)]
            public int Interval;
            [InputMapping(ReportingSyncFrequencySet.Variables.IntervalUnit)]
            public int IntervalUnit;
            [InputMapping(ReportingSyncFrequencySet.Variables.Schedule)]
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
            [OutputMapping(ReportingSyncFrequencySet.Variables.Count, SqlDbType.Int)]
            public int Count;
        }


        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int interval, int intervalUnit, int schedule, out int count)
        {
            CheckVersion(clientVersion);
            // The permission check comes before the batch is built or run.
            if (!CanManageReporting)
            {
                RaiseUnauthorizedException("You have no permission to execute ReportingSyncFrequencySet stored procedure.");
            }

            // Count is set to @@ROWCOUNT after the first property write and increased by
            // @@ROWCOUNT after the next two, because @@ROWCOUNT reflects only the statement just
            // before it.
            string statement = Build(
                BuildSetSystemProperty(SystemPropertyItem.ReportingSyncInterval, ReportingSyncFrequencySet.Variables.Interval), "SET", ReportingSyncFrequencySet.Variables.Count, "= @@ROWCOUNT",
                BuildSetSystemProperty(SystemPropertyItem.ReportingSyncIntervalUnit, ReportingSyncFrequencySet.Variables.IntervalUnit), "SET", ReportingSyncFrequencySet.Variables.Count, "=", ReportingSyncFrequencySet.Variables.Count, "+ @@ROWCOUNT",
                BuildSetSystemProperty(SystemPropertyItem.ReportingSyncSchedule, ReportingSyncFrequencySet.Variables.Schedule), "SET", ReportingSyncFrequencySet.Variables.Count, "=", ReportingSyncFrequencySet.Variables.Count, "+ @@ROWCOUNT");

            using (SqlCommand cmd = CreateCommand(statement))
            {
                // Parameters is given an Input built from the three arguments, so their values
                // reach the Interval, IntervalUnit and Schedule variables in the batch.
                cmd.Parameters.AddRange(Parameters(new ReportingSyncFrequencySet.Input(interval, intervalUnit, schedule)));
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // count must be assigned before it can be passed by ref.
                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // Only a total of exactly three counts as success: with one row written per
                // property, 1 + 1 + 1 = 3 gives 1, while a write that touches no row gives 2 and
                // therefore 0.
                count = count == 3 ? 1 : 0;
            }
        }
    }
}
