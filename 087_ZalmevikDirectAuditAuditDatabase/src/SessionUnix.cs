/*
 * Four SQL CLR stored procedures that the collector uses to read and change single rows of the
 * Session table, keyed by SessionId. Each entry point first passes the caller's clientVersion to
 * CheckVersion. It then builds T-SQL text, attaches its arguments as SqlParameters and runs the
 * command through SqlContext.Pipe.ExecuteAndSend, which streams any result or row count straight
 * back to the caller. Beside each entry point, nested Input, Output and Variables types describe
 * the same arguments and columns to the generic AuditDatabaseStoredProcedure base.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Marks a Unix session as terminated and records its end time, but only for a live session
    /// that still belongs to the calling machine and terminal.
    /// </summary>
    public class UnixSessionSetTerminated : AuditDatabaseStoredProcedure<
        UnixSessionSetTerminated,
        UnixSessionSetTerminated.Input,
        UnixSessionSetTerminated.Output,
        UnixSessionSetTerminated.Variables>
    {
        [Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string machinePrincipal,
            string tty, DateTime endTime)
        {
            // The version check runs before any SQL is built, so a rejected client touches
            // nothing.
            CheckVersion(clientVersion);
            // The state codes and the tty placeholder are constants, so they are formatted into
            // the text as literals while caller data goes in as parameters; InvariantCulture and
            // "D" keep the numbers plain digits. The WHERE clause only moves InProgress or
            // Disconnected rows whose MachinePrincipal and Tty match. For example, a session that
            // is already Terminated, or a call that names a different tty, updates zero rows and
            // leaves EndTime unchanged without raising an error. Rows whose Tty is '<Unknown>' are
            // never terminated here.
            string sql = string.Format(CultureInfo.InvariantCulture,
                @" UPDATE " +
                @"  [Session]" +
                @"  WITH (ROWLOCK) " +
                @" SET " +
                @"  [Session].[State]" +
                @"  = {0} , " +
                @"  [Session].[EndTime]" +
                @"  = " +
                @" @EndTime " +
                @" WHERE " +
                @"  [Session].[SessionId]" +
                @"  = " +
                @" @SessionId " +
                @" AND " +
                @"  [Session].[State]" +
                @"  IN (" +
                @"  {1}, {2}" +
                @"  ) " +
                @" AND " +
                @"  [Session].[MachinePrincipal]" +
                @"  = " +
                @" @MachinePrincipal " +
                @" AND " +
                @"  [Session].[Tty]" +
                @"  = " +
                @" @Tty " +
                @" AND " +
                @"  [Session].[Tty]" +
                @"  <> " +
                @" '{3}' ",
                ((int)SessionState.Terminated).ToString("D"),
                ((int)SessionState.InProgress).ToString("D"),
                ((int)SessionState.Disconnected).ToString("D"),
                "<Unknown>");

            using (SqlCommand command = CreateCommand(sql))
            {
                SqlParameter[] inputParameters =
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@MachinePrincipal", typeof(string), machinePrincipal),
                    InputParameter("@Tty", typeof(string), tty),
                    InputParameter("@EndTime", typeof(DateTime), endTime),
                };
                command.Parameters.AddRange(inputParameters);
                // ExecuteAndSend reports the affected-row count back through the pipe, so a caller
                // can tell whether a row matched.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            /// <summary>
            /// Mapping indexes 0 to 3 follow the order of the procedure's parameters after
            /// clientVersion.
            /// </summary>
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public string MachinePrincipal;

            [InputMapping(2)]
            public string Tty;

            [InputMapping(3)]
            public DateTime EndTime;

            public Input(Guid sessionId, string machinePrincipal, string tty, DateTime endTime)
            {
                SessionId = sessionId;
                MachinePrincipal = machinePrincipal;
                Tty = tty;
                EndTime = endTime;
            }
        }

        /// <summary>
        /// Member names mirror the @-parameter names used in the SQL text.
        /// </summary>
        public enum Variables
        {
            [Variable]
            SessionId,

            [Variable]
            MachinePrincipal,

            [Variable]
            Tty,

            [Variable]
            EndTime,
        }


    }

    /// <summary>
    /// Overwrites the UserName of one session, whatever its state.
    /// </summary>
    public class UnixSessionSetUserName : AuditDatabaseStoredProcedure<
        UnixSessionSetUserName,
        UnixSessionSetUserName.Input,
        UnixSessionSetUserName.Output,
        UnixSessionSetUserName.Variables>
    {
        [Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string userName)
        {
            CheckVersion(clientVersion);
            // Only SessionId filters this update, so an unknown id changes no row and is not
            // treated as an error.
            string sql =
                @" UPDATE " +
                @"  [Session]" +
                @"   WITH (ROWLOCK) " +
                @" SET " +
                @"  [Session].[UserName]" +
                @"  = " +
                @" @UserName " +
                @" WHERE " +
                @"  [Session].[SessionId]" +
                @"  = " +
                @" @SessionId ";
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlParameter[] inputParameters =
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId), 
                    InputParameter("@UserName", typeof(string), userName), 
                };

                // Rather than adding the two parameters directly, this passes them to
                // SqlHelper.DefineReferenceTableColumn together with the UserName variable and the
                // length 511, and adds whatever array comes back.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(inputParameters, Variables.UserName, 511));
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public string UserName;

            public Input(Guid sessionId, string userName)
            {
                SessionId = sessionId;
                UserName = userName;
            }
        }

        public enum Variables
        {
            [Variable]
            SessionId,

            [Variable]
            UserName,
        }


    }

    /// <summary>
    /// Sets the DiscardMode flag of one session, matched by SessionId alone.
    /// </summary>
    public class UnixSessionSetDiscardMode : AuditDatabaseStoredProcedure<
        UnixSessionSetDiscardMode,
        UnixSessionSetDiscardMode.Input,
        UnixSessionSetDiscardMode.Output,
        UnixSessionSetDiscardMode.Variables>
    {
        [Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, bool discardMode)
        {
            CheckVersion(clientVersion);
            string sql =
                @" UPDATE " +
                @"  [Session]" +
                @"   WITH (ROWLOCK) " +
                @" SET " +
                @"  [Session].[DiscardMode]" +
                @"  = " +
                @" @DiscardMode " +
                @" WHERE " +
                @"  [Session].[SessionId]" +
                @"  = " +
                @" @SessionId ";
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlParameter[] inputParameters =
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId), 
                    InputParameter("@DiscardMode", typeof(bool), discardMode), 
                };
                // The bool parameter is bound as-is; the update reports zero rows when no session
                // has this id.
                command.Parameters.AddRange(inputParameters);
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public bool DiscardMode;

            public Input(Guid sessionId, bool discardMode)
            {
                SessionId = sessionId;
                DiscardMode = discardMode;
            }
        }

        public enum Variables
        {
            [Variable]
            SessionId,

            [Variable]
            DiscardMode,
        }


    }


    /// <summary>
    /// Reads back the DiscardMode flag that UnixSessionSetDiscardMode stores.
    /// </summary>
    public class UnixSessionGetDiscardMode : AuditDatabaseStoredProcedure<
        UnixSessionGetDiscardMode,
        UnixSessionGetDiscardMode.Input,
        UnixSessionGetDiscardMode.Output,
        UnixSessionGetDiscardMode.Variables>
    {
        [Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            CheckVersion(clientVersion);
            // NOLOCK lets the read proceed without waiting on locks, such as the ROWLOCK taken by
            // the setters, so it may observe uncommitted data.
            string sql =
                @" SELECT " +
                @"  [Session].[DiscardMode]" +
                @"  " +
                @" FROM " +
                @"  [Session]" +
                @" WITH(NOLOCK) " +
                @" WHERE " +
                @"  [Session].[SessionId]" +
                @"  = " +
                @" @SessionId ";
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlParameter[] inputParameters =
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId), 
                };
                command.Parameters.AddRange(inputParameters);
                // The value goes back as a one-column result set, which is empty when no session
                // has this id.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// The field is nullable so that a NULL DiscardMode column can be represented; it maps to
        /// column index 22 of the Session table.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Session), 22)]
            public bool? DiscardMode;
        }

        public enum Variables
        {
            [Variable]
            SessionId,
        }

    }
}
