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
    /// Stored procedure to get X11 session header data.
    /// </summary>
    public class X11SessionGetHeader
        : GatewayStoredProcedure<X11SessionGetHeader, X11SessionGetHeader.Input, X11SessionGetHeader.Output, X11SessionGetHeader.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Stored procedure to get X11 session header data.
        /// </summary>
        /// <param name="clientVersion">Client's version number.</param>
        /// <param name="sessionId">Session identifier of the X11 session.</param>
        /// <param name="auditDatabaseId">Database Id in database cache table.</param>
        /// <param name="pixelFormat">X11 session pixel format.</param>
        /// <param name="palette">Palette byte array or null</param>
        /// <param name="user">User who logged on.</param>
        /// <param name="startTime">Start time of the X11 session.</param>
        /// <param name="timestampOffset">Timestamp offset of this X11 session for sync audio if any.</param>
        /// <param name="machine">The machine name.</param>
        [MicrosoftSqlServerServer.SqlProcedure(Name = "X11SessionGetHeader"),
         StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditDatabaseId,
            out byte pixelFormat,
            out byte[] palette,
            out string user,
            out DateTime startTime,
            out long timestampOffset,
            out string machine)
        {
            // The version check runs before the permission check and before any output is
            // assigned, so a client with an unsupported version is turned away without touching
            // the audit store.
            CheckVersion( clientVersion );

            // Raise an exception if the current windows user can not replay the audit trail.
            if (!CanReplayAuditTrail( sessionId, auditDatabaseId ))
            {
                // RaiseUnauthorizedException is expected to end the call, since the outputs below
                // are only assigned after this point; if it returned, the query would still run
                // for a caller without replay rights.
                RaiseUnauthorizedException("You have no permission to replay this Linux Desktop session");
            }

            // Initialize output parameters that are not guaranteed to be assigned.
            pixelFormat = 0;
            // A null palette stands for a session whose capture format has no colour map, so
            // callers must handle null rather than an empty array.
            palette = null;
            user = string.Empty;
            // SqlDateTime.MinValue is used instead of DateTime.MinValue because SQL Server's
            // datetime type cannot hold dates before 1753, and this value must survive being
            // returned as an output parameter.
            startTime = SqlDateTime.MinValue.Value;
            timestampOffset = 0;
            machine = string.Empty;

            // The assignments in this SELECT happen only when a row matches, so a session with no
            // capture format row, or with no Session row for the join, leaves every output at the
            // default set above; no error is raised for that case.
            const string sql =
@" SELECT
      @PixelFormat = [X11CaptureFormat].[PixelFormat]
    , @Palette = [X11CaptureFormat].[ColorMap]
    , @User = [Session].[UserName]
    , @StartTime = [Session].[StartTime]
    , @TimeStampOffSet = [Session].[TimeStampOffset]
    , @Machine = [Session].[MachineName]
  FROM
    [X11CaptureFormat] WITH(NOLOCK)
      INNER JOIN [Session] WITH(NOLOCK)
        ON [X11CaptureFormat].[SessionId] = [Session].[SessionId]
  WHERE
    [X11CaptureFormat].[SessionId] = @SessionId ";

            // Create connection and command.
            try
            {
                // The session data lives in the audit store database chosen by auditDatabaseId,
                // not in the database the procedure runs in, so a new connection is opened to it
                // here.
                var gatewayDatabaseId = GetAuditStoreDatabaseConnectionString( auditDatabaseId );

                using ( var gatewayDatabaseConnection = new SqlConnection( gatewayDatabaseId ) )
                {
                    gatewayDatabaseConnection.Open();

                    using ( var gatewayDatabaseSqlCommand = CreateCommand( gatewayDatabaseConnection, sql ) )
                    {
                        // The parameter names must match the @ names in the SQL text exactly;
                        // @AuditDatabaseId is supplied even though the query text does not use it.
                        gatewayDatabaseSqlCommand.Parameters.AddRange( new[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId),
                            OutputParameter("@PixelFormat", SqlDbType.TinyInt),
                            OutputParameter("@Palette", SqlDbType.Binary, 2048),
                            OutputParameter("@User", SqlDbType.NVarChar, 511),
                            OutputParameter("@StartTime", SqlDbType.DateTime),
                            OutputParameter("@TimeStampOffSet", SqlDbType.BigInt),
                            OutputParameter("@Machine", SqlDbType.NVarChar, 255),
                        } );

                        gatewayDatabaseSqlCommand.ExecuteNonQuery();

                        // Check output parameters.
                        SqlHelper.GetValue(gatewayDatabaseSqlCommand, Variables.PixelFormat, ref pixelFormat);
                        // The 2048-byte binary size must match the Palette mapping in Output;
                        // Binary is fixed-length, so a shorter colour map may come back padded to
                        // that length.
                        SqlHelper.GetValue(gatewayDatabaseSqlCommand, Variables.Palette, ref palette);
                        // The sizes 511 and 255 must match the OutputMapping sizes, or longer
                        // names will be cut off in transit.
                        SqlHelper.GetValue(gatewayDatabaseSqlCommand, Variables.User, ref user);
                        SqlHelper.GetValue(gatewayDatabaseSqlCommand, Variables.StartTime, ref startTime);
                        SqlHelper.GetValue(gatewayDatabaseSqlCommand, Variables.TimeStampOffSet, ref timestampOffset);
                        SqlHelper.GetValue(gatewayDatabaseSqlCommand, Variables.Machine, ref machine);
                    }
                }
            }
            catch ( SqlException ex )
            {
                // Only SqlException is converted here; other exceptions, including the
                // unauthorized one raised above, pass through unchanged.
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
            /// <param name="auditDatabaseId">The audit store database Id.</param>
            public Input(Guid sessionId, int auditDatabaseId)
            {
                // Fields are assigned by name, so their order here does not matter; the order that
                // counts is the one in Variables.
                AuditDatabaseId = auditDatabaseId;
                SessionId = sessionId;
            }

            /// <summary>
            /// Session Identifier of the X11 session.
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// Audit Store Database Parameter.
            /// </summary>
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;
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
            /// X11 pixel format
            /// </summary>
            [OutputMapping( (int)Variables.PixelFormat, SqlDbType.TinyInt )]
            public byte PixelFormat;

            /// <summary>
            /// X11 palettes
            /// </summary>
            [OutputMapping( (int)Variables.Palette, SqlDbType.Binary, 2048 )]
            public byte[] Palette;

            /// <summary>
            /// User name
            /// </summary>
            [OutputMapping( (int)Variables.User, SqlDbType.NVarChar, 511 )]
            public string User;

            /// <summary>
            /// Audit start time
            /// </summary>
            [OutputMapping( (int)Variables.StartTime, SqlDbType.DateTime )]
            public DateTime StartTime;

            /// <summary>
            /// TimeStamp offset
            /// </summary>
            [OutputMapping( (int)Variables.TimeStampOffSet, SqlDbType.BigInt )]
            public long TimeStampOffset;

            /// <summary>
            /// Machine Name
            /// </summary>
            [OutputMapping( (int)Variables.Machine, SqlDbType.NVarChar, 255 )]
            public string Machine;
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
            /// Audit Store Database Parameter
            /// </summary>
            [Variable( Direction.Input )]
            AuditDatabaseId,

            /// <summary>
            /// X11 pixel format
            /// </summary>
            [Variable( Direction.Output )]
            PixelFormat,

            /// <summary>
            /// X11 palettes
            /// </summary>
            [Variable( Direction.Output )]
            Palette,

            /// <summary>
            /// User name
            /// </summary>
            [Variable( Direction.Output )]
            User,

            /// <summary>
            /// Audit start time
            /// </summary>
            [Variable( Direction.Output )]
            StartTime,

            /// <summary>
            /// TimeStamp offset
            /// </summary>
            [Variable( Direction.Output )]
            TimeStampOffSet,

            /// <summary>
            /// Machine Name
            /// </summary>
            [Variable( Direction.Output )]
            Machine,
        }

        #endregion
    }
}
