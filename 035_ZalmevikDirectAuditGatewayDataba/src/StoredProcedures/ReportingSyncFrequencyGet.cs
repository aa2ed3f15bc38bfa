/*
 * Returns the reporting sync interval, interval unit and schedule as int outputs, plus a count
 * showing whether the setting is complete. One batch reads the three system properties into output
 * variables and tracks how many rows they returned. The method then exposes the three values only
 * when all three were found. Every variable has Output direction, so Input is an empty struct.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Security issue is addressed.")]
    public partial class ReportingSyncFrequencyGet : GatewayStoredProcedure<ReportingSyncFrequencyGet, ReportingSyncFrequencyGet.Input, ReportingSyncFrequencyGet.Output, ReportingSyncFrequencyGet.Variables>		
    {
		/// <summary>
		/// ReportingSyncFrequencyGet V1 Stored Procedure
        /// Get the reporting frequency settings from the database.
		/// </summary>
		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, out int interval, out int intervalUnit, out int schedule, out int count)
        {
            // The version check runs before the batch is built or executed.
            CheckVersion(clientVersion);

            // Build the select statement for each property.
            string command = StoredProcedure<ReportingSyncFrequencyGet,Input,Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ReportingSyncFrequencyGet.Output,Variables>.Build(
                BuildGetSystemProperty(SystemPropertyItem.ReportingSyncInterval, Variables.Interval),
                "SET", Variables.Count, "= @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.ReportingSyncIntervalUnit, Variables.IntervalUnit),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildGetSystemProperty(SystemPropertyItem.ReportingSyncSchedule, Variables.Schedule),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
                );
                
            // In the batch built above, Count is reset to @@ROWCOUNT after the first read, then
            // increased by @@ROWCOUNT after the second and third reads. The result is the sum of
            // the row counts of the three property reads; for example, 1 + 1 + 1 gives 3.
            using (SqlCommand cmd = StoredProcedure<ReportingSyncFrequencyGet, Input, Output, Variables>.CreateCommand(command))
            {
                // An empty Input is passed because the procedure has no input variables.
                cmd.Parameters.AddRange(StoredProcedure<ReportingSyncFrequencyGet, Input, Output, Variables>.Parameters(new Input()));

				// issue the SQL statement and stream records back to the client
				SqlContext.Pipe.ExecuteAndSend(cmd);
                
                // The count is assigned before the ref call because C# requires that, and output
                // values are readable only after ExecuteAndSend.
                count = 0;
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);

                // All three values default to 0 and stay 0 unless the count shows a full set.
                interval = 0;
                intervalUnit = 0;
                schedule = 0;
                // Values are read only for a full set. With count 3, all three values are read.
                // With count 2, for example when the schedule row is missing, nothing is read: the
                // caller gets zeros and a count of 2.
                if (count == 3)
                {
                    SqlHelper.GetValue<int>(cmd, Variables.Interval, ref interval);
                    SqlHelper.GetValue<int>(cmd, Variables.IntervalUnit, ref intervalUnit);
                    SqlHelper.GetValue<int>(cmd, Variables.Schedule, ref schedule);
                    // After a complete read, count is reported to the caller as 1 rather than 3.
                    count = 1;
                }
            }
        }
		
		/// <summary>
		/// ReportingSyncFrequencyGet V1 Stored Procedure Output parameters
		/// </summary>
		public struct Output
		{			
			[Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.Interval, SqlDbType.Int)]
			public int Interval;
            
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.IntervalUnit, SqlDbType.Int)]
            public int IntervalUnit;

            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.Schedule, SqlDbType.Int)]
            public int Schedule;

            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
		}
		
		/// <summary>
		/// ReportingSyncFrequencyGet V1 Stored Procedure Variables
		/// </summary>
		public enum Variables : int
		{
            /// <summary>
            /// Ordinals follow declaration order: Interval 0, IntervalUnit 1, Schedule 2 and Count
            /// 3. The Output mappings above depend on these casts.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
			Interval,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            IntervalUnit,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            Schedule,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            Count
		}
	    /// <summary>
	    /// This struct has no fields but must exist to fill the Input type argument of the base
	    /// class.
	    /// </summary>
	    public struct Input { }
	}	
}
