/*
 * Holds four stored procedures, callable only by collector, that each update or read the Session
 * row selected by SessionId. Each passes the caller's client version to CheckVersion before
 * building its query. Values travel as SqlParameters, while SessionState values are written into
 * the SQL text as numbers. The updates take ROWLOCK. The terminate and user-name updates also set
 * Signature to NULL, and the user-name update stores a recomputed thumbprint. Every command runs
 * through SqlContext.Pipe.ExecuteAndSend, so any rows go straight to the client.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;


namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Marks a Unix session as terminated and records its end time, but only when the session,
    /// machine principal and tty all match.
    /// </summary>
    public class UnixSessionSetTerminated : AuditDatabaseStoredProcedure<UnixSessionSetTerminated, UnixSessionSetTerminated.Input, UnixSessionSetTerminated.Output, UnixSessionSetTerminated.Variables>
    {
        public struct Output { }
        /// <summary>
        /// The InputMapping indexes 0 to 3 follow the order of the stored procedure parameters
        /// after clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public System.Guid SessionId;
            [InputMapping(1)]
            public string MachinePrincipal;
            [InputMapping(2)]
            public string Tty;
            [InputMapping(3)]
            public DateTime EndTime;

            public Input(System.Guid sessionId, string machinePrincipal, string tty, DateTime endTime)
            {
                SessionId = sessionId;
                MachinePrincipal = machinePrincipal;
                Tty = tty;
                EndTime = endTime;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            MachinePrincipal,
            [Variable(Direction.Input)]
            Tty,
            [Variable(Direction.Input)]
            EndTime
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, System.Guid sessionId, string machinePrincipal, string tty, DateTime endTime)
        {
            CheckVersion(clientVersion);

            // ToString("D") writes each SessionState as its numeric value, so the text reads State
            // = n. Only sessions still InProgress or Disconnected change, so a repeated call for a
            // session that is already terminated updates no row. A row whose Tty is '<Unknown>' is
            // never matched, even when @Tty holds that same text.
            string query =
              " UPDATE "
            + "   [Session]"
            + " WITH (ROWLOCK)"
            + " SET "
            + "   [Session].[State] = " + SessionState.Terminated.ToString("D")
            + ",  [Session].[EndTime] = @EndTime"
            + ",  [Session].[Signature] = NULL "
            + " WHERE "
            + "   [Session].[SessionId] = @SessionId"
            + "  AND  [Session].[State] IN ("
            + SessionState.InProgress.ToString("D") + ", "
            + SessionState.Disconnected.ToString("D") + ") "
            + "  AND  [Session].[MachinePrincipal] = @MachinePrincipal"
            + "  AND  [Session].[Tty] = @Tty"
            + "  AND  [Session].[Tty] <> '<Unknown>' "
            + @" ";

            using (SqlCommand command = CreateCommand(query))
            {
                command.Parameters.AddRange(new SqlParameter[]
				{
					InputParameter("@SessionId", typeof(Guid), sessionId),
					InputParameter("@MachinePrincipal", typeof(string), machinePrincipal),
                    InputParameter("@Tty", typeof(string), tty),
					InputParameter("@EndTime", typeof(DateTime), endTime)
				});

                // No match is not an error here; the UPDATE simply affects zero rows and sends no
                // result set.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }


    /// <summary>
    /// Replaces the user name of one session, selected only by SessionId, and rewrites its
    /// thumbprint in the same statement.
    /// </summary>
    public class UnixSessionSetUserName : AuditDatabaseStoredProcedure<UnixSessionSetUserName, UnixSessionSetUserName.Input, UnixSessionSetUserName.Output, UnixSessionSetUserName.Variables>
    {
        public struct Output { }
        public struct Input
        {
            [InputMapping(0)]
            public System.Guid SessionId;
            [InputMapping(1)]
            public string UserName;

            public Input(System.Guid sessionId, string userName)
            {
                SessionId = sessionId;
                UserName = userName;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            UserName
        }


        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, System.Guid sessionId, string userName)
        {
            CheckVersion(clientVersion);

            // The thumbprint is computed before the update from the session id, Session.UserName
            // and the new name. Because it is written in the same UPDATE as the name, the row
            // never holds the new name with the old thumbprint.
            string thumbprint = SessionDataIntegrityHelpers.RecomputeSessionThumbprint(sessionId, Session.UserName, userName);

            string query =
              " UPDATE "
            + "   [Session]"
            + " WITH (ROWLOCK)"
            + " SET "
            + "   [Session].[UserName] = @UserName"
            + ",  [Session].[Thumbprint] = @Thumbprint"
            + ",  [Session].[Signature] = NULL "
            + " WHERE "
            + "   [Session].[SessionId] = @SessionId"
            + @" ";

            using (SqlCommand command = CreateCommand(query))
            {
                command.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(new SqlParameter[]
				    {
					    InputParameter("@SessionId", typeof(Guid), sessionId),
					    InputParameter("@UserName", typeof(string), userName),
                        InputParameter("@Thumbprint", typeof(string), thumbprint),
			        }, 
                    Variables.UserName,
                    511)
                );

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }


    /// <summary>
    /// Sets the DiscardMode flag of one session. Unlike the other two updates, it has no State
    /// condition and leaves Signature and Thumbprint as they are.
    /// </summary>
    public class UnixSessionSetDiscardMode : AuditDatabaseStoredProcedure<UnixSessionSetDiscardMode, UnixSessionSetDiscardMode.Input, UnixSessionSetDiscardMode.Output, UnixSessionSetDiscardMode.Variables>
    {
        public struct Output { }
        public struct Input
        {
            [InputMapping(0)]
            public System.Guid SessionId;
            [InputMapping(1)]
            public bool DiscardMode;

            public Input(System.Guid sessionId, bool discardMode)
            {
                SessionId = sessionId;
                DiscardMode = discardMode;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            DiscardMode
        }


        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, System.Guid sessionId, bool discardMode)
        {
            CheckVersion(clientVersion);

            string query =
              " UPDATE "
            + "   [Session]"
            + " WITH (ROWLOCK)"
            + " SET "
            + "   [Session].[DiscardMode] = @DiscardMode"
            + " WHERE "
            + "   [Session].[SessionId] = @SessionId"
            + @" ";

            using (SqlCommand command = CreateCommand(query))
            {
                command.Parameters.AddRange(new SqlParameter[]
				{
					InputParameter("@SessionId", typeof(Guid), sessionId),
					InputParameter("@DiscardMode", typeof(bool), discardMode)
				});

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }


    public class UnixSessionGetDiscardMode : AuditDatabaseStoredProcedure<UnixSessionGetDiscardMode, UnixSessionGetDiscardMode.Input, UnixSessionGetDiscardMode.Output, UnixSessionGetDiscardMode.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public System.Guid SessionId;

            public Input(System.Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Maps to column index 22 of the Session table type. The field is nullable, so a NULL
            /// column value can be represented.
            /// </summary>
            [ColumnMapping(typeof(Session), 22)]
            public bool? DiscardMode;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId
        }


        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, System.Guid sessionId)
        {
            CheckVersion(clientVersion);

            // NOLOCK reads without taking shared locks, so the value may be uncommitted. An
            // unknown SessionId yields an empty result set rather than an error.
            string query =
              " SELECT "
            + "   [Session].[DiscardMode] "
            + " FROM "
            + "   [Session] WITH(NOLOCK)"
            + " WHERE"
            + " [Session].[SessionId] = @SessionId"
            + @" ";

            using (SqlCommand command = CreateCommand(query))
            {
                command.Parameters.AddRange(new SqlParameter[]
			    {
				    InputParameter("@SessionId", typeof(Guid), sessionId)
			    });

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
