/*
 * Reads the alert processing interval and its unit from system properties, and returns them only
 * when both are found. The statement chains two property reads, each followed by a SET that adds
 * that read's @@ROWCOUNT to Count. Count therefore ends as the number of reads that returned a
 * row, and the C# code turns that total into 1 or 0.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AlertProcessingIntervalGet : GatewayStoredProcedure<AlertProcessingIntervalGet, AlertProcessingIntervalGet.Input, AlertProcessingIntervalGet.Output, AlertProcessingIntervalGet.Variables>
    {
        public struct Output
        {
            /// <summary>
            /// Input has no mapped fields, so the output indices start at 0.
            /// </summary>
            [OutputMapping(0, SqlDbType.Int)]
            public int Interval;
            [OutputMapping(1, SqlDbType.Int)]
            public int IntervalUnit;
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Interval,
            [Variable(Direction.Output)]
            IntervalUnit,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out int interval, out int intervalUnit, out int count)
        {
            CheckVersion(clientVersion);
            // Count must be set right after each property read, before any other statement changes
            // @@ROWCOUNT. The second SET adds to the first total instead of replacing it.
            string statement = Build(
                GatewayStoredProcedure<AlertProcessingIntervalGet, AlertProcessingIntervalGet.Input, AlertProcessingIntervalGet.Output, AlertProcessingIntervalGet.Variables>.BuildGetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.AlertProcessingInterval, Variables.Interval),
                "SET", Variables.Count, "= @@ROWCOUNT",
                GatewayStoredProcedure<AlertProcessingIntervalGet, AlertProcessingIntervalGet.Input, AlertProcessingIntervalGet.Output, AlertProcessingIntervalGet.Variables>.BuildGetSystemProperty(GatewayDatabase.Tables.SystemPropertyItem.AlertProcessingIntervalUnit, Variables.IntervalUnit),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
                );
            using (SqlCommand cmd = CreateCommand(statement))
            {
                cmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                count = 0;
                interval = 0;
                intervalUnit = 0;
                // For example, if the interval row exists but the unit row does not, Count reads 1
                // and the check below fails. The caller then gets interval 0, unit 0 and count 0.
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
                // Interval and unit are read back only when both are present; otherwise both stay
                // 0 and Count is set to 0.
                if (count == 2)
                {
                    SqlHelper.GetValue<int>(cmd, Variables.Interval, ref interval);
                    SqlHelper.GetValue<int>(cmd, Variables.IntervalUnit, ref intervalUnit);
                    // The raw total of 2 is reported as 1, so callers see 1 for a complete
                    // setting.
                    count = 1;
                }
                else
                {
                    count = 0;
                }
            }
        }
        /// <summary>
        /// Input is empty because the only argument is the client version. It is still the base
        /// class's type argument and is passed empty to Parameters.
        /// </summary>
        public struct Input { }
    }
}
