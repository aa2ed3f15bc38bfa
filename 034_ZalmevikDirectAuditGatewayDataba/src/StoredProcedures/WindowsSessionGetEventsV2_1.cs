/*
 * Returns all WashEvent columns for one Windows session, plus the desktop name and role joined
 * from DesktopInfo, ordered by sequence number. After the version and replay-permission checks, it
 * builds the query and opens a connection to the audit store chosen by the audit database id. It
 * then binds the Input values and executes. WindowsSessionGetEventsWithTimestamp uses this class's
 * Output struct as its own row shape, so any change to Output here also changes that procedure's
 * results.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    #region Stored Procedure
    public class WindowsSessionGetEventsV2_1 : GatewayStoredProcedure<WindowsSessionGetEventsV2_1,
                                                        WindowsSessionGetEventsV2_1.Input,
                                                        WindowsSessionGetEventsV2_1.Output,
                                                        WindowsSessionGetEventsV2_1.Variables>
    {
        /// <summary>
        /// The procedure is registered under this name. Replay permission is checked for this
        /// session on this audit database before any SQL is built.
        /// </summary>
        [SqlProcedure(Name="WindowsSessionGetEventsV2_1")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            string sql = Build(new object[]
                {
                    // Get events for the session ordered by the SequenceNumber
                    "SELECT", AllColumns,
                    ",[DesktopInfo].[DesktopName],[DesktopInfo].[RoleUsed]",
                    "FROM",typeof(WashEvent),
                    "LEFT OUTER JOIN ",typeof(DesktopInfo), "WITH (NOLOCK)",
                    "ON [WashEvent].[DesktopGuid] = [DesktopInfo].[DesktopGuid]",
                    "WHERE",
                    "[WashEvent].[SessionId]","=",Variables.SessionId,
                    "ORDER BY", "[WashEvent].[SequenceNumber]"
                });

            try
            {
                string connStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                // The using blocks dispose the connection and the command even if Execute throws.
                // A SqlException is then passed to RaiseError.
                using (SqlConnection connection = new SqlConnection(connStr))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, sql))
                    {
                        // Prepare the input parameter
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId,auditDatabaseId)));

                        Execute(cmd);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                RaiseError(sqlEx);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }

        }

        /// <summary>
        /// Fields follow the result columns in order: WashEvent columns 1 to 15, then DesktopInfo
        /// columns 2 and 3. IsAudit is nullable here, so a NULL in that column can be represented.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(WashEvent), 1)]
            public Guid SessionId;

            [ColumnMapping(typeof(WashEvent), 2)]
            public int SequenceNumber;

            [ColumnMapping(typeof(WashEvent), 3)]
            public long SystemTime;

            [ColumnMapping(typeof(WashEvent), 4)]
            public long TimeStamp;

            [ColumnMapping(typeof(WashEvent), 5)]
            public WashEventType Event;

            [ColumnMapping(typeof(WashEvent), 6)]
            public Int32 Pid;

            [ColumnMapping(typeof(WashEvent), 7)]
            public Int64 WindowId;

            [ColumnMapping(typeof(WashEvent), 8)]
            public string Module;

            [ColumnMapping(typeof(WashEvent), 9)]
            public string Text;

            [ColumnMapping(typeof(WashEvent), 10)]
            public int X;

            [ColumnMapping(typeof(WashEvent), 11)]
            public int Y;

            [ColumnMapping(typeof(WashEvent), 12)]
            public int Width;

            [ColumnMapping(typeof(WashEvent), 13)]
            public int Height;

            [ColumnMapping(typeof(WashEvent), 14)]
            public Guid DesktopGuid;

            [ColumnMapping(typeof(WashEvent), 15)]
            public Nullable<bool> IsAudit;

            [ColumnMapping(typeof(DesktopInfo), 2)]
            public string DesktopName;

            [ColumnMapping(typeof(DesktopInfo), 3)]
            public string RoleUsed;
        }

        /// <summary>
        /// The member order matches InputMapping indexes 0 and 1 in Input. Only SessionId is
        /// referenced by the query text.
        /// </summary>
        public enum Variables
        {
            [VariableAttribute(Direction.Input)]
            SessionId,

            [VariableAttribute(Direction.Input)]
            AuditDatabaseId

        }
    }
    #endregion

}
