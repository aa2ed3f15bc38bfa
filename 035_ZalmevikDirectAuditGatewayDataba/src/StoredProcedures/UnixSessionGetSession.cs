/*
 * Returns the descriptive record of one Unix session from the audit store database the caller
 * names, plus an optional comment: host, principal, user names, terminal, client, state and start
 * and end times. The client version is checked first, then replay permission. After that the query
 * text is built, a connection is opened, and the query runs with the session id bound through the
 * parameter named in Variables. The Output struct mirrors the select list column for column, and
 * SQL exceptions are handed to RaiseError.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetSession : GatewayStoredProcedure<UnixSessionGetSession, UnixSessionGetSession.Input, UnixSessionGetSession.Output, UnixSessionGetSession.Variables>
    {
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
        /// The ColumnMapping indices skip 5, 6 and 12 of USession. Even so, the sixteen fields
        /// match the sixteen selected columns one for one and in the same order. A new column
        /// therefore has to be added at the same position in both the List call and this struct.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof (USession), 0)]
            public Guid Zone;
            [ColumnMapping(typeof (USession), 1)]
            public String MachineName;
            [ColumnMapping(typeof (USession), 2)]
            public Int64 MachineAddress;
            [ColumnMapping(typeof (USession), 3)]
            public String MachinePrincipal;
            [ColumnMapping(typeof (USession), 4)]
            public Guid Session_Id;
            [ColumnMapping(typeof (USession), 7)]
            public DateTime StartTime;
            [ColumnMapping(typeof (USession), 8)]
            public String UserName;
            [ColumnMapping(typeof (USession), 9)]
            public String UnixName;
            [ColumnMapping(typeof (USession), 10)]
            public String DisplayName;
            [ColumnMapping(typeof (USession), 11)]
            public bool IsAdUser;
            [ColumnMapping(typeof (USession), 13)]
            public String Tty;
            [ColumnMapping(typeof (USession), 14)]
            public String ClientName;
            [ColumnMapping(typeof (USession), 15)]
            public Int64 ClientAddress;
            /// <summary>
            /// State comes back as a plain int here, while UnixSessionGetLastStatus returns it as
            /// SessionStatus.
            /// </summary>
            [ColumnMapping(typeof (USession), 16)]
            public int State;
            [ColumnMapping(typeof (USession), 17)]
            public DateTime EndTime;
            [ColumnMapping(typeof (USession), 18)]
            public String Comment;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user"), SqlProcedure(Name = "UnixSessionGetSession")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            // This is the same replay check that the frame search uses, not the read check in
            // UnixSessionGetLastStatus.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            // Select
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                // The LEFT JOIN keeps the session row even when it has no SessionDetail row, and
                // in that case Comment comes back NULL. The comment is aliased to the
                // USession.Comment name, so the result column carries that name rather than the
                // SessionDetail one. TOP(1) limits the result to one row even if the join finds
                // several detail rows for the session.
                string text = Build("SELECT TOP(1)",
                    List(Session.Zone, Session.MachineName, Session.MachineAddress, Session.MachinePrincipal,
                         Session.SessionId, Session.StartTime, Session.UserName, Session.UnixName,
                         Session.DisplayName, Session.IsAdUser, Session.Tty, Session.ClientName,
                         Session.ClientAddress, Session.State, Session.EndTime,
                         ToSql(SessionDetail.Comment, "AS", USession.Comment.ToString())),
                    "FROM", typeof (Session), "WITH (NOLOCK)",
                    "LEFT JOIN", typeof (SessionDetail), "WITH (NOLOCK)", 
                    "ON", Session.SessionId, "=", SessionDetail.SessionId,
                    "WHERE", Session.SessionId, "=", Variables.Session_Id);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, text))
                    {
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
