/*
 * Exposes four SQL CLR stored procedures that let a gateway client read back a recorded Windows
 * session from an audit store database: the first and last frame-set rows, the session header, and
 * the event list joined with desktop details. Each procedure class passes itself and its nested
 * Input, Output and Variables types to the shared GatewayStoredProcedure base, whose static
 * helpers do the work. Every entry point runs the same sequence: check the client version, check
 * replay permission for the session and audit database, build the SQL text, open a connection
 * chosen by auditDatabaseId, bind parameters, execute, then dispose the command and the
 * connection. A SqlException raised during the connection or query step is handed to RaiseError.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Security.Principal;
    
    
    /// <summary>
    /// Returns the earliest frame-set row of a session, which is the single WashData row with the
    /// lowest SequenceNumber for the given SessionId. The class names itself as the first type
    /// argument, so the base helpers are bound to this procedure's Input, Output and Variables
    /// types.
    /// </summary>
    public class WindowsSessionGetFirstFrameSet : GatewayStoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables> {
        
        /// <summary>
        /// Registered with SQL Server under the name given in SqlProcedure. The StoredProcedure
        /// attribute records LocalSystemSid as ExecuteAs and "user" as ExecuteBy. clientVersion is
        /// checked first and is not part of Input or Variables, which cover only the two values
        /// bound to the query.
        /// </summary>
        [SqlProcedure(Name="WindowsSessionGetFirstFrameSet")]
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId) {
            // The version and permission checks sit outside the try block, so any SqlException
            // they raise is not routed through the RaiseError handler below.
            GatewayStoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.CheckVersion(clientVersion);
            // Permission is judged per session and per audit database, so both arguments must
            // identify the same recorded session.
            if (!GatewayStoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.CanReplayAuditTrail(sessionId, auditDatabaseId)) {
                GatewayStoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // TOP(1) with ascending SequenceNumber picks the first row: for a session with rows
            // numbered 1, 2 and 3 this returns row 1, and a session with no WashData rows gives an
            // empty result set. NOLOCK reads without taking shared locks, so rows from a
            // transaction that has not yet committed can be returned. Data is selected last, and
            // the sequential read mode used below relies on that.
            string commandText = " SELECT TOP(1) " +
                " [WashData].[SystemTime] , " +
                " [WashData].[TimeStamp] , " +
                " [WashData].[Data] " +
                " FROM " +
                " [WashData]  WITH (NOLOCK) " +
                " WHERE " +
                " [WashData].[SessionId]  =  @SessionId " +
                " ORDER BY " +
                " [WashData].[SequenceNumber]  ASC ";
            try {
                // The audit data lives in a database picked by auditDatabaseId, so the query runs
                // on a newly opened connection rather than on the connection the procedure was
                // called through.
                string connectionString = GatewayStoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                SqlConnection sqlConnection = new SqlConnection(connectionString);
                sqlConnection.Open();
                // The nested try/finally blocks dispose the command before the connection, and
                // each one is disposed even when binding or execution fails.
                try {
                    SqlCommand command = StoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.CreateCommand(sqlConnection, commandText);
                    try {
                        // Parameters are built inline here with explicit types rather than from
                        // Input. Their order matches the Input fields and the Variables values 0
                        // and 1.
                        command.Parameters.AddRange(new SqlParameter[] {
                                    StoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.InputParameter("@SessionId", typeof(Guid), sessionId),
                                    StoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId)});
                        // CommandBehavior.SequentialAccess lets a reader stream large values such
                        // as the Data bytes instead of buffering the whole row. Columns must then
                        // be read in select order, so SystemTime and TimeStamp have to stay ahead
                        // of Data in the SQL.
                        GatewayStoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.Execute(command, CommandBehavior.SequentialAccess);
                    }
                    finally {
                        command.Dispose();
                    }
                }
                finally {
                    sqlConnection.Dispose();
                }
            }
            catch (SqlException e) {
                // Only SqlException is caught, and other exception types pass out of the procedure
                // unchanged. This handler also covers failures to get the connection string or to
                // open the connection, because those steps sit inside the outer try.
                GatewayStoredProcedure<WindowsSessionGetFirstFrameSet, WindowsSessionGetFirstFrameSet.Input, WindowsSessionGetFirstFrameSet.Output, WindowsSessionGetFirstFrameSet.Variables>.RaiseError(e);
            }
        }
        
        /// <summary>
        /// Carries the bound values. The InputMapping numbers 0 and 1 equal the SessionId and
        /// AuditDatabaseId values in Variables.
        /// </summary>
        public struct Input {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            public Input(Guid sessionId, int auditDatabaseId) {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
        
        /// <summary>
        /// Describes one result row. Each ColumnMapping names a table type and a column number
        /// within it. The fields follow the order of the SELECT list: SystemTime, TimeStamp, then
        /// the Data bytes as SqlBytes.
        /// </summary>
        public struct Output {
            [ColumnMapping(typeof(WashData), 3)]
            public Int64 SystemTime;
            [ColumnMapping(typeof(WashData), 4)]
            public Int64 TimeStamp;
            [ColumnMapping(typeof(WashData), 5)]
            public SqlBytes Data;
        }
        
        /// <summary>
        /// Both entries are inputs. This procedure declares no output parameters, so its results
        /// come back only as rows.
        /// </summary>
        public enum Variables {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            SessionId = 0,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            AuditDatabaseId = 1,
        }
    }
    
    /// <summary>
    /// Works the same way as WindowsSessionGetFirstFrameSet except for the sort direction, and
    /// returns the WashData row with the highest SequenceNumber for the session.
    /// </summary>
    public class WindowsSessionGetLastFrameSet : GatewayStoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables> {
        
        [SqlProcedure(Name="WindowsSessionGetLastFrameSet")]
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId) {
            GatewayStoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.CheckVersion(clientVersion);
            if (!GatewayStoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.CanReplayAuditTrail(sessionId, auditDatabaseId)) {
                GatewayStoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // DESC makes TOP(1) pick the last frame set, so for rows numbered 1, 2 and 3 this
            // returns row 3. An empty session still yields an empty result set.
            string commandText = " SELECT TOP(1) " +
                " [WashData].[SystemTime] , " +
                " [WashData].[TimeStamp] , " +
                " [WashData].[Data] " +
                " FROM " +
                " [WashData]  WITH (NOLOCK) " +
                " WHERE " +
                " [WashData].[SessionId]  =  @SessionId " +
                " ORDER BY " +
                " [WashData].[SequenceNumber]  DESC ";
            try {
                string connectionString = GatewayStoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                SqlConnection sqlConnection = new SqlConnection(connectionString);
                sqlConnection.Open();
                try {
                    SqlCommand command = StoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.CreateCommand(sqlConnection, commandText);
                    try {
                        command.Parameters.AddRange(new SqlParameter[] {
                                    StoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.InputParameter("@SessionId", typeof(Guid), sessionId),
                                    StoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId)});
                        // Uses the same sequential read as the first-frame procedure, so Data must
                        // remain the final selected column.
                        GatewayStoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.Execute(command, CommandBehavior.SequentialAccess);
                    }
                    finally {
                        command.Dispose();
                    }
                }
                finally {
                    sqlConnection.Dispose();
                }
            }
            catch (SqlException e) {
                GatewayStoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input, WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>.RaiseError(e);
            }
        }
        
        /// <summary>
        /// Input, Output and Variables repeat the first-frame layout, because both procedures
        /// select the same three WashData columns.
        /// </summary>
        public struct Input {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            public Input(Guid sessionId, int auditDatabaseId) {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
        
        public struct Output {
            [ColumnMapping(typeof(WashData), 3)]
            public Int64 SystemTime;
            [ColumnMapping(typeof(WashData), 4)]
            public Int64 TimeStamp;
            [ColumnMapping(typeof(WashData), 5)]
            public SqlBytes Data;
        }
        
        public enum Variables {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            SessionId = 0,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            AuditDatabaseId = 1,
        }
    }
    
    /// <summary>
    /// Returns session header values through output parameters rather than a result set. The values
    /// come from the WashSession row joined to its Session row.
    /// </summary>
    public class WindowsSessionGetHeader : GatewayStoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables> {
        
        /// <summary>
        /// Besides the usual version and ids, the method has six out parameters that carry pixel
        /// format, palette, user, start time, timestamp offset and machine name back to the caller.
        /// </summary>
        [SqlProcedure(Name="WindowsSessionGetHeader")]
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, out byte pixelFormat, out byte[] palette, out string user, out DateTime startTime, out Int64 timestampOffset, out string machine) {
            GatewayStoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.CheckVersion(clientVersion);
            if (!GatewayStoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.CanReplayAuditTrail(sessionId, auditDatabaseId)) {
                GatewayStoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // Every out parameter gets a default before the try block. This keeps C# definite
            // assignment on every path, including the one where the catch handler calls RaiseError
            // and the method ends without the reads below.
            pixelFormat = 0;
            palette = null;
            user = string.Empty;
            // SqlDateTime.MinValue.Value is the smallest value the SQL datetime type accepts, so
            // this default can pass through a datetime parameter without overflow.
            startTime = SqlDateTime.MinValue.Value;
            timestampOffset = 0;
            machine = string.Empty;
            // Assigns columns to T-SQL variables instead of returning rows. Because of the inner
            // join, a WashSession row with no matching Session row assigns nothing. If no row
            // matches, SQL Server leaves each variable as it was; if several rows match, the
            // values from the last row processed remain.
            string commandText = " SELECT " +
                " @PixelFormat  =  [WashSession].[PixelFormat]  , " +
                " @Palette  =  [WashSession].[ColorMap]  , " +
                " @User  =  [Session].[UserName]  , " +
                " @StartTime  =  [Session].[StartTime]  , " +
                " @TimeStampOffSet  =  [Session].[TimeStampOffset]  , " +
                " @Machine  =  [Session].[MachineName]  " +
                " FROM " +
                " [WashSession]  WITH (NOLOCK) " +
                " INNER JOIN " +
                " [Session]  WITH (NOLOCK) " +
                " ON " +
                " [WashSession].[SessionId]  =  [Session].[SessionId]  " +
                " WHERE " +
                " [WashSession].[SessionId]  =  @SessionId ";
            try {
                string connectionString = GatewayStoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                SqlConnection sqlConnection = new SqlConnection(connectionString);
                sqlConnection.Open();
                try {
                    SqlCommand command = StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.CreateCommand(sqlConnection, commandText);
                    try {
                        // The declared sizes limit what can come back: the palette parameter is
                        // 2048 bytes, the user name up to 511 characters and the machine name up
                        // to 255. These sizes match the OutputMapping attributes on Output.
                        // Parameter names follow the SQL text exactly, including @TimeStampOffSet.
                        command.Parameters.AddRange(new SqlParameter[] {
                                    StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.InputParameter("@SessionId", typeof(Guid), sessionId),
                                    StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId),
                                    StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.OutputParameter("@PixelFormat", SqlDbType.TinyInt, 0),
                                    StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.OutputParameter("@Palette", SqlDbType.Binary, 2048),
                                    StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.OutputParameter("@User", SqlDbType.NVarChar, 511),
                                    StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.OutputParameter("@StartTime", SqlDbType.DateTime, 0),
                                    StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.OutputParameter("@TimeStampOffSet", SqlDbType.BigInt, 0),
                                    StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.OutputParameter("@Machine", SqlDbType.NVarChar, 255)});
                        // ExecuteNonQuery is enough because the SELECT only fills variables. The
                        // output values can be read from the command's parameters once it returns.
                        command.ExecuteNonQuery();
                        // Each call copies one output parameter into its out argument by ref,
                        // keyed by a Variables value. Each of those values equals the position of
                        // the same parameter in the array above, so the two must change together.
                        SqlHelper.GetValue<byte>(command, WindowsSessionGetHeader.Variables.PixelFormat, ref pixelFormat);
                        SqlHelper.GetValue<byte[]>(command, WindowsSessionGetHeader.Variables.Palette, ref palette);
                        SqlHelper.GetValue<string>(command, WindowsSessionGetHeader.Variables.User, ref user);
                        SqlHelper.GetValue<DateTime>(command, WindowsSessionGetHeader.Variables.StartTime, ref startTime);
                        SqlHelper.GetValue<Int64>(command, WindowsSessionGetHeader.Variables.TimeStampOffSet, ref timestampOffset);
                        SqlHelper.GetValue<string>(command, WindowsSessionGetHeader.Variables.Machine, ref machine);
                    }
                    finally {
                        command.Dispose();
                    }
                }
                finally {
                    sqlConnection.Dispose();
                }
            }
            catch (SqlException e) {
                GatewayStoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.RaiseError(e);
            }
        }
        
        public struct Input {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            public Input(Guid sessionId, int auditDatabaseId) {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }
        
        /// <summary>
        /// Mirrors the output parameters. Each OutputMapping gives the Variables position, the SQL
        /// type and, for binary and string values, the size used when the parameter was declared.
        /// </summary>
        public struct Output {
            [OutputMapping(2, SqlDbType.TinyInt)]
            public byte PixelFormat;
            [OutputMapping(3, SqlDbType.Binary, 2048)]
            public byte[] Palette;
            [OutputMapping(4, SqlDbType.NVarChar, 511)]
            public string User;
            [OutputMapping(5, SqlDbType.DateTime)]
            public DateTime StartTime;
            [OutputMapping(6, SqlDbType.BigInt)]
            public Int64 TimeStampOffset;
            [OutputMapping(7, SqlDbType.NVarChar, 255)]
            public string Machine;
        }
        
        /// <summary>
        /// Positions 0 and 1 are inputs and 2 to 7 are outputs, in the same order as the parameter
        /// array. Adding a header value therefore means adding it to the enum, Output, the
        /// parameter list, the reads and the SQL text together.
        /// </summary>
        public enum Variables {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            SessionId = 0,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            AuditDatabaseId = 1,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            PixelFormat = 2,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            Palette = 3,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            User = 4,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            StartTime = 5,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            TimeStampOffSet = 6,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
            Machine = 7,
        }
    }
    
    /// <summary>
    /// Lists every recorded event of a session in sequence order. Each event carries the name and
    /// role of its desktop when a matching desktop record exists.
    /// </summary>
    public class WindowsGetEventDesktopInfo : GatewayStoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables> {
        
        [SqlProcedure(Name="WindowsGetEventDesktopInfo")]
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId) {
            GatewayStoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.CheckVersion(clientVersion);
            if (!GatewayStoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.CanReplayAuditTrail(sessionId, auditDatabaseId)) {
                GatewayStoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }
            // The SQL text comes from Build, which receives literal fragments, the WashEvent and
            // DesktopInfo table types, and the Variables.SessionId entry in place of a written
            // parameter name. LEFT OUTER JOIN keeps events whose DesktopGuid has no DesktopInfo
            // row, and DesktopName and RoleUsed are then null. ORDER BY with no direction sorts
            // SequenceNumber ascending, and a session with no events returns no rows.
            string commandText = StoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.Build(new object[] {
                    "SELECT",
                    "[WashEvent].[SessionId],",
                    "[WashEvent].[SequenceNumber],",
                    "[WashEvent].[SystemTime],",
                    "[WashEvent].[TimeStamp],",
                    "[WashEvent].[Event],",
                    "[WashEvent].[DesktopGuid],",
                    "[WashEvent].[IsAudit],",
                    "[DesktopInfo].[DesktopName],",
                    "[DesktopInfo].[RoleUsed]",
                    "FROM",
                    typeof(WashEvent),
                    "LEFT OUTER JOIN ",
                    typeof(DesktopInfo),
                    "WITH (NOLOCK)",
                    "ON [WashEvent].[DesktopGuid] = [DesktopInfo].[DesktopGuid] ",
                    "WHERE",
                    "[WashEvent].[SessionId]",
                    "=",
                    Variables.SessionId,
                    "ORDER BY",
                    "[WashEvent].[SequenceNumber]"});
            try {
                string connectionString = GatewayStoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                SqlConnection sqlConnection = new SqlConnection(connectionString);
                sqlConnection.Open();
                try {
                    SqlCommand command = StoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.CreateCommand(sqlConnection, commandText);
                    try {
                        // Unlike the other three procedures, this one builds its parameters from
                        // an Input value, whose InputMapping attributes tie each field to a
                        // Variables position.
                        command.Parameters.AddRange(StoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.Parameters(new WindowsGetEventDesktopInfo.Input(sessionId, auditDatabaseId)));
                        // Execute is called here without a CommandBehavior, unlike the two
                        // frame-set procedures.
                        GatewayStoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.Execute(command);
                    }
                    finally {
                        command.Dispose();
                    }
                }
                finally {
                    sqlConnection.Dispose();
                }
            }
            catch (SqlException e) {
                GatewayStoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input, WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>.RaiseError(e);
            }
        }
        
        public struct Input {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            public Input(Guid sessionId, int auditDatabaseId) {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }
        
        /// <summary>
        /// The fields follow the nine columns of the SELECT list in order. Column numbers jump from
        /// 5 to 14 within WashEvent, and the two DesktopInfo fields use that table's own numbering.
        /// </summary>
        public struct Output {
            [ColumnMapping(typeof(WashEvent), 1)]
            public Guid SessionId;
            [ColumnMapping(typeof(WashEvent), 2)]
            public Int32 SequenceNumber;
            [ColumnMapping(typeof(WashEvent), 3)]
            public Int64 SystemTime;
            [ColumnMapping(typeof(WashEvent), 4)]
            public Int64 TimeStamp;
            [ColumnMapping(typeof(WashEvent), 5)]
            public WashEventType Event;
            /// <summary>
            /// DesktopGuid is the join key to DesktopInfo in the SQL text.
            /// </summary>
            [ColumnMapping(typeof(WashEvent), 14)]
            public Guid DesktopGuid;
            [ColumnMapping(typeof(WashEvent), 15)]
            public bool IsAudit;
            [ColumnMapping(typeof(DesktopInfo), 2)]
            public string DesktopName;
            [ColumnMapping(typeof(DesktopInfo), 3)]
            public string RoleUsed;
        }
        
        /// <summary>
        /// Holds input entries only. Variables.SessionId is the entry passed to Build for the WHERE
        /// clause.
        /// </summary>
        public enum Variables {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            SessionId = 0,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            AuditDatabaseId = 1,
        }
    }
}
