/*
 * A SQL CLR stored procedure that queries the desktop events of one session, with their timestamp,
 * audit flag, desktop GUID and desktop name. The SQL text is built first from table column enums.
 * It then opens a connection to the audit store selected by auditDatabaseId, binds parameters from
 * an Input value and hands the command to Execute. The Variables enum names the placeholder used
 * in the WHERE clause, and Output maps each selected column back to a table column. A SqlException
 * from lookup, connect or query goes to RaiseError instead of propagating.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DesktopTimeSpanGet : GatewayStoredProcedure<
        DesktopTimeSpanGet, DesktopTimeSpanGet.Input, DesktopTimeSpanGet.Output, DesktopTimeSpanGet.Variables>
    {
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            // The left join keeps desktop events with no DesktopInfo row; for those DesktopName
            // comes back as database NULL.
            string sql = SqlHelper.Build(
                "SELECT", List(WashEvent.TimeStamp, WashEvent.IsAudit, WashEvent.DesktopGuid,
                    DesktopInfo.DesktopName),
                "FROM", typeof(WashEvent),
                "LEFT JOIN", typeof(DesktopInfo),
                "on", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                "WHERE", WashEvent.SessionId, "=", Variables.SessionId, 
                "AND", WashEvent.Event,"=",WashEventType.Desktop
                );

            // The connection-string lookup sits inside the try as well, so a SqlException from it
            // also reaches RaiseError; other exception types are not caught here.
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                // The nested using blocks dispose the command and then the connection even when
                // Execute throws.
                using (var cnnReader = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    cnnReader.Open();

                    // Create the command...
                    using (System.Data.SqlClient.SqlCommand selectCommand = CreateCommand(cnnReader, sql))
                    {
                        // Parameters builds the bound values from Input, whose InputMapping
                        // indexes 0 and 1 follow the same order as the Variables members SessionId
                        // and AuditDatabaseId.
                        selectCommand.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));

                        Execute(selectCommand);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException sqlErr)
            {
                RaiseError(sqlErr);
            }
        }

        #region DataObjects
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
        /// Both parameters are input-only; Variables.SessionId is the placeholder compared against
        /// WashEvent.SessionId in the query.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        /// <summary>
        /// One result row, with fields in the same order as the SELECT list: timestamp, audit flag,
        /// desktop GUID, desktop name.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.TimeStamp)]
            public long TimeStamp;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.IsAudit)]
            public Boolean Audited;
            [ColumnMapping(typeof(DesktopInfo), (int)DesktopInfo.DesktopGuid)]
            public System.Guid DesktopGuid;
            [ColumnMapping(typeof(DesktopInfo), (int)DesktopInfo.DesktopName)]
            public string DesktopName;
        }
        #endregion DataObjects
    }
}
