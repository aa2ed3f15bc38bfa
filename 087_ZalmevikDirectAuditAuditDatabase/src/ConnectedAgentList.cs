/*
 * Sends the client the SIDs of connected agents of one type, where connected means the seconds
 * since the last update are no more than that agent's own update interval. The version check runs
 * first, then the agent type is bound as the only parameter and the result set goes out through
 * the SQL pipe.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class ConnectedAgentList : AuditDatabaseStoredProcedure<ConnectedAgentList, ConnectedAgentList.Input, ConnectedAgentList.Output, ConnectedAgentList.Variables>
    {
        public struct Input
        {
            [InputMapping( 0 )]
            public Int32 AgentType;

            public Input( Int32 agentType )
            {
                this.AgentType = agentType;
            }
        }

        public struct Output
        {
            [ColumnMapping( typeof( Agent ), 0 )]
            public Byte[] AgentSid;
        }

        public enum Variables
        {
            [Variable( Direction.Input )] AgentType,
        }

        [ StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb" ) ]
        public static void StoredProcedure( String clientVersion, Int32 agentType )
        {
            CheckVersion( clientVersion );

            // This query filters on AgentType alone, so connected agents of that type under every
            // collector are included. The check is inclusive: an agent updated 30 seconds ago with
            // an interval of 30 still qualifies.
            string query = Build(
                    "SELECT",
                        Agent.AgentSid,
                    "FROM",
                        typeof( Agent ),
                    "WHERE",
                        Agent.AgentType, "=", Variables.AgentType, "AND",
                        "DATEDIFF(second,", Agent.LastUpdateTime, ", GETUTCDATE()) <=", Agent.UpdateInterval );
             
            using( var command = CreateCommand( query ) )
            {
                command.Parameters.AddRange( Parameters( new Input( agentType ) ) );
                SqlContext.Pipe.ExecuteAndSend( command );
            }
        }
    }
}
