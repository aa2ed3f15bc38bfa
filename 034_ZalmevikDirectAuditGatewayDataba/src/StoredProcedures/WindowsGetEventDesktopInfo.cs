/*
 * Returns, for one recorded Windows session, each of its events in sequence order, together with
 * the name and role of the desktop each event occurred on. The entry point checks the client
 * version and replay permission. It then builds the query from strings, table types and variable
 * names, and opens a connection to the audit store chosen by the audit database id. Finally it
 * binds the values carried by Input and executes the command. Input, Output and Variables are
 * passed as type arguments to the base class and describe the parameters and result rows.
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
    public class WindowsGetEventDesktopInfo : GatewayStoredProcedure<WindowsGetEventDesktopInfo,
                                                        WindowsGetEventDesktopInfo.Input,
                                                        WindowsGetEventDesktopInfo.Output,
                                                        WindowsGetEventDesktopInfo.Variables>
    {
        /// <summary>
        /// The Name on SqlProcedure is the name T-SQL callers use. The client version check runs
        /// before the permission check, and both come before any connection is opened.
        /// </summary>
        [SqlProcedure(Name = "WindowsGetEventDesktopInfo")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // Only seven WashEvent columns and two DesktopInfo columns are selected. The LEFT
            // OUTER JOIN keeps events whose DesktopGuid has no DesktopInfo row, and for those
            // events DesktopName and RoleUsed come back NULL. WITH (NOLOCK) follows DesktopInfo,
            // so the hint applies to that table only.
            string sql = Build(new object[]
                {
                    // Events for the desktop session ordered by the sequence number
                    "SELECT",
                    "[WashEvent].[SessionId],",
                    "[WashEvent].[SequenceNumber],",
                    "[WashEvent].[SystemTime],",
                    "[WashEvent].[TimeStamp],",
                    "[WashEvent].[Event],",
                    "[WashEvent].[DesktopGuid],",
                    "[WashEvent].[IsAudit],",
                    "[DesktopInfo].[DesktopName],",
                    "[DesktopInfo].[RoleUsed]",
                    "FROM",typeof(WashEvent),
                    "LEFT OUTER JOIN ",typeof(DesktopInfo), "WITH (NOLOCK)",
                    "ON [WashEvent].[DesktopGuid] = [DesktopInfo].[DesktopGuid] ",
                    "WHERE",
                    "[WashEvent].[SessionId]","=",Variables.SessionId,
                    "ORDER BY","[WashEvent].[SequenceNumber]"
                });

            try
            {
                // The audit database id selects the connection string, so the query runs against
                // that audit store.
                string connStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection cnn = new SqlConnection(connStr))
                {
                    cnn.Open();
                    using (SqlCommand cmd = CreateCommand(cnn, sql))
                    {
                        // Prepare the input parameter
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
                        Execute(cmd);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // Only SqlException is routed to RaiseError, and any other exception propagates.
                // In both cases the using blocks have already disposed the command and the
                // connection.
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
        /// Fields are in the same order as the SELECT list. The WashEvent column numbers jump from
        /// 5 to 14 because columns 6 to 13 are not selected by this query.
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

            [ColumnMapping(typeof(WashEvent), 14)]
            public Guid DesktopGuid;

            [ColumnMapping(typeof(WashEvent), 15)]
            public bool IsAudit;

            [ColumnMapping(typeof(DesktopInfo), 2)]
            public string DesktopName;

            [ColumnMapping(typeof(DesktopInfo), 3)]
            public string RoleUsed;
        }

        /// <summary>
        /// Only SessionId is referenced in the query text. The order of these members matches
        /// InputMapping 0 and 1 in Input.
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
