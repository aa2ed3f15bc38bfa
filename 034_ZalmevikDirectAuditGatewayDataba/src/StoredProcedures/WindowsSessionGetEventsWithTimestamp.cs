/*
 * Returns the events of one Windows session whose TimeStamp is later than a given value, with the
 * desktop name and role from DesktopInfo, ordered by sequence number. It follows the same path as
 * WindowsSessionGetEventsV2_1: version check, replay-permission check, query build, connection to
 * the chosen audit store, then execution. It reuses that class's Output struct, so both procedures
 * return rows of the same shape.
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
    /// <summary>
    /// The third type argument is WindowsSessionGetEventsV2_1.Output rather than a nested struct.
    /// The result columns must therefore keep matching that struct's mappings.
    /// </summary>
    public class WindowsSessionGetEventsWithTimestamp : GatewayStoredProcedure<WindowsSessionGetEventsWithTimestamp,
                                                        WindowsSessionGetEventsWithTimestamp.Input,
                                                        WindowsSessionGetEventsV2_1.Output,
                                                        WindowsSessionGetEventsWithTimestamp.Variables>
    {
        [SqlProcedure(Name = "WindowsSessionGetEventsWithTimestamp")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, long timestamp)
        {
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
       
            // The timestamp comparison is strict. With a timestamp of 1000, an event stamped 1000
            // is left out and one stamped 1001 is returned. Rows are still ordered by
            // SequenceNumber, not by TimeStamp.
            string sql = Build(new object[]
                {
                    // Events for the windows session newer than the timestamp
                    "SELECT", AllColumns,
                    ",[DesktopInfo].[DesktopName],[DesktopInfo].[RoleUsed]",
                    "FROM",typeof(WashEvent),
                    "LEFT OUTER JOIN ",typeof(DesktopInfo), "WITH (NOLOCK)",
                    "ON [WashEvent].[DesktopGuid] = [DesktopInfo].[DesktopGuid]",
                    "WHERE",
                    "[WashEvent].[SessionId]","=",Variables.SessionId,
                    "AND", WashEvent.TimeStamp,">", Variables.Timestamp,
                    "ORDER BY", "[WashEvent].[SequenceNumber]"
                });

            try
            {
                string connStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection connection = new SqlConnection(connStr))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, sql))
                    {
                        // Prepare the input parameter
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId,timestamp)));

                        // Execute the SQL with the timestamp as a parameter
                        Execute(cmd);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                RaiseError(sqlEx);
            }
        }

        /// <summary>
        /// Timestamp at mapping 2 supplies the value for Variables.Timestamp, which is the third
        /// member of Variables.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            [InputMapping(2)]
            public long Timestamp;

            public Input(Guid sessionId, int auditDatabaseId , long timestamp)
            {
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
                Timestamp = timestamp;
            }

        }

        /// <summary>
        /// These members line up with Input's mappings 0, 1 and 2. Timestamp is the one variable
        /// added beyond the two that the other procedures in this set declare.
        /// </summary>
        public enum Variables
        {
            [VariableAttribute(Direction.Input)]
            SessionId,

            [VariableAttribute(Direction.Input)]
            AuditDatabaseId,

            [VariableAttribute(Direction.Input)]
            Timestamp
        }
    }
    #endregion

}
