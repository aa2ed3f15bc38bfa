/*
 * Lists the in-progress X11 sessions in one audit store database, each with its capture pixel
 * format and color map when one is recorded. The flow matches the Unix session list: check the
 * client version, then check the caller's right to manage the database, build one statement, and
 * run it on a fresh connection to that audit store through Execute. A common table expression
 * derives each agent's connected flag from its last update time and update interval. The main
 * query joins that flag and the X11CaptureFormat table onto Session. Output carries the Session
 * columns followed by the two capture format columns.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Return active x11 sessions on the given audit store database.
    /// This stored procedure lists active X11 sessions together with their
    /// capture format.
    /// </summary>
    public class ActiveX11SessionsList
        : GatewayStoredProcedure<ActiveX11SessionsList, ActiveX11SessionsList.Input, ActiveX11SessionsList.Output, ActiveX11SessionsList.Variables>
    {
        #region Input
        public struct Input
        {
            [InputMapping(0)]
            public int AuditDatabaseId;

            public Input(int auditDatabaseId)
            {
                AuditDatabaseId = auditDatabaseId;
            }
        }
        #endregion

        #region Output
        /// <summary>
        /// The fields line up one for one with the SELECT list below, including the two trailing
        /// X11CaptureFormat columns, so a column added to one needs adding to the other.
        /// </summary>
        public struct Output
        {
                        [ColumnMapping(typeof(Session), (int)Session.SessionId)]
            public System.Guid SessionId;

            [ColumnMapping(typeof(Session), (int)Session.Zone)]
            public System.Guid Zone;

            [ColumnMapping(typeof(Session), (int)Session.MachineName)]
            public string MachineName;

            [ColumnMapping(typeof(Session), (int)Session.MachineAddress)]
            public long MachineAddress;

            [ColumnMapping(typeof(Session), (int)Session.MachinePrincipal)]
            public string MachinePrincipal;

            [ColumnMapping(typeof(Session), (int)Session.AgentSid)]
            public byte[] AgentSid;

            [ColumnMapping(typeof(Session), (int)Session.StartTime)]
            public System.DateTime StartTime;

            [ColumnMapping(typeof(Session), (int)Session.UserName)]
            public string UserName;

            [ColumnMapping(typeof(Session), (int)Session.UnixName)]
            public string UnixName;

            [ColumnMapping(typeof(Session), (int)Session.DisplayName)]
            public string DisplayName;

            [ColumnMapping(typeof(Session), (int)Session.IsAdUser)]
            public bool IsAdUser;

            [ColumnMapping(typeof(Session), (int)Session.AdUserSid)]
            public byte[] AdUserSid;

            [ColumnMapping(typeof(Session), (int)Session.Tty)]
            public string Tty;

            [ColumnMapping(typeof(Session), (int)Session.ClientName)]
            public string ClientName;

            [ColumnMapping(typeof(Session), (int)Session.ClientAddress)]
            public long ClientAddress;

            [ColumnMapping(typeof(Session), (int)Session.State)]
            public int State;

            [ColumnMapping(typeof(Session), (int)Session.EndTime)]
            public System.DateTime? EndTime;

            /// <summary>
            /// The capture format table is joined with LEFT JOIN, so a session with no capture
            /// format row still appears. Its PixelFormat and ColorMap then come back NULL, which
            /// the nullable Int16 and the byte array can hold.
            /// </summary>
            [ColumnMapping(typeof(X11CaptureFormat), (int)X11CaptureFormat.PixelFormat)]
            public System.Int16? PixelFormat;

            [ColumnMapping(typeof(X11CaptureFormat), (int)X11CaptureFormat.ColorMap)]
            public byte[] ColorMap;
        }
        #endregion

        #region Variables
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }
        #endregion

        #region StoredProcedure
        /// <param name="clientVersion">Client version</param>
        /// <param name="auditDatabaseId">Audit database id</param>
        [SqlProcedure(Name = "ActiveX11SessionsList")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
	    public static void StoredProcedure(string clientVersion, int auditDatabaseId)
        {
            // The version and permission checks both come before the SQL is built and before the
            // audit store connection is opened.
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabase(auditDatabaseId))
            {
                // Callers that fail CanManageAuditStoreDatabase reach this call before the query
                // text is built.
                RaiseUnauthorizedException("You do not have permission to execute ActiveX11SessionsList stored procedure.");
            }

            // The CTE marks an agent as connected (1) when DATEDIFF in seconds from LastUpdateTime
            // to now does not exceed UpdateInterval + 1. For example, with an interval of 60, a
            // gap of 61 seconds still counts as connected, but 62 does not. Unlike the Unix list,
            // there is no pass-through exception: a session is returned only when AgentConnected
            // is exactly 1. A session whose agent has no Agent row gets NULL from the LEFT JOIN
            // and is therefore dropped.
            string commandText = Build(
                "WITH", typeof(AgentConnectedStatus),
                "AS (",
                    "SELECT", List(Agent.AgentSid, Build("CASE WHEN DATEDIFF(SECOND,", Agent.LastUpdateTime, ", GETUTCDATE()) >", Agent.UpdateInterval, "+ 1", "THEN 0 ELSE 1 END AS", AgentConnectedStatus.AgentConnected.ToString())),
                    "FROM", typeof(Agent),
                ")",
                "SELECT",
                    Session.SessionId, ",",
                    Session.Zone, ",",
                    Session.MachineName, ",",
                    Session.MachineAddress, ",",
                    Session.MachinePrincipal, ",",
                    Session.AgentSid, ",",
                    Session.StartTime, ",",
                    Session.UserName, ",",
                    Session.UnixName, ",",
                    Session.DisplayName, ",",
                    Session.IsAdUser, ",",
                    Session.AdUserSid, ",",
                    Session.Tty, ",",
                    Session.ClientName, ",",
                    Session.ClientAddress, ",",
                    Session.State, ",",
                    Session.EndTime, ",",
                    X11CaptureFormat.PixelFormat, ",",
                    X11CaptureFormat.ColorMap,
                "FROM", typeof(Session),
                "LEFT JOIN", typeof(AgentConnectedStatus), "ON", Session.AgentSid, "=", AgentConnectedStatus.AgentSid,
                "LEFT JOIN", typeof(X11CaptureFormat), "ON", Session.SessionId, "=", X11CaptureFormat.SessionId,
                "WHERE",
                    Session.SessionType, "=", SessionType.X11,
                    "AND", Session.State, "=", State.InProgress,
                    "AND (", AgentConnectedStatus.AgentConnected, "=1)");


            // The connection string is looked up for auditDatabaseId, so the query reads that
            // audit store rather than the database the procedure runs in.
            var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                        using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Disposal runs the command first and then the connection, including when Execute
                // throws.
                using (var command = CreateCommand(connection, commandText))
                {
                    Execute(command);
                }
            }
        }
        #endregion
    }
}
