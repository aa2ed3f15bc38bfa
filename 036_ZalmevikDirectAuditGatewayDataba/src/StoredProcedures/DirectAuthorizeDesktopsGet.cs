/*
 * Lists one session's WashEvent rows of type WashEventType.Desktop in SequenceNumber order, giving
 * each row's system time, audit flag and desktop name. SqlHelper.Build assembles the SQL from
 * column members, table types, a Variables member and the event type value, instead of from a
 * hand-written string. The parameters come from an Input built from the method's arguments. The
 * command then runs on a connection to the audit store selected by auditDatabaseId, and any
 * SqlException goes to RaiseError.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DirectAuthorizeDesktopsGet : GatewayStoredProcedure<DirectAuthorizeDesktopsGet, DirectAuthorizeDesktopsGet.Input, DirectAuthorizeDesktopsGet.Output, DirectAuthorizeDesktopsGet.Variables>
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
            /// Field order matches the SELECT list built below: SystemTime, DesktopName, IsAudit.
            /// </summary>
            [ColumnMapping(typeof(WashEvent), 3)]
            public Int64 SystemTime;			// WashEvent.SystemTime
            [ColumnMapping(typeof(DesktopInfo), 2)]
            public string DesktopName;			// DesktopInfo.DesktopName
            [ColumnMapping(typeof(WashEvent), 15)]
            public bool Audited;			// WashEvent.IsAudit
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
            // Variables.SessionId takes the place where the session parameter goes in the built
            // text. The INNER JOIN drops events whose DesktopGuid has no DesktopInfo row, so an
            // event with no matching desktop produces no row at all.
            string query = SqlHelper.Build(new object[]
            {
                "SELECT", WashEvent.SystemTime, ",", DesktopInfo.DesktopName, ",", WashEvent.IsAudit,
                "FROM", typeof(WashEvent),
                "INNER JOIN", typeof(DesktopInfo), "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                "WHERE", WashEvent.SessionId, "=", Variables.SessionId,
                "AND", WashEvent.Event, "=", WashEventType.Desktop,
                "ORDER BY", WashEvent.SequenceNumber
            });

            try
            {
				string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (SqlConnection innerConnection = new SqlConnection(connectionString))
                {
                    innerConnection.Open();
                    using (SqlCommand sqlCommand = CreateCommand(innerConnection, query))
                    {
                        // Parameters builds the command's parameters from an Input that holds the
                        // same session id and database id passed to this method.
                        sqlCommand.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));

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
