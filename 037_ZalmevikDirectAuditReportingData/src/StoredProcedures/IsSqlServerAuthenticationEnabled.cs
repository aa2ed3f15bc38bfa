/*
 * Reports whether the SQL Server instance accepts SQL Server logins by bitwise-negating
 * SERVERPROPERTY('IsIntegratedSecurityOnly'). The procedure first checks the client version. It
 * then builds the query text around the Result variable and creates a command from it. Parameters
 * come from an empty Input, and the command runs through the SqlContext pipe. Last, the Result
 * output is copied from the command into the out parameter. For example, integrated-only security
 * gives 1, and ~1 yields 0, so the result is false; mixed mode gives 0, which becomes true.
 */
using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    /// <summary>
    /// IsSqlServerAuthenticationEnabled
    /// </summary>
    public partial class IsSqlServerAuthenticationEnabled : ReportingStoredProcedure<IsSqlServerAuthenticationEnabled, IsSqlServerAuthenticationEnabled.Input, IsSqlServerAuthenticationEnabled.Output, IsSqlServerAuthenticationEnabled.Variables>
    {
        /// <summary>
        /// Empty because the query needs no inputs; default(Input) still feeds the shared parameter
        /// builder.
        /// </summary>
        public struct Input { }
        /// <summary>
        /// StoredProcedure
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="result">Result</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            // Runs before any query is built or executed, so a version check happens first.
            CheckVersion(clientVersion);

            // Build the query
            string query = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<IsSqlServerAuthenticationEnabled, Input, Output, Variables>.Build(
                "SELECT", Variables.Result, "= ~CAST( SERVERPROPERTY('IsIntegratedSecurityOnly') AS BIT)"
            );

            // Execute the query
            using (var cmd = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<IsSqlServerAuthenticationEnabled, Input, Output, Variables>.CreateCommand(query))
            {
                // Add the input parameters
                cmd.Parameters.AddRange(Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<IsSqlServerAuthenticationEnabled, Input, Output, Variables>.Parameters(default(Input)));

                // The output value only exists after execution, so the copy into result below must
                // follow this call.
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmd);

                // Declare the variables
                result = default(bool);

                // Copy the output variables
                SqlHelper.GetValue(cmd, Variables.Result, ref result);
            }
        }

        /// <summary>
        /// Output
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Result
            /// </summary>
            [OutputMapping(0, SqlDbType.Bit)]
            public bool Result;
        }

        /// <summary>
        /// Variables
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Result
            /// </summary>
            [Variable(Direction.Output)]
            Result,
        }
    }
}
