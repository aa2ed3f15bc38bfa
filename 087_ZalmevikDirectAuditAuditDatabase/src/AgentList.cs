/*
 * Sends the client a result set with one row per agent registered to a given collector SID,
 * holding its machine name, address, timing fields, state and type. After the version check, the
 * query is built, the collector SID is bound as its only parameter, and the rows go straight out
 * through the SQL pipe.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// The attribute makes code that uses this class compile with an obsolete warning.
    /// </summary>
    [ Obsolete( "19.39.0.0" ) ]
    public class AgentList : AuditDatabaseStoredProcedure<AgentList, AgentList.Input, AgentList.Output, AgentList.Variables>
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

        /// <summary>
        /// The field order matches the select list. Each ColumnMapping number is a column position
        /// in Agent, with position 1 not returned. CurrentTime has no table column because
        /// GETUTCDATE() fills it.
        /// </summary>
        public struct Output
        {
            [ ColumnMapping( typeof( Agent ), 0 ) ]
            public Byte[]      AgentSid;
            [ ColumnMapping( typeof( Agent ), 2 ) ]
            public String      AuditMachineName;
            [ ColumnMapping( typeof( Agent ), 3 ) ]
            public String      IPAddress;
            [ ColumnMapping( typeof( Agent ), 4 ) ]
            public Int32       UpdateInterval;
            [ ColumnMapping( typeof( Agent ), 5 ) ]
            public DateTime    StartupTime;
            [ ColumnMapping( typeof( Agent ), 6 ) ]
            public DateTime    LastUpdateTime;
            [ ColumnMapping ]
            public DateTime    CurrentTime;
            [ ColumnMapping( typeof( Agent ), 7 ) ]
            public AgentState  State;
            [ ColumnMapping( typeof( Agent ), 8 ) ]
            public String      StateDescription;
            [ ColumnMapping( typeof( Agent ), 9 ) ]
            public AgentType   AgentType;
        }
        
        public enum Variables
        {
            [Variable(Direction.Input)]     CollectorSid,
        }

        [ StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb" ) ]
        public static void StoredProcedure( String clientVersion, Byte[] collectorSid )
        {
            CheckVersion( clientVersion );

            // The server's UTC time is repeated on every row, which lets a caller compare
            // LastUpdateTime and UpdateInterval against the database clock rather than its own.
            string query = Build(
                "SELECT",
                List(
                     Agent.AgentSid, Agent.AuditMachineName, Agent.IPAddress, Agent.UpdateInterval,
                     Agent.StartupTime, Agent.LastUpdateTime, "GETUTCDATE()", Agent.State, Agent.StateDescription, Agent.AgentType ),
                "FROM",
                    typeof( Agent ),
                "WHERE",
                    Agent.CollectorSid, "=", Variables.CollectorSid );

            using( var command = CreateCommand( query ) )
            {
                command.Parameters.AddRange( Parameters( new Input( collectorSid ) ) );
                SqlContext.Pipe.ExecuteAndSend( command );
            }
        }
    }
}
