/*
 * Fetches the desktop events of one session as rows of system time, desktop name and audit flag,
 * ordered by event sequence number. The SQL is assembled from column enums before any connection
 * is made. The connection goes to the audit store picked by auditDatabaseId, parameters are bound
 * from Input, and the command is handed to Execute. A SqlException raised during lookup, connect
 * or query is passed to RaiseError.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DirectAuthorizeDesktopsGet
        : GatewayStoredProcedure<
            DirectAuthorizeDesktopsGet,
            DirectAuthorizeDesktopsGet.Input,
            DirectAuthorizeDesktopsGet.Output,
            DirectAuthorizeDesktopsGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            // The inner join drops desktop events whose DesktopGuid has no DesktopInfo row, so
            // only desktops known to DesktopInfo appear. ORDER BY SequenceNumber returns events in
            // recorded sequence rather than by SystemTime.
            string sql = SqlHelper.Build(
                "SELECT", WashEvent.SystemTime, ",", DesktopInfo.DesktopName, ",", WashEvent.IsAudit,
                "FROM", typeof(WashEvent),
                "INNER JOIN", typeof(DesktopInfo),
                "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                "WHERE", WashEvent.SessionId, "=", Variables.SessionId,
                "AND", WashEvent.Event, "=", WashEventType.Desktop,
                "ORDER BY", WashEvent.SequenceNumber
                ); 
                    

            // Lookup, open and execute share one try, so a SqlException from any of them is
            // reported through RaiseError; other exceptions propagate.
            try
            {
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (var cnnReader = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    cnnReader.Open();

                    // Create the command...
                    using (System.Data.SqlClient.SqlCommand selectCommand = CreateCommand(cnnReader, sql))
                    {
                        // The Input values are turned into SqlParameters; the session ID fills the
                        // Variables.SessionId placeholder in the WHERE clause.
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
        /// Input-only parameter names, listed in the same order as the InputMapping indexes on
        /// Input.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId            
        }

        /// <summary>
        /// Fields follow the SELECT order, with WashEvent.IsAudit exposed as Audited.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.SystemTime)]
            public long SystemTime;
            [ColumnMapping(typeof(DesktopInfo), (int)DesktopInfo.DesktopName)]
            public string DesktopName;
            [ColumnMapping(typeof(WashEvent), (int)WashEvent.IsAudit)]
            public Boolean Audited;
        }               
#endregion DataObjects
    }
}
