/*
 * Lists the in-progress Unix sessions in one audit store database, after checking the client
 * version and whether the caller may manage that database. StoredProcedure builds one T-SQL
 * statement from the Session and Agent table descriptors. It then opens its own connection to the
 * audit store and hands the command to Execute. A common table expression works out, for each
 * agent, whether it has reported recently. The main query keeps a session only when its agent
 * counts as connected or its Tty is 'pass-through'. Output's fields follow the selected Session
 * columns.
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
    /// Return active Unix sessions on the given audit store database.
    /// </summary>
    public class ActiveUnixSessionList
        : GatewayStoredProcedure<ActiveUnixSessionList, ActiveUnixSessionList.Input, ActiveUnixSessionList.Output, ActiveUnixSessionList.Variables>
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
        /// Each field is bound through ColumnMapping to a Session column, in the same order as the
        /// SELECT list below, so adding a column means changing both places.
        /// </summary>
        public struct Output
        {
                        [ColumnMapping(typeof(Session), (int)Session.Columns.SessionId)]
            public System.Guid SessionId;

            [ColumnMapping(typeof(Session), (int)Session.Columns.Zone)]
            public System.Guid Zone;

            [ColumnMapping(typeof(Session), (int)Session.Columns.MachineName)]
            public string MachineName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.MachineAddress)]
            public long MachineAddress;

            [ColumnMapping(typeof(Session), (int)Session.Columns.MachinePrincipal)]
            public string MachinePrincipal;

            [ColumnMapping(typeof(Session), (int)Session.Columns.AgentSid)]
            public byte[] AgentSid;

            [ColumnMapping(typeof(Session), (int)Session.Columns.StartTime)]
            public System.DateTime StartTime;

            [ColumnMapping(typeof(Session), (int)Session.Columns.UserName)]
            public string UserName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.UnixName)]
            public string UnixName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.DisplayName)]
            public string DisplayName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.IsAdUser)]
            public bool IsAdUser;

            [ColumnMapping(typeof(Session), (int)Session.Columns.AdUserSid)]
            public byte[] AdUserSid;

            [ColumnMapping(typeof(Session), (int)Session.Columns.Tty)]
            public string Tty;

            [ColumnMapping(typeof(Session), (int)Session.Columns.ClientName)]
            public string ClientName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.ClientAddress)]
            public long ClientAddress;

            [ColumnMapping(typeof(Session), (int)Session.Columns.State)]
            public int State;

            [ColumnMapping(typeof(Session), (int)Session.Columns.EndTime)]
            public System.DateTime? EndTime;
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
        [SqlProcedure(Name = "ActiveUnixSessionList")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
	    public static void StoredProcedure(string clientVersion, int auditDatabaseId)
        {
            // Both the version check and the permission check run before any SQL is built or any
            // connection is opened.
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreDatabase(auditDatabaseId))
            {
                // Callers that fail CanManageAuditStoreDatabase reach this call before the query
                // text is built.
                RaiseUnauthorizedException("You have no permission to execute ActiveUnixSessionList stored procedure.");
            }

            // The CTE sets AgentConnected to 1 when the seconds since LastUpdateTime are at most
            // UpdateInterval + 1, and to 0 otherwise. For example, with UpdateInterval 30, an
            // agent last updated 31 seconds ago gives 31 > 31, which is false, so 1; at 32 seconds
            // it gives 0. The LEFT JOIN keeps sessions whose agent has no Agent row, but their
            // AgentConnected is NULL, so "= 1" fails for them. Such sessions survive only through
            // the pass-through Tty branch.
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
                    Session.EndTime,
                "FROM", typeof(Session),
                "LEFT JOIN", typeof(AgentConnectedStatus), "ON", Session.AgentSid, "=", AgentConnectedStatus.AgentSid,
                "WHERE",
                    Session.SessionType, "=", SessionType.Unix,
                    "AND", Session.State, "=", State.InProgress,
                    "AND (", AgentConnectedStatus.AgentConnected, "=1 OR (", Session.Tty,  "= 'pass-through' AND", Session.SessionType, "=", SessionType.Unix,"))");

            // The statement runs against the audit store named by auditDatabaseId, using a
            // connection string looked up for that id rather than the caller's connection.
            var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                        using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // The using blocks dispose the command and then the connection, even when Execute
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
