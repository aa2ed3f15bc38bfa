/*
 * Deletes the agent row that matches both an agent SID and a collector SID, and reports through an
 * out parameter how many rows were removed. The row count is captured inside the same batch and
 * read back from the command's output variable after execution.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AgentRemove : AuditDatabaseStoredProcedure<AgentRemove, AgentRemove.Input, AgentRemove.Output, AgentRemove.Variables>
    {
        public struct Input
        {
            [InputMapping( 0 )]
            public Byte[] AgentSid;
            [InputMapping( 1 )]
            public Byte[] CollectorSid;

            public Input( Byte[] agentSid, Byte[] collectorSid )
            {
                AgentSid     = agentSid;
                CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [OutputMapping( 2, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable( Direction.Input )]   AgentSid,
            [Variable( Direction.Input )]   CollectorSid,
            [Variable( Direction.Output )]  Count,
        }

        [ StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb" ) ]
        public static void StoredProcedure( String clientVersion, Byte[] agentSid, Byte[] collectorSid, out Int32 count )
        {
            CheckVersion( clientVersion );

            // Matching on the collector as well leaves an agent SID listed under a different
            // collector untouched. SET must follow the DELETE directly because @@ROWCOUNT reflects
            // only the last statement, and a count of zero means nothing matched.
            string query = Build(
                    "DELETE",
                    "FROM",
                        typeof( Agent ),
                    "WHERE",
                        Agent.AgentSid, "=", Variables.AgentSid,
                    "AND",
                        Agent.CollectorSid, "=", Variables.CollectorSid,
                    ";SET",
                        Variables.Count, "=@@ROWCOUNT" );

            using( var command = CreateCommand( query ) )
            {
                command.Parameters.AddRange( Parameters( new Input( agentSid, collectorSid ) ) );
                SqlContext.Pipe.ExecuteAndSend( command );

                // C# requires this assignment before the ref call, and the count stays zero unless
                // GetValue writes the output.
                count = 0;

                SqlHelper.GetValue( command, Variables.Count, ref count );
            }
        }
    }
}
