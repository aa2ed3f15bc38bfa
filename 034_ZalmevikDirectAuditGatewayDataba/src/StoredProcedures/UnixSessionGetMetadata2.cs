/*
 * Looks up replay metadata for one audit session in the audit store database that
 * auditStoreDatabaseId selects, where the session may sit in the combined Windows-and-Unix tables
 * or the Unix-only tables. The procedure first runs a query that only tests whether the session
 * row exists, then checks replay permission, then runs a second query that reads the replay
 * details into T-SQL output variables. Both queries are built with Build from the Variables enum,
 * and Input supplies the parameter values for each one. Results come back through out parameters,
 * and the Input, Output and Variables types describe the mapping that the GatewayStoredProcedure
 * base works with.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Unix specific SP to get session metadata including auditstore database guid on the session SP will be replayed from, 
    /// also other session header information for replay, comparing to SP UnixSessionGetMetadata, this SP more strongly typed, in other words,
    /// it's typed on Session table instead of Session_V2
    /// </summary>
    public class UnixSessionGetMetadata2 : GatewayStoredProcedure<UnixSessionGetMetadata2, UnixSessionGetMetadata2.Input, UnixSessionGetMetadata2.Output, UnixSessionGetMetadata2.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditStoreDatabaseId, out bool exists, out Guid databaseGuid, out bool isHeadRecord, [SqlFacet(IsNullable = true)] out SqlDateTime endTime, [SqlFacet(IsNullable = true)] out SqlInt64 minTimeStamp, [SqlFacet(IsNullable = true)] out SqlInt64 maxTimeStamp, [SqlFacet(IsNullable = true)] out SqlInt32 minSequence, [SqlFacet(IsNullable = true)] out SqlInt32 maxSequence, out bool agentConnected)
        {
            // The client version is checked before any out value is assigned or any connection is
            // opened.
            CheckVersion(clientVersion);
            // Every out parameter gets a default first, so a missing session returns exists =
            // false, Guid.Empty, false flags and SQL NULLs rather than leaving outputs unassigned.
            exists = false;
            databaseGuid = Guid.Empty;
            isHeadRecord = false;
            endTime = SqlDateTime.Null;
            minTimeStamp = SqlInt64.Null;
            maxTimeStamp = SqlInt64.Null;
            minSequence = SqlInt32.Null;
            maxSequence = SqlInt32.Null;
            agentConnected = false;
            string SelectStatement = null;
            try
            {
                // Both the connection string and the database type are resolved from the same id,
                // so the query dialect always matches the database being opened.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                AuditStoreDatabaseType AuditStoreDatabaseTypeByPartitionId = GetAuditStoreDatabaseTypeById(auditStoreDatabaseId);
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    connection.Open();
                    // The existence test looks at Session for a WindowsAndUnix store and at
                    // USession for a Unix store, because each layout keys sessions on a different
                    // table and column.
                    switch (AuditStoreDatabaseTypeByPartitionId)
                    {
                        case AuditStoreDatabaseType.WindowsAndUnix:
                            SelectStatement =
                                Build
                                 (
                                    "IF EXISTS(SELECT" , Session.SessionId , "FROM" , typeof(Session) , "WITH (NOLOCK)" , "WHERE" , Session.SessionId , "=" , Variables.SessionId , ")" ,
                                    "SET"              , Variables.Exists , "= 1"                                                                ,
                                    "ELSE SET"         , Variables.Exists , "= 0"                                                                
                                 );
                            break;
                        case AuditStoreDatabaseType.Unix:
                            SelectStatement =
                                    Build
                                    (
                                        "IF EXISTS(SELECT"       , USession.Id , "FROM" , typeof(USession) , "WITH (NOLOCK)" , "WHERE" , USession.Id , "=" , Variables.SessionId , ")"         ,
                                        "SET"                    , Variables.Exists , "= 1"                                                                                                            ,
                                        "ELSE SET"               , Variables.Exists , "= 0"
                                    );
                            break;
                    }
                    // The statement only sets Variables.Exists, so ExecuteNonQuery is enough and
                    // the flag is read back through GetValue.
                    using (var command = CreateCommand(connection, SelectStatement))
                    {
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditStoreDatabaseId)));
                        command.ExecuteNonQuery();
                        command.GetValue(Variables.Exists , ref exists);
                    }
                    // Permission is checked only after the session is known to exist, so an
                    // unknown session id yields exists = false with no permission error.
                    if (exists)
                    {
                        // The replay check runs before any replay detail is queried, so a caller
                        // without permission does not receive the guid, time range or sequence
                        // range.
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            RaiseUnauthorizedException("You have no permission to replay this Unix session");
                        }
                        switch (AuditStoreDatabaseTypeByPartitionId)
                        {
                            case AuditStoreDatabaseType.WindowsAndUnix:
                                // The WindowsAndUnix branch asks the store for its own guid
                                // through DatabaseGuidGet and its @Guid output parameter. The Unix
                                // branch never assigns databaseGuid, so Unix stores return
                                // Guid.Empty.
                                using (var getGuidCommand = CreateCommand(connection, "DatabaseGuidGet", true))
                                {
                                    getGuidCommand.Parameters.Add
                                    (
                                        new System.Data.SqlClient.SqlParameter
                                        {
                                            ParameterName = "@Guid",
                                            SqlDbType = System.Data.SqlDbType.UniqueIdentifier,
                                            Direction = System.Data.ParameterDirection.Output
                                        }
                                    );
                                    getGuidCommand.ExecuteNonQuery();
                                    databaseGuid = (Guid)getGuidCommand.Parameters["@Guid"].Value;
                                }
                                // IsHeadRecord and AgentConnected are set to 0 before the SELECT
                                // because a variable-assigning SELECT that matches no row leaves
                                // the variables unchanged. Without these lines, a missing Session
                                // row would leave both variables NULL.
                                SelectStatement =
                                        Build
                                        (
                                            "SET"                   , Variables.IsHeadRecord , "= 0"                                                                             ,
                                            "SET"                   , Variables.AgentConnected , "= 0"                                                                             ,
                                            "SELECT"                ,
                                               List(
                                                     ToSql(Variables.IsHeadRecord , "=" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.IsHeadRecord                )  ,
                                                     ToSql(Variables.EndTime , "=" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.EndTime                          )  ,
                                                     ToSql(Variables.AgentConnected , "=" , "CAST((CASE WHEN DATEDIFF(SECOND," , Zalmevik.DirectAudit.GatewayDatabase.Tables.Agent.LastUpdateTime , ", GETUTCDATE()) <=" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Agent.UpdateInterval , "THEN 1 ELSE 0 END) AS BIT)")
                                                   ) ,
                                            "FROM"                  , typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Session) , "WITH (NOLOCK)" ,
                                            "LEFT JOIN"             , typeof(Agent) , "WITH (NOLOCK)" , "ON" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.AgentSid , "=" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Agent.AgentSid ,
                                            "WHERE"                 , Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.SessionId , "=" , Variables.SessionId                                                                          ,
                                            "SELECT"                , Variables.MinTimeStamp , "= MIN(" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.TimeStamp , ")," , Variables.MaxTimeStamp , "= MAX(" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.TimeStamp , ")," , Variables.MinSequence , "= MIN(" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence , ")," , Variables.MaxSequence , "= MAX(" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence , ")" ,
                                            "FROM"                  , typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.Command) , "WITH (NOLOCK)" ,
                                            "WHERE"                 , Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.SessionId , "=" , Variables.SessionId , "AND" , Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Sequence , "> 0"
                                        );
                                    break;
                            case AuditStoreDatabaseType.Unix:
                                // For Unix stores, IsHeadRecord and AgentConnected are fixed at 1
                                // instead of being read from a table. EndTime comes from USession.
                                SelectStatement =  Build
                                (
                                    "DECLARE @MinTime DATETIME"                                     ,
                                    "DECLARE @MaxTime DATETIME"                       ,
                                    "SET"                   , Variables.IsHeadRecord , "= 1"                                                   ,
                                    "SET"                   , Variables.AgentConnected , "= 1"                                                   ,
                                    "SELECT"                , Variables.EndTime , "=" , Zalmevik.DirectAudit.GatewayDatabase.Tables.USession.EndTime   ,
                                    "FROM"                  , typeof(USession) , "WITH (NOLOCK)" ,
                                    "WHERE"                 , Zalmevik.DirectAudit.GatewayDatabase.Tables.USession.Id , "=" , Variables.SessionId              ,
                                    "SELECT"                ,
                                                                "@MinTime = MIN(" , Zalmevik.DirectAudit.GatewayDatabase.Tables.URawData.CapturedTime , ")," ,
                                                                "@MaxTime = MAX(" , Zalmevik.DirectAudit.GatewayDatabase.Tables.URawData.CapturedTime , ")," ,
                                                                Variables.MinSequence , "= MIN(" , Zalmevik.DirectAudit.GatewayDatabase.Tables.URawData.Sequence , ")," ,
                                                                Variables.MaxSequence , "= MAX(" , Zalmevik.DirectAudit.GatewayDatabase.Tables.URawData.Sequence , ")" ,
                                    "FROM"                  , typeof(URawData) , "WITH (NOLOCK)" ,
                                    "WHERE"                 , Zalmevik.DirectAudit.GatewayDatabase.Tables.URawData.Session_Id , "=" , Variables.SessionId , "AND" , Zalmevik.DirectAudit.GatewayDatabase.Tables.URawData.Sequence , "> 0" ,
                                    "SET"                   , Variables.MinTimeStamp , "=" , DateTimeToBigInt("@MinTime") ,
                                    "SET"                   , Variables.MaxTimeStamp , "=" , DateTimeToBigInt("@MaxTime")
                                );
                                    break;
                            }
                        // A new command is created for the detail query, and the same Input values
                        // are added again because the parameters of the first command are not
                        // reused.
                        using (var command = CreateCommand(connection, SelectStatement))
                        {
                            command.Parameters.AddRange(Parameters(new Input(sessionId, auditStoreDatabaseId)));
                            command.ExecuteNonQuery();
                            // Each out value is read back from its matching Variables output, so a
                            // value that the query never assigns keeps whatever GetValue leaves in
                            // the ref argument.
                            command.GetValue(Variables.IsHeadRecord , ref isHeadRecord);
                            command.GetValue(Variables.EndTime , ref endTime);
                            command.GetValue(Variables.MinTimeStamp , ref minTimeStamp);
                            command.GetValue(Variables.MaxTimeStamp , ref maxTimeStamp);
                            command.GetValue(Variables.MinSequence , ref minSequence);
                            command.GetValue(Variables.MaxSequence , ref maxSequence);
                            command.GetValue(Variables.AgentConnected , ref agentConnected);
                        }
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Input holds the values that Parameters turns into the query parameters behind
        /// Variables.SessionId and Variables.AuditStoreDatabaseId. Both queries in StoredProcedure
        /// build it from the same two arguments.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The mapping indices are 0 and 1, and Output continues the numbering from 2.
            /// </summary>
            [InputMappingAttribute(0)]
            public Guid SessionId;
            [InputMappingAttribute(1)]
            public int AuditStoreDatabaseId;

            public Input(Guid sessionId, int auditStoreDatabaseId)
            {
                AuditStoreDatabaseId = auditStoreDatabaseId;
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Output lists the returned values with their SQL types in mapping order 2 through 10.
        /// EndTime, the timestamps and the sequences are nullable because the out parameters that
        /// match them are declared with IsNullable.
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Exists;
            [OutputMapping(3, SqlDbType.UniqueIdentifier)]
            public Guid DatabaseGuid;
            [OutputMapping(4, SqlDbType.Bit)]
            public bool IsHeadRecord;
            [OutputMapping(5, SqlDbType.DateTime)]
            public DateTime? EndTime;
            [OutputMapping(6, SqlDbType.BigInt)]
            public long? MinTimeStamp;
            [OutputMapping(7, SqlDbType.BigInt)]
            public long? MaxTimeStamp;
            [OutputMapping(8, SqlDbType.Int)]
            public int? MinSequence;
            [OutputMapping(9, SqlDbType.Int)]
            public int? MaxSequence;
            [OutputMapping(10, SqlDbType.Bit)]
            public bool AgentConnected;
        }

        /// <summary>
        /// Each name in Variables is used both as a T-SQL variable inside the built statements and
        /// as the key that GetValue reads. Its Direction attribute marks whether the value goes
        /// into the query or comes out of it.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditStoreDatabaseId,
            /// <summary>
            /// Exists is the only output that the first query sets. The other outputs are assigned
            /// only by the detail query that runs once the session is found.
            /// </summary>
            [Variable(Direction.Output)]
            Exists,
            [Variable(Direction.Output)]
            DatabaseGuid,
            [Variable(Direction.Output)]
            IsHeadRecord,
            [Variable(Direction.Output)]
            EndTime,
            /// <summary>
            /// MinTimeStamp and MaxTimeStamp come straight from Command.TimeStamp for
            /// WindowsAndUnix stores. For Unix stores they are converted from CapturedTime values.
            /// </summary>
            [Variable(Direction.Output)]
            MinTimeStamp,
            [Variable(Direction.Output)]
            MaxTimeStamp,
            [Variable(Direction.Output)]
            MinSequence,
            [Variable(Direction.Output)]
            MaxSequence,
            /// <summary>
            /// AgentConnected is computed from Agent heartbeat data for WindowsAndUnix stores and
            /// is always 1 for Unix stores.
            /// </summary>
            [Variable(Direction.Output)]
            AgentConnected
        }
    }
}
