/*
 * Looks up one active-database history entry of an audit store by its guid, and returns when it
 * became active, when the next entry for the same store took over, and how many rows matched.
 * StoredProcedure fills out-parameter defaults, builds one statement that assigns T-SQL variables,
 * and runs it on the context pipe. It then reads the variables back through SqlHelper. The Input,
 * Output and Variables types describe those parameters by position and direction.
 */
using System;
using System.Data;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Return the AuditDatabaseHistory for the parameter Guid
    /// </summary>
    public class AuditStoreActiveDatabaseHistoryGet
        : GatewayStoredProcedure<AuditStoreActiveDatabaseHistoryGet, AuditStoreActiveDatabaseHistoryGet.Input, AuditStoreActiveDatabaseHistoryGet.Output, AuditStoreActiveDatabaseHistoryGet.Variables>
    {
        #region Input
        public struct Input
        {
                        [InputMapping(0)]
            public int AuditStoreId;
            [InputMapping(1)]
            public Guid Guid;

            public Input(int auditStoreId, Guid guid)
            {
                AuditStoreId = auditStoreId;
                Guid = guid;
            }

        }
        #endregion
        #region Output
        public struct Output
        {
            [OutputMapping(2, SqlDbType.DateTime)]
            public DateTime ActiveStartTime;

            [OutputMapping(3, SqlDbType.DateTime)]
            public DateTime ActiveEndTime;

            [OutputMapping(4, SqlDbType.Int)]
            public int Count;
        }
        #endregion

        #region Variables
        /// <summary>
        /// The member order gives the positions: AuditStoreId and Guid are inputs at 0 and 1,
        /// matching InputMapping, and the three outputs are at 2 to 4, matching OutputMapping.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            Guid,
            [Variable(Direction.Output)]
            ActiveStartTime,
            [Variable(Direction.Output)]
            ActiveEndTime,
            [Variable(Direction.Output)]
            Count,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
	    public static void StoredProcedure(string clientVersion, int auditStoreId, Guid guid, out DateTime activeStartTime, out DateTime activeEndTime, out int count)
        {
            CheckVersion(clientVersion);

            count = 0;
            // Every out parameter must be assigned on every path. SqlDateTime.MinValue is the
            // smallest value a SQL datetime holds, and both times keep it when no entry matches.
            activeStartTime = activeEndTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

            // The outer SELECT takes the matching entry's ActiveTime as the start. The end is the
            // earliest ActiveTime in the same store that is later than the guid's time. For
            // example, if a store has entries at times T1 < T2 < T3 and the guid belongs to T2,
            // the result is start T2 and end T3. When the guid is the latest entry, the subquery
            // finds no row and the end is NULL. @@ROWCOUNT then records how many rows the outer
            // SELECT matched.
            string commandText = Build(
                "SELECT", Variables.ActiveStartTime, "=", AuditStoreActiveDatabaseHistory.ActiveTime, ",",
                          Variables.ActiveEndTime, "=", "(", 
                          "SELECT TOP 1", AuditStoreActiveDatabaseHistory.ActiveTime, "FROM", typeof(AuditStoreActiveDatabaseHistory), "WHERE", AuditStoreActiveDatabaseHistory.ActiveTime, ">",
			                  "(","SELECT", AuditStoreActiveDatabaseHistory.ActiveTime, "FROM", typeof(AuditStoreActiveDatabaseHistory), "WHERE", AuditStoreActiveDatabaseHistory.Guid, "=", Variables.Guid,")",
							  "AND", AuditStoreActiveDatabaseHistory.AuditStoreId, "=", Variables.AuditStoreId,
			                  "ORDER BY", AuditStoreActiveDatabaseHistory.ActiveTime, "ASC", ")",
		                    "FROM", typeof(AuditStoreActiveDatabaseHistory), "WHERE", AuditStoreActiveDatabaseHistory.Guid, "=", Variables.Guid,
		                    "AND", AuditStoreActiveDatabaseHistory.AuditStoreId, "=", Variables.AuditStoreId, 
		            "SET", Variables.Count, "=@@ROWCOUNT"
            );
            
            using (var command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, guid)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // Count is read first because it decides whether the two times mean anything.
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                // With no match, the start and end times keep the MinValue defaults set above.
                if (count > 0)
                {
                    SqlHelper.GetValue<DateTime>(command, Variables.ActiveStartTime, ref activeStartTime);
                    SqlHelper.GetValue<DateTime>(command, Variables.ActiveEndTime, ref activeEndTime);
                }
            }
        }
       #endregion
	}
}
