/*
 * Returns, for one session, the time stamp and audit flag of each WashEvent row whose Event equals
 * 13, together with the GUID and name of the desktop that row points to. The procedure builds a
 * fixed query and opens a connection to the audit store database selected by auditDatabaseId. It
 * binds the session id as a parameter and passes the command to the base class's Execute. A
 * SqlException thrown along the way is handed to RaiseError instead of escaping the method.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DesktopTimeSpanGet : GatewayStoredProcedure<DesktopTimeSpanGet, DesktopTimeSpanGet.Input, DesktopTimeSpanGet.Output, DesktopTimeSpanGet.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Fields follow the same order as the SELECT list: TimeStamp, IsAudit, DesktopGuid,
            /// DesktopName.
            /// </summary>
            [ColumnMapping(typeof(WashEvent), 4)]
            public Int64 TimeStamp;			// WashEvent.TimeStamp
            [ColumnMapping(typeof(WashEvent), 15)]
            public bool Audited;			// WashEvent.IsAudit
            [ColumnMapping(typeof(DesktopInfo), 1)]
            public Guid DesktopGuid;
            [ColumnMapping(typeof(DesktopInfo), 2)]
            public String DesktopName;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
			// The event code 13 is formatted into the text rather than bound as a parameter. The
			// LEFT JOIN keeps events that have no matching DesktopInfo row; for those events
			// DesktopGuid and DesktopName come back null.
			string query = string.Format
			(@" SELECT   [WashEvent].[TimeStamp] ,  [WashEvent].[IsAudit] ,  [DesktopInfo].[DesktopGuid] ,  [DesktopInfo].[DesktopName]   FROM  [WashEvent]  LEFT JOIN  [DesktopInfo]  on  [WashEvent].[DesktopGuid]  =  [DesktopInfo].[DesktopGuid]  WHERE  [WashEvent].[SessionId]  =  @SessionId  AND  [WashEvent].[Event]  = {0}", 13);
            try
            {
				// The connection string depends on auditDatabaseId, so each call can reach a
				// different audit store. The using blocks close the connection and dispose the
				// command even when Execute throws.
				string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				using (SqlConnection innerConnection = new SqlConnection(connectionString))
                {
                    innerConnection.Open();
                    using (SqlCommand sqlCommand = CreateCommand(innerConnection, query))
                    {
                        sqlCommand.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter(@"@SessionId", typeof (System.Guid), sessionId),
                            InputParameter(@"@AuditDatabaseId", typeof (int), auditDatabaseId),
                        });
                        Execute(sqlCommand);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
