#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

using MicrosoftSqlServerServer = Microsoft.SqlServer.Server;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure to get X11 session metadata.
    /// </summary>
    public class X11SessionGetMetadata
        : GatewayStoredProcedure<X11SessionGetMetadata, X11SessionGetMetadata.Input, X11SessionGetMetadata.Output, X11SessionGetMetadata.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Stored procedure to get X11 session metadata.
        /// </summary>
        /// <param name="clientVersion">Client's version number.</param>
        /// <param name="sessionId">Session identifier of the X11 session.</param>
        /// <param name="auditStoreDatabaseId">Database Id in database cache table.</param>
        /// <param name="exists">True if the X11 session exists.</param>
        /// <param name="databaseGuid">The database guid.</param>
        /// <param name="isHeadRecord">True if this record resides in the audit store head database.</param>
        /// <param name="endTime">End time of the X11 session. Null if the X11 session is active.</param>
        /// <param name="minSequence">Minimum sequence number</param>
        /// <param name="maxSequence">Maximum sequence number</param>
        /// <param name="minTimeStamp">Minimum timestamp</param>
        /// <param name="maxTimeStamp">Maximum timestamp</param>
        /// <param name="agentConnected">True if the agent is reporting to gateway.</param>
        [StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditStoreDatabaseId,
            out bool exists,
            out Guid databaseGuid,
            out bool isHeadRecord,
            [SqlFacet( IsNullable = true )] out SqlDateTime endTime,
            [SqlFacet( IsNullable = true )] out SqlInt32 minSequence,
            [SqlFacet( IsNullable = true )] out SqlInt32 maxSequence,
            [SqlFacet( IsNullable = true )] out SqlInt64 minTimeStamp,
            [SqlFacet( IsNullable = true )] out SqlInt64 maxTimeStamp,
            out bool agentConnected )
        {
            // Every output is set to its default before any query runs, so a session that is not
            // found returns exists = false with null ranges rather than leaving outputs
            // unassigned.
            CheckVersion( clientVersion );

            // Initialize output parameters that are not guaranteed to be assigned.
            exists = false;
            databaseGuid = Guid.Empty;
            isHeadRecord = false;
            endTime = SqlDateTime.Null;
            minSequence = SqlInt32.Null;
            maxSequence = SqlInt32.Null;
            minTimeStamp = SqlInt64.Null;
            maxTimeStamp = SqlInt64.Null;
            agentConnected = false;

            // These are declared outside the try block so that they stay in scope for the whole
            // method, including the catch handler.
            string gatewayDatabaseId = null;
            string batchAccessSql = null;

            try
            {
                gatewayDatabaseId = GetAuditStoreDatabaseConnectionString( auditStoreDatabaseId );

                using ( var gatewayDatabaseConnection = new SqlConnection( gatewayDatabaseId ) )
                {
                    // All three commands share this one connection, so they run one after another
                    // against the same audit store database.
                    gatewayDatabaseConnection.Open();

                    // First, determine if the session exists.
                    batchAccessSql = @" IF EXISTS(SELECT  [Session].[SessionId]  FROM  [Session]  WITH (NOLOCK)  WHERE  [Session].[SessionId]  =  @SessionId  )  SET  @Exists  = 1  ELSE SET  @Exists  = 0 ";
                    // The existence check runs before the permission check, so any caller can
                    // learn whether a session id exists; only the details below require replay
                    // rights.
                    using ( var gatewayDatabaseSqlCommand = CreateCommand( gatewayDatabaseConnection, batchAccessSql ) )
                    {
                        gatewayDatabaseSqlCommand.Parameters.AddRange( new[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
                            OutputParameter("@Exists", SqlDbType.Bit)
                        } );

                        gatewayDatabaseSqlCommand.ExecuteNonQuery();

                        // Check output parameters.
                        SqlHelper.GetValue( gatewayDatabaseSqlCommand, Variables.Exists, ref exists );
                    }

                    // If the session exists, return the additional properties and sequence numbers
                    if ( exists )
                    {
                        // Raise an exception if the current windows user can not replay the audit trail.
                        if ( !CanReplayAuditTrail( sessionId, auditStoreDatabaseId ) )
                        {
                            // This must stop execution; the database guid and session details
                            // below are read only after this point.
                            RaiseUnauthorizedException( "You have no permission to replay this Linux Desktop session" );
                        }

                        // First, return the database guid
                        using ( var gatewayDatabaseSqlCommand = CreateCommand( gatewayDatabaseConnection,
                                                                             "DatabaseGuidGet", true ) )
                        {
                            // The guid is read through DatabaseGuidGet as a stored procedure call,
                            // separate from the batch below; the @DatabaseGuid parameter added
                            // there is never assigned by that SQL text.
                            gatewayDatabaseSqlCommand.Parameters.Add( new SqlParameter
                                {
                                    ParameterName = "@Guid",
                                    SqlDbType = SqlDbType.UniqueIdentifier,
                                    Direction = ParameterDirection.Output
                                } );

                            gatewayDatabaseSqlCommand.ExecuteNonQuery();
                            // The direct cast assumes DatabaseGuidGet always sets @Guid; a DBNull
                            // value here would throw InvalidCastException, which the SqlException
                            // handler does not catch.
                            databaseGuid = (Guid)gatewayDatabaseSqlCommand.Parameters["@Guid"].Value;
                        }

                        // @IsHeadRecord and @AgentConnected are reset to 0 first because the
                        // SELECT assigns nothing when no row matches, and an output bit would
                        // otherwise come back as NULL.
                        batchAccessSql =
@" SET  @IsHeadRecord  = 0  SET  @AgentConnected  = 0

   SELECT 
     @IsHeadRecord  =  [Session].[IsHeadRecord] 
   ,  @EndTime  =  [Session].[EndTime] 
   ,  @AgentConnected  =  CAST((CASE WHEN DATEDIFF(SECOND,  [Agent].[LastUpdateTime]  , GETUTCDATE()) <=  [Agent].[UpdateInterval]  THEN 1 ELSE 0 END) AS BIT) 
   FROM  [Session]  WITH (NOLOCK)
   LEFT JOIN  [Agent]  WITH (NOLOCK) 
     ON  [Session].[AgentSid]  =  [Agent].[AgentSid]  
   WHERE  [Session].[SessionId]  =  @SessionId

   SELECT  
     @MinSequence  = MIN(  [X11Data].[SequenceNumber]  ),
     @MaxSequence  = MAX(  [X11Data].[SequenceNumber]  ),
     @MinTimeStamp  = MIN(  [X11Data].[TimeStamp]  ),
     @MaxTimeStamp  = MAX(  [X11Data].[TimeStamp]  ) 
   FROM  [X11Data] WITH (NOLOCK)
   WHERE  [X11Data].[SessionId]  =  @SessionId ";

                        // A new command is created here because the sequence and timestamp ranges
                        // need a different parameter set from the existence check;
                        // @AuditStoreDatabaseId is supplied but not used by this batch.
                        using ( var gatewayDatabaseSqlCommand = CreateCommand( gatewayDatabaseConnection, batchAccessSql ) )
                        {
                            gatewayDatabaseSqlCommand.Parameters.AddRange( new[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
                                OutputParameter("@DatabaseGuid", SqlDbType.UniqueIdentifier),
                                OutputParameter("@IsHeadRecord", SqlDbType.Bit),
                                OutputParameter("@EndTime", SqlDbType.DateTime),
                                OutputParameter("@MinSequence", SqlDbType.Int),
                                OutputParameter("@MaxSequence", SqlDbType.Int),
                                OutputParameter("@MinTimeStamp", SqlDbType.BigInt),
                                OutputParameter("@MaxTimeStamp", SqlDbType.BigInt),
                                OutputParameter("@AgentConnected", SqlDbType.Bit)
                            } );

                            gatewayDatabaseSqlCommand.ExecuteNonQuery();

                            // Check output parameters.
                            SqlHelper.GetValue( gatewayDatabaseSqlCommand, Variables.IsHeadRecord, ref isHeadRecord );
                            // EndTime is left NULL while the session is still active, and
                            // SqlHelper carries that through as SqlDateTime.Null rather than a
                            // default date.
                            SqlHelper.GetValue( gatewayDatabaseSqlCommand, Variables.EndTime, ref endTime );
                            SqlHelper.GetValue( gatewayDatabaseSqlCommand, Variables.MinSequence, ref minSequence );
                            SqlHelper.GetValue( gatewayDatabaseSqlCommand, Variables.MaxSequence, ref maxSequence );
                            SqlHelper.GetValue( gatewayDatabaseSqlCommand, Variables.MinTimeStamp, ref minTimeStamp );
                            SqlHelper.GetValue( gatewayDatabaseSqlCommand, Variables.MaxTimeStamp, ref maxTimeStamp );
                            // agentConnected reflects the agent's last update as seen by the
                            // database clock, using GETUTCDATE, so it depends on LastUpdateTime
                            // being stored in UTC.
                            SqlHelper.GetValue( gatewayDatabaseSqlCommand, Variables.AgentConnected, ref agentConnected );
                        }
                    }
                }
            }
            catch ( SqlException ex )
            {
                RaiseError( ex );
            }
        }

        #endregion

        #region Nested type: Input

        /// <summary>
        /// The input parameters in order
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Constructs a struct.
            /// </summary>
            /// <param name="sessionId">The first input parameter.</param>
            /// <param name="auditStoreDatabaseId">The Primary audit store database Id.</param>
            public Input( Guid sessionId,
                        int auditStoreDatabaseId)
            {
                // The constructor sets only the inputs; the outputs, such as Exists, come back
                // through the Output struct mapped by Variables.
                AuditStoreDatabaseId = auditStoreDatabaseId;
                SessionId = sessionId;
            }

            /// <summary>
            /// Session Identifier of the X11 session.
            /// </summary>
            [InputMapping( (int)Variables.SessionId )]
            public Guid SessionId;

            /// <summary>
            /// Audit Store Database Parameter.
            /// </summary>
            [InputMapping( (int)Variables.AuditStoreDatabaseId )]
            public int AuditStoreDatabaseId;
        }

        #endregion

        #region Nested type: Output

        /// <summary>
        /// The output parameters in order
        /// </summary>
        /// <remarks>
        /// Note that only values will be transferred from SQL Server to the CLR caller.  Size, Precision, and
        /// Scale is IGNORED.
        /// </remarks>
        public struct Output
        {
            /// <summary>
            /// True if X11 session exists.
            /// </summary>
            [OutputMapping( (int)Variables.Exists, SqlDbType.Bit )]
            public bool Exists;

            /// <summary>
            /// The audit store database Id.
            /// </summary>
            [OutputMapping( (int)Variables.DatabaseGuid, SqlDbType.UniqueIdentifier )]
            public Guid DatabaseGuid;

            /// <summary>
            ///  True if this record resides in the audit store head database.
            /// </summary>
            [OutputMapping( (int)Variables.IsHeadRecord, SqlDbType.Bit )]
            public bool IsHeadRecord;

            /// <summary>
            /// End time of the X11 session. Null if X11 session is active.
            /// </summary>
            [OutputMapping( (int)Variables.EndTime, SqlDbType.DateTime )]
            public DateTime? EndTime;

            /// <summary>
            /// Minimum X11 sequence number for this X11 session.
            /// </summary>
            [OutputMapping( (int)Variables.MinSequence, SqlDbType.Int )]
            public int? MinSequence;

            /// <summary>
            /// Maximum X11 sequence number for this X11 session.
            /// </summary>
            [OutputMapping( (int)Variables.MaxSequence, SqlDbType.Int )]
            public int? MaxSequence;

            /// <summary>
            /// Minimum X11 timestamp for this X11 session.
            /// </summary>
            [OutputMapping( (int)Variables.MinTimeStamp, SqlDbType.BigInt )]
            public long? MinTimeStamp;

            /// <summary>
            /// Maximum X11 timestamp for this X11 session.
            /// </summary>
            [OutputMapping( (int)Variables.MaxTimeStamp, SqlDbType.BigInt )]
            public long? MaxTimeStamp;

            /// <summary>
            /// True if agent is reporting to gateway.
            /// </summary>
            [OutputMapping( (int)Variables.AgentConnected, SqlDbType.Bit )]
            public bool AgentConnected;
        }

        #endregion

        #region Nested type: Variables

        /// <summary>
        /// Variable in the order they appear in the SQL parameters for
        /// the stored procedure
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Session Identifier of the X11 session.
            /// </summary>
            [Variable( Direction.Input )]
            SessionId,

            /// <summary>
            /// The Audit Store Database Parameter.
            /// </summary>
            [Variable( Direction.Input )]
            AuditStoreDatabaseId,

            /// <summary>
            /// True if X11 session exists.
            /// </summary>
            [Variable( Direction.Output )]
            Exists,

            /// <summary>
            /// The audit store database Id.
            /// </summary>
            [Variable( Direction.Output )]
            DatabaseGuid,

            /// <summary>
            ///  True if this record resides in the audit store head database.
            /// </summary>
            [Variable( Direction.Output )]
            IsHeadRecord,

            /// <summary>
            /// End time of the X11 session. Null if X11 session is active.
            /// </summary>
            [Variable( Direction.Output )]
            EndTime,

            /// <summary>
            /// Minimum X11 sequence number for this X11 session.
            /// </summary>
            [Variable( Direction.Output )]
            MinSequence,

            /// <summary>
            /// Maximum X11 sequence number for this X11 session.
            /// </summary>
            [Variable( Direction.Output )]
            MaxSequence,

            /// <summary>
            /// Minimum X11 TimeStamp for this X11 session.
            /// </summary>
            [Variable( Direction.Output )]
            MinTimeStamp,

            /// <summary>
            /// Maximum X11 TimeStamp for this X11 session.
            /// </summary>
            [Variable( Direction.Output )]
            MaxTimeStamp,

            /// <summary>
            /// True if agent is reporting to gateway.
            /// </summary>
            [Variable( Direction.Output )]
            AgentConnected,
        }

        #endregion
    }
}
