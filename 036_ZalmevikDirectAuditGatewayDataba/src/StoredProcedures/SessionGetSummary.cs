/*
 * Reads the zone, user, machine and start time of one recorded session from an audit store
 * database and returns them as the output parameters of a SQL CLR stored procedure. The client
 * version is checked first, then the caller's right to read the session, and only then is one
 * SELECT built that assigns Session columns to output variables for the row whose SessionId
 * matches. The Input and Output structs are tied to the Variables enum through mapping attributes
 * and describe the query's parameters. After the query runs, each output variable is copied back
 * into the matching out argument.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class SessionGetSummary : GatewayStoredProcedure<SessionGetSummary, SessionGetSummary.Input, SessionGetSummary.Output, SessionGetSummary.Variables>
    {
        /// <summary>
        /// Names the SQL variables of the built query; each attribute marks a variable as passed in
        /// or read back, and the Input and Output mappings refer to members by their enum value.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
            [Variable(Direction.Output)]
            Zone,
            [Variable(Direction.Output)]
            User,
            [Variable(Direction.Output)]
            Machine,
            [Variable(Direction.Output)]
            StartTime
        }

        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(
                Guid sessionId,
                int auditDatabaseId
                )
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Zone, System.Data.SqlDbType.UniqueIdentifier)]
            public Guid Zone;
            /// <summary>
            /// The 255 + 256 = 511 character size matches the MaxSize facet of the user out
            /// parameter; keep the two in step when changing either.
            /// </summary>
            [OutputMapping((int)Variables.User, System.Data.SqlDbType.NVarChar, 255 + 256)]
            public string User;
            [OutputMapping((int)Variables.Machine, System.Data.SqlDbType.NVarChar, 255)]
            public string Machine;
            [OutputMapping((int)Variables.StartTime, System.Data.SqlDbType.DateTime)]
            public DateTime StartTime;
        }

        /// <summary>
        /// Get session summary information of the specified session.
        /// </summary>
        /// <param name="clientVersion">Version of the invoking entensions.</param>
        /// <param name="sessionId">Id of the specfied session.</param>
        /// <param name="auditDatabaseId">Id of the audit store database in which this session is saved.</param>
        /// <param name="zone">[out]Zone id of the specified session.</param>
        /// <param name="user">[out]User account of the specified session.</param>
        /// <param name="machine">[out]Machine name of the specified session.</param>
        /// <param name="startTime">[out]Start time of the specified session.</param>
        [SqlProcedure(Name = "SessionGetSummary")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditDatabaseId,
            [SqlFacet(Precision = 38, Scale = 0, IsNullable = false), SqlParameter(Direction = ParameterDirection.Output)] out Guid zone,
            [SqlFacet(MaxSize = 255 + 256, IsNullable = false), SqlParameter(Direction = ParameterDirection.Output)] out string user,
            [SqlFacet(MaxSize = 255, IsNullable = false), SqlParameter(Direction = ParameterDirection.Output)] out string machine,
            out DateTime startTime
            )
        {
            // The version check runs first, then the read check for this session in this audit
            // store; RaiseUnauthorizedException is reached only when CanReadAuditTrail returns
            // false.
            CheckVersion(clientVersion);
            if (CanReadAuditTrail(sessionId, auditDatabaseId) == false)
            {
                RaiseUnauthorizedException("You have no permission to read this session");
            }

            // C# requires every out argument to be assigned before a normal return, including the
            // return through the catch block, so defaults are set before the query and stay in
            // place unless GetValue overwrites them.
            zone = Guid.Empty;
            user = string.Empty;
            machine = string.Empty;
            startTime = DateTime.MinValue;

            var cmdText = string.Empty;
            // The tokens are joined in order into one SELECT that assigns Session.Zone, UserName,
            // MachineName and StartTime to the output variables, reading the Session row whose
            // SessionId equals the SessionId variable; a comma follows every assignment except the
            // last.
            cmdText = Build(
                Constants.Keywords.Select,
                Variables.Zone, Constants.Keywords.Equals, Session.Zone, Constants.Keywords.Comma,
                Variables.User, Constants.Keywords.Equals, Session.UserName, Constants.Keywords.Comma,
                Variables.Machine, Constants.Keywords.Equals, Session.MachineName, Constants.Keywords.Comma,
                Variables.StartTime, Constants.Keywords.Equals, Session.StartTime,
                Constants.Keywords.From, typeof(Session),
                Constants.Keywords.Where, Session.SessionId, Constants.Keywords.Equals, Variables.SessionId);

            try
            {
                // The connection goes to the audit store selected by auditDatabaseId, not the
                // database the procedure runs in; the connection and the command are disposed when
                // their using blocks end.
                string auditStroeConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (var auditStoreConnection = new SqlConnection(auditStroeConnectionString))
                {
                    auditStoreConnection.Open();
                    using (var command = CreateCommand(auditStoreConnection, cmdText))
                    {
                        // Parameters builds the SQL parameters from the Input struct through its
                        // InputMapping attributes, which binds SessionId to the variable used in
                        // the WHERE clause.
                        command.Parameters.AddRange(
                            Parameters(
                            new Input(sessionId, auditDatabaseId)
                            ));
                        // ExecuteNonQuery is enough here because the results come back in output
                        // variables rather than as rows.
                        command.ExecuteNonQuery();

                        // Each output variable is read from the executed command into its out
                        // argument, in enum order.
                        SqlHelper.GetValue(command, Variables.Zone, ref zone);
                        SqlHelper.GetValue(command, Variables.User, ref user);
                        SqlHelper.GetValue(command, Variables.Machine, ref machine);
                        SqlHelper.GetValue(command, Variables.StartTime, ref startTime);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only a SqlException is passed to RaiseError; any other exception leaves the
                // method unchanged.
                RaiseError(ex);
            }
        }
    }
}
