/*
 * Returns the header of one Unix session (user, machine, start and end time) from the Session
 * table of an audit store database, through output parameters rather than a result set. After
 * CheckVersion and the CanReplayAuditTrail check, the procedure presets its out arguments. It then
 * runs one SELECT that assigns columns into SQL output parameters, and copies each value back into
 * its out argument through SqlHelper.GetValue.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System;
using System.Data.SqlTypes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{

    public class UnixSessionGetHeader : GatewayStoredProcedure<UnixSessionGetHeader, UnixSessionGetHeader.Input, UnixSessionGetHeader.Output, UnixSessionGetHeader.Variables>
    {
        /// <summary>
        /// The two input members name the parameters, and the four output members are the keys
        /// GetValue uses to read values back after execution.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Output)]
            User,
            [Variable(Direction.Output)]
            Machine,
            [Variable(Direction.Output)]
            StartTime,
            [Variable(Direction.Output)]
            EndTime
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Sizes and types match the output parameters declared on the command below; EndTime is
        /// nullable, matching the nullable endTime argument.
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.NVarChar, 255)]
            public string User;
            [OutputMapping(3, System.Data.SqlDbType.NVarChar, 255)]
            public string Machine;
            [OutputMapping(4, System.Data.SqlDbType.DateTime)]
            public DateTime StartTime;
            [OutputMapping(5, System.Data.SqlDbType.DateTime)]
            public DateTime? EndTime;
        }

        /// <summary>
        /// endTime is a SqlDateTime marked IsNullable, so SQL NULL can be handed back to the
        /// caller.
        /// </summary>
        [SqlProcedure(Name = "UnixSessionGetHeader")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, out string username, out string machineName, out DateTime startTime, [SqlFacet(IsNullable = true)] out SqlDateTime endTime)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            // C# requires every out argument to be assigned on every exit path, including the one
            // where the catch only calls RaiseError.
            username = String.Empty;
            machineName = String.Empty;
            startTime = DateTime.MinValue;
            endTime = SqlDateTime.Null;           
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                // For Summary Database: SessionId of Session table and Command table are different
                var srCol = $" [{nameof(Tables.Session)}].[{nameof(Tables.Session.SessionId)}] ";
                // Below is using explicit db column query instead of @OutputsPlaceholder because ExecuteReader can not
                // fully support SQL server local variable.
                var getFirstCommand = $" SET  @{nameof(Output.EndTime)}  = ((0)) "
                        + $" SELECT  @{nameof(Output.User)}  =  [{nameof(Tables.Session)}].[UserName] "
                        + $" ,  @{nameof(Output.Machine)}  =  [{nameof(Tables.Session)}].[MachineName] "
                        + $" ,  @{nameof(Output.StartTime)}  =  [{nameof(Tables.Session)}].[StartTime] "
                        + $" ,  @{nameof(Output.EndTime)}  =  [{nameof(Tables.Session)}].[EndTime] "
                        + $" FROM  [{nameof(Tables.Session)}]  WITH (NOLOCK) "
                        + $" WHERE  {srCol}  =  @SessionId ";
                // In the query, the SET runs before the SELECT. If no Session row matches, the
                // SELECT assigns nothing and @EndTime keeps the SET value. If several rows match,
                // each variable ends with a value from one of them.
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, getFirstCommand))
                    {
                        // NVarChar output parameters need an explicit size; 255 matches the
                        // OutputMapping attributes.
                        command.Parameters.AddRange(new SqlParameter[] {
                        InputParameter($"@{nameof(Input.SessionId)}", typeof(Guid), sessionId),
                        InputParameter($"@{nameof(Input.AuditDatabaseId)}", typeof(int), auditDatabaseId),
                        OutputParameter($"@{nameof(Output.User)}", System.Data.SqlDbType.NVarChar, 255),
                        OutputParameter($"@{nameof(Output.Machine)}", System.Data.SqlDbType.NVarChar, 255),
                        OutputParameter($"@{nameof(Output.StartTime)}", System.Data.SqlDbType.DateTime, 0),
                        OutputParameter($"@{nameof(Output.EndTime)}", System.Data.SqlDbType.DateTime, 0)
                    });

                        // No result set is read. Output parameter values are available only after
                        // execution completes, so the GetValue calls must come after this line.
                        command.ExecuteNonQuery();

                        SqlHelper.GetValue(command, Variables.User, ref username);
                        SqlHelper.GetValue(command, Variables.Machine, ref machineName);
                        SqlHelper.GetValue(command, Variables.StartTime, ref startTime);
                        SqlHelper.GetValue(command, Variables.EndTime, ref endTime);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
