/*
 * Lists the Unix sessions still in progress in one audit store database, keeping only those whose
 * agent counts as connected or whose tty is 'pass-through'. The stored procedure checks the client
 * version and then the caller's right to manage that database. It builds one SQL text around a
 * common table expression and opens its own connection from the database's connection string. It
 * then passes the command to Execute. The Output struct lists the returned columns in the same
 * order as the SELECT.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ActiveUnixSessionList : GatewayStoredProcedure<ActiveUnixSessionList, ActiveUnixSessionList.Input, ActiveUnixSessionList.Output, ActiveUnixSessionList.Variables>
    {
        /// <summary>
        /// auditDatabaseId is used only for the permission check and to pick the connection string;
        /// it is never bound as a SQL parameter, because the query text refers to no Variables
        /// member.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "ActiveUnixSessionList"),
         StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditDatabaseId)
        {
            // check version
            CheckVersion(clientVersion);

            // check permission
            if (!CanManageAuditStoreDatabase(auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute ActiveUnixSessionList stored procedure.");
            }
            // The CTE gives each agent 0 only when the seconds since LastUpdateTime exceed
            // UpdateInterval + 1, else 1. With an interval of 60, an update 61 seconds ago gives
            // 61 > 61, which is false, so the agent is connected; at 62 seconds it is not. A NULL
            // in either column makes the comparison unknown, so the CASE falls to ELSE and gives
            // 1. The LEFT JOIN leaves AgentConnected NULL for a session whose agent has no row, so
            // such a session passes only through the pass-through branch.
            string queryString = Build(
                @"WITH", typeof(AgentConnectedStatus), @"AS (",
                @"SELECT",
                SqlHelper.List(
                    Agent.AgentSid,
                    SqlHelper.Build(
                        @"CASE WHEN DATEDIFF(SECOND,", Agent.LastUpdateTime, @", GETUTCDATE()) >",
                        Agent.UpdateInterval,
                        @"+ 1",
                        @"THEN 0 ELSE 1 END AS",
                        AgentConnectedStatus.AgentConnected.ToString())
                    ),
                @"FROM", typeof(Agent),
                @")",
                @"SELECT",
                Session.SessionId,
                @",",
                Session.Zone,
                @",",
                Session.MachineName,
                @",",
                Session.MachineAddress,
                @",",
                Session.MachinePrincipal,
                @",",
                Session.AgentSid,
                @",",
                Session.StartTime,
                @",",
                Session.UserName,
                @",",
                Session.UnixName,
                @",",
                Session.DisplayName,
                @",",
                Session.IsAdUser,
                @",",
                Session.AdUserSid,
                @",",
                Session.Tty,
                @",",
                Session.ClientName,
                @",",
                Session.ClientAddress,
                @",",
                Session.State,
                @",",
                Session.EndTime,
                @"FROM", typeof(Session),
                @"LEFT JOIN", typeof(AgentConnectedStatus), @"ON", Session.AgentSid, @"=", AgentConnectedStatus.AgentSid,
                @"WHERE",
                Session.SessionType, @"=", SessionType.Unix,
                @"AND",
                Session.State, @"=", State.InProgress,
                @"AND (", AgentConnectedStatus.AgentConnected, @"=1 OR (",
                Session.Tty, @"= 'pass-through' AND", Session.SessionType, @"=",
                SessionType.Unix, @"))");
            // The query targets the audit store database chosen by id, not the context connection,
            // so a separate connection is opened here and closed by the using block.
            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // No parameters are added, since the query has no variables to bind.
                using (SqlCommand command = CreateCommand(connection, queryString))
                {
                    Execute(command);
                }
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int AuditDatabaseId;

            public Input(int auditDatabaseId)
            {
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Fields follow the SELECT list order. EndTime is nullable so that a NULL end time in a
        /// row can be held.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Session), 5)]
            public Guid SessionId;

            [ColumnMapping(typeof(Session), 1)]
            public Guid Zone;

            [ColumnMapping(typeof(Session), 2)]
            public string MachineName;

            [ColumnMapping(typeof(Session), 3)]
            public long MachineAddress;

            [ColumnMapping(typeof(Session), 4)]
            public string MachinePrincipal;

            [ColumnMapping(typeof(Session), 7)]
            public byte[] AgentSid;

            [ColumnMapping(typeof(Session), 9)]
            public DateTime StartTime;

            [ColumnMapping(typeof(Session), 11)]
            public string UserName;

            [ColumnMapping(typeof(Session), 12)]
            public string UnixName;

            [ColumnMapping(typeof(Session), 13)]
            public string DisplayName;

            [ColumnMapping(typeof(Session), 14)]
            public bool IsAdUser;

            [ColumnMapping(typeof(Session), 15)]
            public byte[] AdUserSid;

            [ColumnMapping(typeof(Session), 16)]
            public string Tty;

            [ColumnMapping(typeof(Session), 17)]
            public string ClientName;

            [ColumnMapping(typeof(Session), 18)]
            public long ClientAddress;

            [ColumnMapping(typeof(Session), 19)]
            public int State;

            [ColumnMapping(typeof(Session), 20)]
            public DateTime? EndTime;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId
        }
    }
}
