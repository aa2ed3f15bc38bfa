/*
 * Returns the user name, start time and terminal of one Unix session as a result set sent straight
 * to the caller through the SQL pipe. The Output struct ties each returned field to the Session
 * column it comes from through ColumnMapping, and Input carries the single session id.
 */
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionGet : AuditDatabaseStoredProcedure<UnixSessionGet, UnixSessionGet.Input, UnixSessionGet.Output, UnixSessionGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security.Database", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Suppress due to CA302 failure. No fix is needed.")]
        public static void StoredProcedure(
            String clientVersion,
            Guid sessionId)
        {
            CheckVersion(clientVersion);

            // The format string has no placeholders, so String.Format returns the text unchanged.
            // NOLOCK reads without taking shared locks, so uncommitted changes to the row can be
            // seen. An unknown id produces an empty result set rather than an error.
            String sql =
                String.Format(
                        "SELECT " +
                        "  [Session].[UserName] ," +
                        "  [Session].[StartTime] ," +
                        "  [Session].[Tty]" +
                        "   FROM " +
                        " [Session] " +
                        " WITH(NOLOCK) " +
                        " WHERE " +
                        " [Session].[SessionId] " +
                        " = " +
                        " @SessionId ");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new SqlParameter[]{
                        InputParameter("@"+Variables.SessionId, typeof(Guid), sessionId),
                    }
                    );

                // Rows go directly to the client through the pipe; the method itself returns
                // nothing and does not inspect them.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary></summary>
        public struct Input
        {
            /// <summary></summary>
            [InputMapping((Int32)Variables.SessionId)]
            public Guid SessionId;

            /// <summary></summary>
            public Input(
                Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary></summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        public struct Output
        {
            /// <summary></summary>
            [ColumnMapping(typeof(Session), (Int32)Session.UserName)]
            public String UserName;

            /// <summary></summary>
            [ColumnMapping(typeof(Session), (Int32)Session.StartTime)]
            public DateTime StartTime;

            /// <summary></summary>
            [ColumnMapping(typeof(Session), (Int32)Session.Tty)]
            public String Tty;
        }

        /// <summary></summary>
        public enum Variables
        {
            /// <summary></summary>
            [Variable(Direction.Input)]
            SessionId
        }
    }
}
