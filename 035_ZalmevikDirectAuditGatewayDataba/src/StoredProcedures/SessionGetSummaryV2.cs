using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Transactions;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// A stored procedure to retrieve the session time and user/machine involved
    /// </summary>
    public class SessionGetSummaryV2 : GatewayStoredProcedure<SessionGetSummaryV2, SessionGetSummaryV2.Input, SessionGetSummaryV2.Output, SessionGetSummaryV2.Variables>
    {
        /// <summary>
        /// One single instance
        /// </summary>
        /// <param name="clientVersion">Version of the calling component (must match DatabaseConstants.GatewayVersion)</param>
        /// <param name="sessionId">Session ID</param>
        /// <param name="auditDatabaseId">Audit target database ID</param>
        /// <param name="zone">Zone</param>
        /// <param name="user">User</param>
        /// <param name="machine">Machine or server name, whichever applicable</param>
        /// <param name="startTime">Session start time</param>
        /// <param name="sessionType">Type of session (terminal, desktop, database, etc)</param>
        [SqlProcedure(Name = "SessionGetSummaryV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, out Guid zone, out string user, out string machine, out DateTime startTime, out byte sessionType)
        {
            // Check the client version against assembly version
            CheckVersion(clientVersion);

            // Check whether the current user can read from the audit store database
            if (!CanReadAuditTrail(sessionId, auditDatabaseId)) RaiseUnauthorizedException("You have no permission to read this session");

            // Set the output value defaults
            zone = Guid.Empty;
            // The out parameters must be definitely assigned on every path, including the one
            // where RaiseError handles a SqlException, so the defaults come before the try.
            // GetValue takes each output by ref, so any output it leaves untouched keeps the value
            // given here.
            user = String.Empty;
            machine = String.Empty;
            startTime = DateTime.MinValue;
            // Unlike the other defaults, the session type default is the nonzero value 2, not the
            // zero value of its type. It is what the caller receives if the session type is not
            // read back below.
            sessionType = 2;

            // Build a T-SQL statement: SELECT Zone, UserName, MachineName, StartTime, SessionType
            // FROM Session WHERE SessionId = @SessionId
            string commandText = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<SessionGetSummaryV2, Input, Output, Variables>.Build(new object[] {
                // Read variables
                "SELECT", Variables.Zone, "=", Session.Zone, ",", Variables.User, "=", Session.UserName, ",", Variables.Machine, "=", Session.MachineName, ",", 
                Variables.StartTime, "=", Session.StartTime, ",", Variables.SessionType, "=", Session.SessionType,
                // Input values
                "FROM", typeof(Session), "WHERE", Session.SessionId, "=", Variables.SessionId
            }
            );

            // Build connection string based on auditDatabaseId to database
            try
            {
                // The connection string is looked up inside the try. A SqlException while
                // resolving it, opening the connection or running the statement is handed to
                // RaiseError, and other exceptions propagate.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                // Get database connection
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    // Open database connection
                    connection.Open();

                    // Create command based on database connection
                    using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<SessionGetSummaryV2, Input, Output, Variables>.CreateCommand(connection, commandText))
                    {
                        // Input takes the session id first, matching InputMapping 0 for SessionId
                        // and 1 for AuditDatabaseId in this procedure.
                        command.Parameters.AddRange(Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<SessionGetSummaryV2, Input, Output, Variables>.Parameters(new Input(
                            sessionId, auditDatabaseId
                            )
                        ));

                        // Execute
                        command.ExecuteNonQuery();

                        // Get back output values
                        SqlHelper.GetValue<Guid>(command, Variables.Zone, ref zone);
                        // The assigning SELECT returns no rows, so every value arrives only as an
                        // output parameter, read by its Variables name after ExecuteNonQuery.
                        SqlHelper.GetValue<string>(command, Variables.User, ref user);
                        SqlHelper.GetValue<string>(command, Variables.Machine, ref machine);
                        SqlHelper.GetValue<DateTime>(command, Variables.StartTime, ref startTime);
                        // The session type is read as a byte to match the TinyInt mapping at
                        // position 6, which holds only 0 to 255.
                        SqlHelper.GetValue<byte>(command, Variables.SessionType, ref sessionType);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Contains input parameter and values.
        /// This is required as SqlClr attributes don't inherit
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session Id
            /// </summary>
            [InputMapping(0)]
            public Guid SessionId;
            /// <summary>
            /// Audit database Id
            /// </summary>
            [InputMapping(1)]
            public int AuditDatabaseId;

            /// <summary>
            /// Constructs the input parameters
            /// </summary>
            /// <param name="sessionId">Session</param>
            /// <param name="auditDatabaseId">Audit database Id</param>
            public Input(Guid sessionId, int auditDatabaseId)
            {
                // The InputMapping positions, not the order of these assignments, determine the
                // parameter order.
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Contains output parameter and values.
        /// This is required as SqlClr attributes don't inherit
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Zone Id
            /// </summary>
            [OutputMapping(2, SqlDbType.UniqueIdentifier)]
            public Guid Zone;
            /// <summary>
            /// User
            /// </summary>
            [OutputMapping(3, SqlDbType.NVarChar, 511)]
            public string User;
            /// <summary>
            /// Machine or server name
            /// </summary>
            [OutputMapping(4, SqlDbType.NVarChar, 255)]
            public string Machine;
            /// <summary>
            /// Start time
            /// </summary>
            [OutputMapping(5, SqlDbType.DateTime)]
            public DateTime StartTime;
            /// <summary>
            /// Type of session
            /// </summary>
            [OutputMapping(6, SqlDbType.TinyInt)]
            public SessionType SessionType;
        }

        /// <summary>
        /// Contains parameter and variable names.
        /// This is required as SqlClr attributes don't inherit
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// sessionId for read
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,
            /// <summary>
            /// auditDatabaseId for read
            /// </summary>
            [Variable(Direction.Input)]
            AuditDatabaseId,
            /// <summary>
            /// Zone for read
            /// </summary>
            [Variable(Direction.Output)]
            Zone,
            /// <summary>
            /// User for read
            /// </summary>
            [Variable(Direction.Output)]
            User,
            /// <summary>
            /// Machine for read
            /// </summary>
            [Variable(Direction.Output)]
            Machine,
            /// <summary>
            /// StartTime for read
            /// </summary>
            [Variable(Direction.Output)]
            StartTime,
            /// <summary>
            /// Type of session
            /// </summary>
            [Variable(Direction.Output)]
            SessionType,
        }
    }
}
