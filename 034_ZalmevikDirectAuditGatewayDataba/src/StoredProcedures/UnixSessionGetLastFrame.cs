/*
 * Returns the highest-sequence terminal frame recorded for one session in an audit store. The
 * entry point checks the client version and the caller's replay permission. It then looks up the
 * store's connection string and type, builds a one-row query for that type's table layout, and
 * hands the command to Execute over a new connection. Variables, Input and Output describe the
 * parameters and result columns used for binding. A SqlException from the store goes to
 * RaiseError.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetLastFrame : GatewayStoredProcedure<UnixSessionGetLastFrame, UnixSessionGetLastFrame.Input, UnixSessionGetLastFrame.Output, UnixSessionGetLastFrame.Variables>
    {
        [SqlProcedure(Name = "UnixSessionGetLastFrame")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            // The version and permission checks run before the store's connection string is looked
            // up.
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException(@"You have no permission to replay this Unix session");
            }

            try
            {
                var connectString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var auditType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                var commandContent = string.Empty;
                // TOP(1) with ORDER BY Sequence DESC picks the frame with the largest sequence
                // number; a session with no rows gives an empty result, not an error.
                if (auditType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    commandContent = Build(
                      @"SELECT TOP(1)", List(RawData.CapturedTime, RawData.TimeStamp, RawData.Type, RawData.TerminalData, RawData.Sequence, RawData.ScreenHeight, RawData.ScreenWidth), @"FROM", typeof (RawData), "WITH (NOLOCK)",
                      @"WHERE", RawData.SessionId, "=", Variables.Session_Id,
                      @"ORDER BY", RawData.Sequence, "DESC");
                }
                else if (auditType == AuditStoreDatabaseType.Unix)
                {
                    // TimeStamp is not read from a column here but derived from CapturedTime with
                    // DateTimeToBigInt and aliased [TimeStamp] in the second position, so both
                    // branches return the same columns in the same order.
                    commandContent = Build(
                        @"SELECT TOP(1)", URawData.CapturedTime, ",", DateTimeToBigInt(URawData.CapturedTime), @"AS [TimeStamp],", List(URawData.Type, URawData.TerminalData, URawData.Sequence, URawData.ScreenHeight, URawData.ScreenWidth), @"FROM", typeof (URawData), "WITH (NOLOCK)",
                      @"WHERE", URawData.Session_Id, "=", Variables.Session_Id,
                      @"ORDER BY", URawData.Sequence, "DESC");
                }
                else
                {
                    // This is a plain Exception, not a SqlException, so the catch below does not
                    // handle it.
                    throw new Exception(@"Unknown Audit Store type");
                }

                using (var connection = new SqlConnection(connectString))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, commandContent))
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

        /// <summary>
        /// The InputMapping numbers 0 and 1 in Input match the positions of these members, so keep
        /// them in step when editing.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        public struct Input
        {
            public Input(Guid sessionId, int auditDatabaseId)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
            }

            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;
        }

        /// <summary>
        /// The ColumnMapping numbers refer to RawData columns and do not follow the field order.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(RawData), 3)]
            public DateTime CapturedTime;
            [ColumnMapping(typeof(RawData), 4)]
            public long TimeStamp;
            [ColumnMapping(typeof(RawData), 5)]
            public PacketType Type;
            [ColumnMapping(typeof(RawData), 10)]
            public byte[] Data;
            [ColumnMapping(typeof(RawData), 2)]
            public int Sequence;
            [ColumnMapping(typeof(RawData), 7)]
            public int ScreenHeight;
            [ColumnMapping(typeof(RawData), 6)]
            public int ScreenWidth;
        }
    }
}
