/*
 * Counts the agents of one collector SID in two groups: those whose last update falls within their
 * own update interval (connected) and those past it (disconnected). After the version check, one
 * two-statement batch assigns both counts to output variables. The collector SID is bound from an
 * Input value, and both outputs are read back from the command into the out parameters after
 * execution.
 */
using System;
using System.Data;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AgentCountGet : AuditDatabaseStoredProcedure< AgentCountGet, AgentCountGet.Input, AgentCountGet.Output, AgentCountGet.Variables>
    {
        public struct Input
        {
            [InputMapping( 0 )]
            public Byte[] CollectorSid;

            public Input( Byte[] collectorSid )
            {
                CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            /// <summary>
            /// The mapping numbers follow the member order of Variables: CollectorSid is 0,
            /// ConnectedCount is 1 and DisconnectedCount is 2.
            /// </summary>
            [OutputMapping( 1, SqlDbType.Int )]
            public Int32 ConnectedCount;
            [OutputMapping( 2, SqlDbType.Int )]
            public Int32 DisconnectedCount;
        }

        public enum Variables
        {
            [Variable( Direction.Input )]   CollectorSid,
            [Variable( Direction.Output )]  ConnectedCount,
            [Variable( Direction.Output )]  DisconnectedCount,
        }

        [ StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb" ) ]
        public static void StoredProcedure( String clientVersion, Byte[] collectorSid, out Int32 connectedCount, out Int32 disconnectedCount )
        {
            CheckVersion( clientVersion );

            // With UpdateInterval 60, an agent updated 45 seconds ago satisfies <= 60 and is
            // counted as connected, while one updated 90 seconds ago is counted as disconnected. A
            // NULL LastUpdateTime or UpdateInterval makes both comparisons unknown, so that row
            // lands in neither count, and COUNT on AuditMachineName also skips NULL names.
            string query = Build(
                "SELECT",
                    Variables.ConnectedCount, "=", "COUNT(", Agent.AuditMachineName, ")",
                "FROM",
                    typeof( Agent ),
                "WHERE",
                    Agent.CollectorSid, "=", Variables.CollectorSid,
                    "AND",
                    "DATEDIFF(second,", Agent.LastUpdateTime, ", GETUTCDATE())", "<=", Agent.UpdateInterval,
                "SELECT",
                    Variables.DisconnectedCount, "=", "COUNT(", Agent.AuditMachineName, ")",
                "FROM",
                    typeof( Agent ),
                "WHERE",
                    Agent.CollectorSid, "=", Variables.CollectorSid,
                    "AND",
                    "DATEDIFF(second,", Agent.LastUpdateTime, ", GETUTCDATE())", ">", Agent.UpdateInterval
              );

            using( var command = CreateCommand( query ) )
            {
                command.Parameters.AddRange( Parameters( new Input( collectorSid ) ) );
                SqlContext.Pipe.ExecuteAndSend( command );

                // C# requires out parameters to be assigned before they are passed by ref, and
                // zero stays as the result unless GetValue writes a value.
                connectedCount  = 0;
                disconnectedCount = 0;

                SqlHelper.GetValue( command, Variables.ConnectedCount, ref connectedCount );
                SqlHelper.GetValue( command, Variables.DisconnectedCount, ref disconnectedCount );
            }
        }
    }
}
