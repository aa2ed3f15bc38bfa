/*
 * Inserts one row into the WashEvent table for a Windows session, through two SQL CLR stored
 * procedures. Both procedures are marked as executable by "collector" and run as the LocalSystem
 * SID. WindowsSessionAddEventV2_1 writes literal SQL covering fifteen columns, including
 * DesktopGuid and IsAudit. The obsolete WindowsSessionAddEvent builds the same insert without
 * those two columns, using Build and List over the table and Variables enums, and takes its
 * parameters from its Input struct. Each procedure checks the client version, opens the context
 * connection, adds parameters, marks Module and Text through DefineReferenceTableColumn and
 * executes, then passes any SqlException to HandleSessionOperationException along with the session
 * id.
 */
using Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// The generic arguments bind the procedure class, its Input struct, an Output type and its
    /// Variables enum to the shared AuditDatabaseStoredProcedure base.
    /// </summary>
    public class WindowsSessionAddEventV2_1 : AuditDatabaseStoredProcedure<WindowsSessionAddEventV2_1, WindowsSessionAddEventV2_1.Input, WindowsSessionAddEventV2_1.Output, WindowsSessionAddEventV2_1.Variables>
    {
        /// <summary>
        /// Only the "collector" principal is named as the caller, and the body executes under the
        /// LocalSystem SID rather than the caller's identity.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int sequenceNumber,
            long systemTime,
            long timeStamp,
            short eventType,
            int pid,
            long windowId,
            string module,
            string text,
            int x,
            int y,
            int width,
            int height,
            string desktopGuid,
            string isAudit
        )
        {
            // The version check runs before any SQL text is built or any connection is opened, so
            // no database work happens ahead of it.
            CheckVersion(clientVersion);
            // Columns and @-names are paired by position, so column N of the list receives the Nth
            // value. A new column needs an entry at the same place in both lists, plus a parameter
            // below with the matching name. Every fragment starts with spaces so the concatenated
            // tokens stay separate.
            var query = "INSERT INTO  [WashEvent]  (   [WashEvent].[SessionId] " +
                ",  [WashEvent].[SequenceNumber] " +
                ",  [WashEvent].[SystemTime] " +
                ",  [WashEvent].[TimeStamp] " +
                ",  [WashEvent].[Event] " +
                ",  [WashEvent].[Pid] " +
                ",  [WashEvent].[WindowId] " +
                ",  [WashEvent].[Module] " +
                ",  [WashEvent].[Text] " +
                ",  [WashEvent].[X] " +
                ",  [WashEvent].[Y] " +
                ",  [WashEvent].[Width] " +
                ",  [WashEvent].[Height] " +
                ",  [WashEvent].[DesktopGuid] " +
                ",  [WashEvent].[IsAudit]" +
                "   ) VALUES (" +
                "   @SessionId " +
                ",  @SequenceNumber " +
                ",  @SystemTime " +
                ",  @TimeStamp " +
                ",  @Event " +
                ",  @Pid " +
                ",  @WindowId " +
                ",  @Module " +
                ",  @Text " +
                ",  @X " +
                ",  @Y " +
                ",  @Width " +
                ",  @Height " +
                ",  @DesktopGuid " +
                ",  @IsAudit" +
                "   );";
            // Only SqlException is caught here; any other exception, including one from
            // CheckVersion, propagates to the caller unchanged.
            try
            {
                // "context connection=true" reuses the connection of the session that called the
                // procedure, so the insert runs inside the caller's session rather than over a new
                // login.
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, query))
                    {
                        // Each parameter's CLR type is given explicitly, not inferred from the
                        // value. An empty desktopGuid is turned into null, so "" and null store
                        // the same value, while isAudit is passed through as given. Module and
                        // Text are then marked as reference-table columns with the literal values
                        // 512 and -1, whereas the older class takes those definitions from
                        // Tables.WashEvent.
                        command.Parameters.AddRange(
                            new SqlParameter[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@SequenceNumber", typeof(int), sequenceNumber),
                                InputParameter("@SystemTime", typeof(long), systemTime),
                                InputParameter("@TimeStamp", typeof(long), timeStamp),
                                InputParameter("@Event", typeof(short), eventType),
                                InputParameter("@Pid", typeof(int), pid),
                                InputParameter("@WindowId", typeof(long), windowId),
                                InputParameter("@Module", typeof(string), module),
                                InputParameter("@Text", typeof(string), text),
                                InputParameter("@X", typeof(int), x),
                                InputParameter("@Y", typeof(int), y),
                                InputParameter("@Width", typeof(int), width),
                                InputParameter("@Height", typeof(int), height),
                                InputParameter("@DesktopGuid", typeof(string), String.IsNullOrEmpty(desktopGuid) ? null : desktopGuid),
                                InputParameter("@IsAudit", typeof(string), isAudit),
                            }
                            .DefineReferenceTableColumn(Variables.Module, 512)
                            .DefineReferenceTableColumn(Variables.Text, -1)
                        );

                        // The affected-row count is discarded, and nothing is sent through
                        // SqlContext.Pipe, unlike the sibling procedures that use ExecuteAndSend.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception)
            {
                // The catch block does not rethrow by itself. Whether the caller sees an error is
                // decided by HandleSessionOperationException, which receives the session id and
                // SessionType.Windows.
                HandleSessionOperationException(exception, sessionId, SessionType.Windows);
            }
        }

        /// <summary>
        /// InputMapping indices 0 to 14 follow the procedure's parameters after clientVersion, in
        /// the same order. StoredProcedure above builds its parameters directly and does not use
        /// this struct.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public Int32 SequenceNumber;
            [InputMapping(2)]
            public Int64 SystemTime;
            [InputMapping(3)]
            public Int64 TimeStamp;
            [InputMapping(4)]
            public Int16 Event;
            [InputMapping(5)]
            public Int32 Pid;
            [InputMapping(6)]
            public Int64 WindowId;
            [InputMapping(7)]
            public String Module;
            [InputMapping(8)]
            public String Text;
            [InputMapping(9)]
            public Int32 X;
            [InputMapping(10)]
            public Int32 Y;
            [InputMapping(11)]
            public Int32 Width;
            [InputMapping(12)]
            public Int32 Height;
            [InputMapping(13)]
            public String DesktopGuid;
            [InputMapping(14)]
            public String IsAudit;
            /// <summary>
            /// Copies every argument unchanged; unlike StoredProcedure, it does not turn an empty
            /// desktopGuid into null.
            /// </summary>
            public Input(Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, short eventType, int pid, long windowId, string module, string text, int x, int y, int width, int height, string desktopGuid, string isAudit)
            {
                SessionId = sessionId;
                SequenceNumber = sequenceNumber;
                SystemTime = systemTime;
                TimeStamp = timeStamp;
                Event = eventType;
                Pid = pid;
                WindowId = windowId;
                Module = module;
                Text = text;
                X = x;
                Y = y;
                Width = width;
                Height = height;
                DesktopGuid = desktopGuid;
                IsAudit = isAudit;
            }
        }

        /// <summary>
        /// The member names match the @-names in the query, and the member order matches Input.
        /// Module and Text are the members passed to DefineReferenceTableColumn.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            SequenceNumber,
            [Variable(Direction.Input)]
            SystemTime,
            [Variable(Direction.Input)]
            TimeStamp,
            [Variable(Direction.Input)]
            Event,
            [Variable(Direction.Input)]
            Pid,
            [Variable(Direction.Input)]
            WindowId,
            [Variable(Direction.Input)]
            Module,
            [Variable(Direction.Input)]
            Text,
            [Variable(Direction.Input)]
            X,
            [Variable(Direction.Input)]
            Y,
            [Variable(Direction.Input)]
            Width,
            [Variable(Direction.Input)]
            Height,
            [Variable(Direction.Input)]
            DesktopGuid,
            [Variable(Direction.Input)]
            IsAudit,
        }
    }

    /// <summary>
    /// Marked Obsolete. WindowsSessionAddEventV2_1 inserts the same row plus DesktopGuid and
    /// IsAudit.
    /// </summary>
    [Obsolete("19.35.0.0")]
    public class WindowsSessionAddEvent : AuditDatabaseStoredProcedure<WindowsSessionAddEvent, WindowsSessionAddEvent.Input, WindowsSessionAddEvent.Output, WindowsSessionAddEvent.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int sequenceNumber,
            long systemTime,
            long timeStamp,
            short eventType,
            int pid,
            long windowId,
            string module,
            string text,
            int x,
            int y,
            int width,
            int height
        )
        {
            CheckVersion(clientVersion);
            // Build joins the table type, the column list and the Variables list into the insert
            // text. The two List calls must stay equal in length and order because the insert
            // pairs them by position. DesktopGuid and IsAudit are not listed, so this insert does
            // not write them.
            var query = Build(
                "INSERT INTO", typeof(Tables.WashEvent), "(",
                List(
                    Tables.WashEvent.SessionId,
                    Tables.WashEvent.SequenceNumber,
                    Tables.WashEvent.SystemTime,
                    Tables.WashEvent.TimeStamp,
                    Tables.WashEvent.Event,
                    Tables.WashEvent.Pid,
                    Tables.WashEvent.WindowId,
                    Tables.WashEvent.Module,
                    Tables.WashEvent.Text,
                    Tables.WashEvent.X,
                    Tables.WashEvent.Y,
                    Tables.WashEvent.Width,
                    Tables.WashEvent.Height
                ),
                ") VALUES (",
                List(
                    Variables.SessionId,
                    Variables.SequenceNumber,
                    Variables.SystemTime,
                    Variables.TimeStamp,
                    Variables.Event,
                    Variables.Pid,
                    Variables.WindowId,
                    Variables.Module,
                    Variables.Text,
                    Variables.X,
                    Variables.Y,
                    Variables.Width,
                    Variables.Height
                ),
                ");"
            );
            // As in the V2_1 procedure, only SqlException is handled; other exceptions propagate.
            try
            {
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, query))
                    {
                        // Parameters derives the SqlParameter set from the Input struct's mappings
                        // rather than from hand-written InputParameter calls. The Module and Text
                        // definitions are taken from the Tables.WashEvent columns instead of
                        // literal sizes.
                        command.Parameters.AddRange(
                            Parameters(new Input(sessionId, sequenceNumber, systemTime, timeStamp, eventType, pid, windowId, module, text, x, y, width, height))
                            .DefineReferenceTableColumn(Variables.Module, Tables.WashEvent.Module)
                            .DefineReferenceTableColumn(Variables.Text, Tables.WashEvent.Text)
                        );
                        // The row count is ignored and no result is sent back through the pipe.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exception)
            {
                // Same handling as the V2_1 procedure: the handler decides what the caller sees.
                HandleSessionOperationException(exception, sessionId, SessionType.Windows);
            }
        }

        /// <summary>
        /// Has thirteen fields, matching this procedure's parameters after clientVersion, and no
        /// DesktopGuid or IsAudit. The constructor is what StoredProcedure passes to Parameters.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public Int32 SequenceNumber;
            [InputMapping(2)]
            public Int64 SystemTime;
            [InputMapping(3)]
            public Int64 TimeStamp;
            [InputMapping(4)]
            public Int16 Event;
            [InputMapping(5)]
            public Int32 Pid;
            [InputMapping(6)]
            public Int64 WindowId;
            [InputMapping(7)]
            public String Module;
            [InputMapping(8)]
            public String Text;
            [InputMapping(9)]
            public Int32 X;
            [InputMapping(10)]
            public Int32 Y;
            [InputMapping(11)]
            public Int32 Width;
            [InputMapping(12)]
            public Int32 Height;
            public Input(Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, short eventType, int pid, long windowId, string module, string text, int x, int y, int width, int height)
            {
                SessionId = sessionId;
                SequenceNumber = sequenceNumber;
                SystemTime = systemTime;
                TimeStamp = timeStamp;
                Event = eventType;
                Pid = pid;
                WindowId = windowId;
                Module = module;
                Text = text;
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }
        }

        /// <summary>
        /// List turns these members into the VALUES parameter names, so their names and order must
        /// stay aligned with Input.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            SequenceNumber,
            [Variable(Direction.Input)]
            SystemTime,
            [Variable(Direction.Input)]
            TimeStamp,
            [Variable(Direction.Input)]
            Event,
            [Variable(Direction.Input)]
            Pid,
            [Variable(Direction.Input)]
            WindowId,
            [Variable(Direction.Input)]
            Module,
            [Variable(Direction.Input)]
            Text,
            [Variable(Direction.Input)]
            X,
            [Variable(Direction.Input)]
            Y,
            [Variable(Direction.Input)]
            Width,
            [Variable(Direction.Input)]
            Height,
        }
    }
}
