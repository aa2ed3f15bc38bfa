/*
 * Looks up the time range during which one audit store database was active. The start is the
 * ActiveTime of the history row matching the Guid and store id. The end is the earliest ActiveTime
 * in that store that is later than the Guid's own ActiveTime, which is when the next database took
 * over. @@ROWCOUNT from the outer SELECT goes into Count, and the time variables are read back
 * only when Count is positive, so callers should check count before trusting the times.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Transactions;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get active time range of an audit store database.
    /// 
    /// The database having a NULL active end time is the latest rolled over audit store database.
    /// </summary>
    public class AuditStoreActiveDatabaseHistoryGet : GatewayStoredProcedure<AuditStoreActiveDatabaseHistoryGet, AuditStoreActiveDatabaseHistoryGet.Input, AuditStoreActiveDatabaseHistoryGet.Output, AuditStoreActiveDatabaseHistoryGet.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 auditStoreId, Guid guid, 
            out DateTime activeStartTime, out DateTime activeEndTime, out Int32 count)
        {
            CheckVersion(clientVersion);
            count = 0;

            // SqlDateTime.MinValue keeps both placeholders inside the range that SQL datetime
            // accepts, and both times keep this value when no history row matches.
            activeStartTime = activeEndTime = SqlDateTime.MinValue.Value;

            // Example: the store's history has ActiveTime 08:00 for this Guid and later rows at
            // 12:00 and 18:00. The ordered TOP 1 subquery picks 12:00 as the end, giving the range
            // 08:00 to 12:00. For the newest database there is no later row, so the subquery
            // yields NULL for the end time.
            string sql = Build(
                "SELECT", Variables.ActiveStartTime, "=", AuditStoreActiveDatabaseHistory.ActiveTime, "," , Variables.ActiveEndTime, "=", 
                    "(", "SELECT TOP 1", AuditStoreActiveDatabaseHistory.ActiveTime, "FROM", typeof(AuditStoreActiveDatabaseHistory),
                        "WHERE", AuditStoreActiveDatabaseHistory.ActiveTime, ">", "(",
                            "SELECT", AuditStoreActiveDatabaseHistory.ActiveTime, "FROM", typeof(AuditStoreActiveDatabaseHistory), 
                                "WHERE", AuditStoreActiveDatabaseHistory.Guid, "=", Variables.Guid, ")", "AND", 
                        AuditStoreActiveDatabaseHistory.AuditStoreId, "=", Variables.AuditStoreId, 
                    "ORDER BY", AuditStoreActiveDatabaseHistory.ActiveTime, "ASC", ")",
                "FROM", typeof(AuditStoreActiveDatabaseHistory), "WHERE", AuditStoreActiveDatabaseHistory.Guid, "=", Variables.Guid,
                    "AND", AuditStoreActiveDatabaseHistory.AuditStoreId, "=", Variables.AuditStoreId, 
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (var cmd = CreateCommand(sql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, guid)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // Count is read first because it shows whether the SELECT assigned the time
                // variables at all; with zero matching rows the query never set them.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);

                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.ActiveStartTime, ref activeStartTime);
                    SqlHelper.GetValue(cmd, Variables.ActiveEndTime, ref activeEndTime);
                }
            }
        }

        /// <summary>
        /// Input definition
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditStoreId;
            [InputMapping(1)]
            public Guid Guid;

            /// <param name="auditStoreId"></param>
            /// <param name="guid"></param>
            public Input(Int32 auditStoreId, Guid guid)
            {
                this.AuditStoreId = auditStoreId;
                this.Guid = guid;
            }
        }

        /// <summary>
        /// Output definition
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, SqlDbType.DateTime)]
            public DateTime ActiveStartTime;
            [OutputMapping(3, SqlDbType.DateTime)]
            public DateTime ActiveEndTime;    
            [OutputMapping(4, SqlDbType.Int)]
            public Int32 Count;   
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId,
            [Variable]
            Guid,
            [Variable(Direction = Direction.Output)]
            ActiveStartTime,
            [Variable(Direction = Direction.Output)]
            ActiveEndTime,
            [Variable(Direction = Direction.Output)]
            Count,
        }
    }
}
