/*
 * Returns a Unix session's command events like the first version, plus a sixth IsSkipped column.
 * The caller's version and replay permission are checked first. The audit database id selects the
 * store's connection string and type. The type decides the session id column, how TimeStamp is
 * produced, and whether IsSkipped comes from a real column or a constant. The query runs against
 * the audit store with parameters built from Input. SqlException goes to RaiseError.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetEventsV2 : GatewayStoredProcedure<UnixSessionGetEventsV2, UnixSessionGetEventsV2.Input, UnixSessionGetEventsV2.Output, UnixSessionGetEventsV2.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] AuditDatabaseId
        }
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
        /// <summary>
        /// Fields follow the SELECT order. IsSkipped maps to output column 6, after the timestamp.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Command), 2)]
            public String CommandString;
            [ColumnMapping(typeof(Command), 3)]
            public Int32 Sequence;
            [ColumnMapping(typeof(Command), 4)]
            public DateTime Time;
            [ColumnMapping(typeof(Command), 0)]
            public Int64 Id;
            [ColumnMapping(typeof(Command), 5)]
            public Int64 TimeStamp;
            /// <summary>
            /// On Unix-only stores this is always the constant 0 from the default query. On
            /// combined stores it is read from the IsSkipped column.
            /// </summary>
            [ColumnMapping(typeof(Command), 6)]
            public Boolean IsSkipped;
        }

        [SqlProcedure(Name = "UnixSessionGetEventsV2"), StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            // A client with a rejected version is stopped before the permission check or any store
            // access.
            CheckVersion(clientVersion);
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var databaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                // Each known branch overwrites this value. An unknown store type throws a plain
                // Exception that the SqlException handler does not catch.
                Enum sesionIdEnum = Command.SessionId;
                string timeStamp;
                // On combined stores TimeStamp is a column. On Unix-only stores it is computed
                // from Time and aliased [TimeStamp], so the result shape is the same.
                if (databaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    sesionIdEnum = Command.SessionId;
                    timeStamp = Build(Command.TimeStamp);
                }
                else if (databaseType == AuditStoreDatabaseType.Unix)
                {
                    sesionIdEnum = UCommand.Session_Id;
                    timeStamp = Build(DateTimeToBigInt(Command.Time), "AS [TimeStamp]");
                }
                else
                {
                    throw new Exception("Unknown Audit Store type");
                }

                // This default query fills the sixth column with a literal 0. A Unix-only store
                // therefore returns "..., <timestamp> AS [TimeStamp] , 0 FROM ...", and IsSkipped
                // still gets a value.
                string query = Build("SELECT",
                    List(Command.Command, Command.Sequence, Command.Time, Command.Id), ",", 
                    timeStamp, ", 0", 
                    "FROM", typeof(Command), "WITH (NOLOCK)",
                    "WHERE", sesionIdEnum, "=", Variables.SessionId, "ORDER BY", Command.Sequence);
                // Combined stores replace the default query with one that reads the real IsSkipped
                // column. The column order stays the same, so Output maps either query.
                if (databaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    query = Build("SELECT",
                        List(Command.Command, Command.Sequence, Command.Time, Command.Id), ",", 
                        timeStamp, ",",            
                        Command.IsSkipped,
                        "FROM", typeof(Command), "WITH (NOLOCK)",
                        "WHERE", sesionIdEnum, "=", Variables.SessionId, "ORDER BY", Command.Sequence);
                }

                // A new connection to the audit store is opened for each call and disposed at the
                // end of the block.
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, query))
                    {
                        command.Parameters.AddRange(
                            Parameters(new Input(sessionId, auditDatabaseId)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException se)
            {
                // Only SqlException is handled here.
                RaiseError(se);
            }
        }
    }
}
