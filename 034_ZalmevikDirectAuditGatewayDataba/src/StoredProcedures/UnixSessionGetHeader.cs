/*
 * Returns a Unix session's user, machine, start time and end time as output parameters, not as a
 * result set. After the version and replay-permission checks, every out value gets a default. The
 * audit database id then gives the store's connection string and type, and the type chooses the
 * session id column. A single SET/SELECT batch assigns the SQL variables. After ExecuteNonQuery,
 * each output parameter is copied back into its out argument.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data.SqlTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetHeader : GatewayStoredProcedure<UnixSessionGetHeader, UnixSessionGetHeader.Input, UnixSessionGetHeader.Output, UnixSessionGetHeader.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] AuditDatabaseId,
            /// <summary>
            /// These four Output variables come back as SQL output parameters, not as columns.
            /// </summary>
            [Variable(Direction.Output)] User,
            [Variable(Direction.Output)] Machine,
            [Variable(Direction.Output)] StartTime,
            [Variable(Direction.Output)] EndTime
        }
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
        public struct Output
        {
            /// <summary>
            /// OutputMapping indices 2 to 5 follow the Variables order after the two inputs. The
            /// NVarChar lengths of 255 and the DateTime types set the parameter shapes.
            /// </summary>
            [OutputMapping(2, SqlDbType.NVarChar, 255)]
            public String User;
            [OutputMapping(3, SqlDbType.NVarChar, 255)]
            public String Machine;
            [OutputMapping(4, SqlDbType.DateTime)]
            public DateTime StartTime;
            /// <summary>
            /// The end time is nullable, because a session can lack one. This matches the
            /// SqlDateTime out argument marked IsNullable below.
            /// </summary>
            [OutputMapping(5, SqlDbType.DateTime)]
            public DateTime? EndTime;
        }

        [SqlProcedure(Name = "UnixSessionGetHeader"), StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
            Guid sessionId, int auditDatabaseId,
            out String username, out String machineName,
            out DateTime startTime, [SqlFacet(IsNullable = true)]out SqlDateTime endTime)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }
            // Every out argument is assigned before the try. A normal return, including one after
            // a caught SqlException, then leaves defined values, and endTime starts as SQL NULL.
            username = String.Empty;
            machineName = String.Empty;
            startTime = DateTime.MinValue;
            endTime = SqlDateTime.Null;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var databaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                // Each known branch overwrites this value. An unknown store type throws a plain
                // Exception that the SqlException handler does not catch.
                Enum sesionIdEnum = USession.Id;
                if (databaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    sesionIdEnum = Session.SessionId;
                }
                else if (databaseType == AuditStoreDatabaseType.Unix)
                {
                    sesionIdEnum = USession.Id;
                }
                else
                {
                    throw new Exception("Unknown Audit Store type");
                }
                // EndTime is set to 0 before the SELECT. If no row matches, a variable-assigning
                // SELECT assigns nothing, so EndTime stays 0. If a row matches, all four variables
                // take that row's values, including a NULL EndTime.
                string query =
                    Build(
                        "SET", Variables.EndTime, "= ((0))",
                        "SELECT",
                        Variables.User, "=", USession.UserName, ",",
                        Variables.Machine, "=", USession.MachineName, ",",
                        Variables.StartTime, "=", USession.StartTime, ",",
                        Variables.EndTime, "=", USession.EndTime,
                        "FROM", typeof(USession), "WITH (NOLOCK)",
                        "WHERE", sesionIdEnum, "=", Variables.SessionId
                    );
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, query))
                    {
                        command.Parameters.AddRange(
                            Parameters(new Input(sessionId, auditDatabaseId))
                        );
                        // ExecuteNonQuery is enough here, because the values come back through
                        // output parameters.
                        command.ExecuteNonQuery();
                        // Each call reads one output parameter from the executed command into the
                        // matching out argument by ref. The order of these calls does not matter.
                        SqlHelper.GetValue(command, Variables.User, ref username);
                        SqlHelper.GetValue(command, Variables.Machine, ref machineName);
                        SqlHelper.GetValue(command, Variables.StartTime, ref startTime);
                        // The end time is read into a SqlDateTime, so a NULL end time can reach
                        // the caller.
                        SqlHelper.GetValue(command, Variables.EndTime, ref endTime);
                    }
                }
            }
            catch (SqlException se)
            {
                RaiseError(se);
            }
        }
    }
}
