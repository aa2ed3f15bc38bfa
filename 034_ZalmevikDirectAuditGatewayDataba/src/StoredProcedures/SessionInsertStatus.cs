/*
 * SQLCLR stored procedure that records a status for one session in the audit store database chosen
 * by id. It checks the client version and the caller's permission first. It then picks the target
 * procedure name from the store's type and passes the caller's SID as the auditor. It returns that
 * SID and the procedure's @Count output. The nested Input and Output structs and the Variables
 * enum describe the same parameters by position and by name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// SQLCLR stored procedure to insert a session status.
    /// </summary>
    /// 
    /// <remarks>
    /// This stored procedure is usually called by backend when a session being written successfully.
    /// </remarks>
    public class SessionInsertStatus :
        GatewayStoredProcedure<SessionInsertStatus, SessionInsertStatus.Input, SessionInsertStatus.Output,
            SessionInsertStatus.Variables>
    {
        /// <summary>
        /// The stored procedure.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int auditDatabaseId,
            Guid sessionId,
            byte status,
            DateTime time,
            out string auditorSid,
            out int count)
        {
            CheckVersion(clientVersion);

            //
            // Check if current user has permission to add audit trail status
            // 
            if (!CanUpdateAuditTrailStatus(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to update the status of this session");
            }

            // Both out parameters are set before the try block because C# requires them to be
            // assigned before a normal return, which includes the path where the catch block calls
            // RaiseError.
            count = 0;
            // UserSid is read as a binary SID starting at offset 0 and turned into its string
            // form, for example "S-1-5-21-…". The same string is both sent as @AuditorSid and
            // returned to the caller.
            auditorSid = new SecurityIdentifier(UserSid, 0).ToString();
            try
            {
                var auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var auditStoreType = GetAuditStoreDatabaseTypeById(auditDatabaseId);

                string command;
                // WindowsAndUnix stores use "SessionInsertStatus" and Unix stores use
                // "Version1SessionInsertStatus". Any other type throws a plain Exception, which
                // the SqlException handler below does not catch.
                if (auditStoreType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    command = "SessionInsertStatus";
                }
                else if (auditStoreType == AuditStoreDatabaseType.Unix)
                {
                    command = "Version1SessionInsertStatus";
                }
                else
                {
                    throw new Exception("Unknown Audit Store database type");
                }

                using (var connection = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    connection.Open();
                    using (var cmd = CreateCommand(connection, command, true))
                    {
                        cmd.Parameters.Add(new SqlParameter("@SessionId", sessionId));
                        cmd.Parameters.Add(new SqlParameter("@Status", status));
                        cmd.Parameters.Add(new SqlParameter("@Time", time));
                        cmd.Parameters.Add(new SqlParameter("@AuditorSid", auditorSid));

                        // @Count is declared as an Int output parameter, so the audit store
                        // procedure fills it and nothing is sent in.
                        var outputParameter = new SqlParameter("@Count", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Output
                        };
                        cmd.Parameters.Add(outputParameter);
                        cmd.ExecuteNonQuery();

                        // This read must come after ExecuteNonQuery, because ADO.NET fills output
                        // parameters only once the command has run.
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here, so other exceptions from the connection or the
                // type lookup propagate unchanged.
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Input
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Mapping indices 0 to 3 give each field's position; the Output struct continues the
            /// numbering at 4.
            /// </summary>
            [InputMapping(0)]
            public int AuditDatabaseId;

            [InputMapping(1)]
            public Guid SessionId;

            [InputMapping(2)]
            public SessionStatus Status;

            [InputMapping(3)]
            public DateTime Time;

            public Input(int auditDatabaseId, Guid sessionId, SessionStatus status, DateTime time)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Status = status;
                Time = time;
            }
        }

        /// <summary>
        /// Output
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// AuditorSid holds the SID string, so it is mapped as NVarChar with a length of 255.
            /// </summary>
            [OutputMapping(4, SqlDbType.NVarChar, 255)]
            public string AuditorSid;

            [OutputMapping(5, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables
        /// </summary>
        public enum Variables
        {
            [Variable]
            AuditDatabaseId,

            [Variable]
            SessionId,

            [Variable]
            Status,

            [Variable]
            Time,

            [Variable(Direction.Output)]
            AuditorSid,

            [Variable(Direction.Output)]
            Count,
        }
    }
}
