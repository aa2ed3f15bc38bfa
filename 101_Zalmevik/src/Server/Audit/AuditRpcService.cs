/*
 * Serves recorded SSH and RDP audit sessions by reading them from audit databases that are found
 * through the installation's management database. Each public method resolves a connection from
 * the installation name, finds the audit store databases that hold the session, and runs stored
 * procedures against them. The SSH and RDP frame reads both walk the stores in order and stop once
 * the requested count is reached. SSH snapshot rows are rebuilt through a terminal emulator into
 * lines, characters, colors and tab stops, while RDP frame sets are unpacked into frames and
 * decompressed pixel rectangles. No state is kept between calls apart from the shared static
 * logger.
 */
namespace Zalmevik.Server.Audit
{
    extern alias gateway;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlTypes;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using Zalmevik.Garratia;
    using Zalmevik.Cloud.Core.ProxyLib;
    using Zalmevik.DirectAudit.Common.Logic.Api;
    using Zalmevik.DirectAudit.Common.Logic.Api.AD;
    using Zalmevik.DirectAudit.Common.Logic.Api.DB;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.Common.Terminal;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
    using Zalmevik.Server.Interface;
    using log4net;
    using Poderosa.Document;
    using Poderosa.Terminal;
    using Poderosa.Util.Drawing;
    using StreamReader = Zalmevik.Garratia.StreamReader;
    using Connection = Zalmevik.DirectAudit.Common.Logic.Api.Connection;
    using SessionState = Zalmevik.Server.Interface.SessionState;

    /// <summary>
    /// Implements both the SSH and RDP cloud-to-proxy audit contracts; each of the four public
    /// methods rejects a null or empty installation name with ArgumentNullException before touching
    /// any database.
    /// </summary>
    public class AuditRpcService : CloudOnlyRpcController, ISshAuditCloudToProxy, IRdpAuditCloudToProxy
    {
        private static ILog s_logger = LogManager.GetLogger("AuditRpcService");

        #region SSH
        /// <summary>
        /// Reads the start time, end time and state of an SSH session from the last audit store id
        /// that DatabaseHelper reports for the session; Last() throws InvalidOperationException
        /// when that list is empty.
        /// </summary>
        public SshSessionInfo GetSshSessionInfo(string installationName, Guid sessionGuid)
        {
            if (string.IsNullOrEmpty(installationName))
            {
                throw new ArgumentNullException("installationName");
            }

            var connectionString = GetManagementConnectionString(installationName);
            var pageSize = -1;
            var databaseHelper = new DatabaseHelper(connectionString, pageSize, sessionGuid);
            var auditStoreIds = databaseHelper.AuditStoreDatabaseIds;

            var input = new UnixSessionGetSession.Input(sessionGuid, auditStoreIds.Last());
            var output = StoredProcedure<UnixSessionGetSession, UnixSessionGetSession.Input, UnixSessionGetSession.Output, UnixSessionGetSession.Variables>.Execute(connectionString, input, CommandBehavior.SequentialAccess).FirstOrDefault();
            // The cast to SessionState keeps the stored number unchanged, so a stored state maps
            // to whichever SessionState member has that numeric value.
            return new SshSessionInfo { StartTime = output.StartTime, EndTime = output.EndTime, SessionState = (SessionState)output.State };
        }

        /// <summary>
        /// Returns up to maxFrameCount SSH frames, beginning at startTime or at an earlier
        /// snapshot. Frames are appended store by store in the order of the audit store ids, so
        /// with two stores every frame from the first store comes before any frame from the second.
        /// </summary>
        public SshFrameSet GetSshFrames(string installationName, Guid sessionGuid, DateTime startTime, bool backupToSnapshot, int maxFrameCount)
        {
            if (string.IsNullOrEmpty(installationName))
            {
                throw new ArgumentNullException("installationName");
            }

            if (maxFrameCount <= 0)
            {
                throw new ArgumentException("max frame count must be > 0", "maxFrameCount");
            }

            var connectionString = GetManagementConnectionString(installationName);
            var pageSize = -1;
            var databaseHelper = new DatabaseHelper(connectionString, pageSize, sessionGuid);
            var auditStoreIds = databaseHelper.AuditStoreDatabaseIds;

            // Positions are handled as tick counts, because both the snapshot timestamp and the
            // frame timestamps come back as ticks; frame times are turned back into UTC DateTime
            // values further down.
            var start = startTime.Ticks;

            // We must find a snapshot to use as a start point if its requested.
            if (backupToSnapshot)
            {
                var foundStartPoint = false;
                // Only the first snapshot row from the first store that yields any is used; its
                // timestamp replaces the start position, so frames are then read from that
                // snapshot onward. If no store has a snapshot, the start stays at startTime.
                foreach (var id in auditStoreIds)
                {
                    var snapshotInput = new UnixSessionGetSnapshot.Input(sessionGuid, id, start);
                    foreach (var snapshot in StoredProcedure<UnixSessionGetSnapshot, UnixSessionGetSnapshot.Input, UnixSessionGetSnapshot.Output, UnixSessionGetSnapshot.Variables>.Execute(connectionString, snapshotInput))
                    {
                        start = snapshot.TimeStamp;
                        foundStartPoint = true;
                        break;
                    }

                    if (foundStartPoint)
                    {
                        break;
                    }
                }
            }

            var result = new SshFrameSet { Frames = new List<SshFrame>() };
            var frameCount = 0;
            // frameCount counts only the frames that are added to the result, so rows skipped by
            // the switch do not use up any of maxFrameCount.
            foreach (var id in auditStoreIds)
            {
                var framesInput = new UnixSessionGetFrames.Input(sessionGuid, id, start);
                foreach (var frame in StoredProcedure<UnixSessionGetFrames, UnixSessionGetFrames.Input, UnixSessionGetFrames.Output, UnixSessionGetFrames.Variables>.Execute(connectionString, framesInput, CommandBehavior.SequentialAccess))
                {
                    SshFrameType frameType;
                    byte[] data = null;
                    Snapshot snapshot = null;
                    int width;
                    int height;
                    switch (frame.Type)
                    {
                        // Standard output and standard error frames carry their data bytes, while
                        // resize frames leave data null and record only the new screen size.
                        case PacketType.StandardOut:
                        case PacketType.StandardError:
                            frameType = SshFrameType.Output;
                            width = frame.ScreenWidth;
                            height = frame.ScreenHeight;
                            data = frame.Data;
                            break;
                        case PacketType.ResizeWindow:
                            frameType = SshFrameType.Resize;
                            width = frame.ScreenWidth;
                            height = frame.ScreenHeight;
                            break;
                        // The frame query gives snapshot rows the type 0.
                        case PacketType.Unknown:
                            frameType = SshFrameType.Snapshot;
                            // A snapshot row with no data yields null and is skipped with
                            // continue, so it neither appears in the result nor counts toward the
                            // limit.
                            snapshot = GetSnapshot(frame.Data, out width, out height);
                            if (snapshot == null)
                            {
                                continue;
                            }

                            break;
                        // Every other packet type is dropped and does not count toward the limit.
                        default:
                            continue;
                    }

                    // TimeStamp is rebuilt from the row's ticks as a UTC DateTime, while
                    // CapturedTime is copied exactly as the row gives it.
                    result.Frames.Add(new SshFrame { SequenceNumber = frame.Sequence, SshFrameType = frameType, TimeStamp = new DateTime(frame.TimeStamp, DateTimeKind.Utc), CapturedTime = frame.CapturedTime, Width = width, Height = height, Data = data, Snapshot = snapshot });
                    if (++frameCount >= maxFrameCount)
                    {
                        // Returning here stops every loop, so with a limit of 5 the result holds
                        // at most 5 frames.
                        return result;
                    }
                }
            }

            return result;
        }
        #endregion

        #region RDP
        /// <summary>
        /// Finds the session through a query rather than DatabaseHelper and takes the last audit
        /// store database the query reports. The result combines start time, end time and state
        /// from the query with the pixel format and palette from the session header.
        /// </summary>
        public RdpSessionInfo GetRdpSessionInfo(string installationName, Guid sessionGuid)
        {
            if (string.IsNullOrEmpty(installationName))
            {
                throw new ArgumentNullException("installationName");
            }

            // Create a query so we can find the audit store at which the session exists. This allows us to support 
            // highly audited systems with more than 50 audit store databases. 
            var managementConnection = GetManagementConnection(installationName);
            var localQuery = new LocalQuery(managementConnection, "RDP", "Temporary proxy query", string.Format("1 sessionid=\"{0}\"", sessionGuid));
            var databases = localQuery.GetAuditStoreDatabases();
            // A null or empty database list ends the call with a plain Exception that names the
            // session.
            if (databases == null || databases.Length == 0)
            {
                throw new Exception(string.Format("Unable to find session {0}", sessionGuid));
            }

            var database = databases.Last();

            // The Guid might have been created after July 9 2076 which means it requires some extra
            // steps to convert it back into a date. Reuse the logic in the query api.
            var startTime = DateTime.MinValue;
            var endTime = DateTime.MinValue;
            // These defaults are all overwritten below; -1 is the same out-of-range state value
            // that GetSessionState returns when no state can be read.
            var state = ((SessionState)(-1));
            // Only the first result of the query on the chosen database is used; a missing result,
            // or one that is not a WindowsSession, ends the call with an exception.
            var session = localQuery.Run(database.Id, new List<Group>(), false).FirstOrDefault() as WindowsSession;
            if (session == null)
            {
                throw new Exception(string.Format("Session {0} is not an RDP session", sessionGuid));
            }

            startTime = GetDateTime(session, TargetType.StartTime);
            endTime = GetDateTime(session, TargetType.EndTime);
            state = GetSessionState(session);

            var input = new WindowsSessionGetHeader.Input(sessionGuid, database.Id);
            // The header is read through the same management connection that the query used.
            var output = StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.Execute(managementConnection.ConnectionString, input, CommandBehavior.SequentialAccess).FirstOrDefault();
            return new RdpSessionInfo { StartTime = startTime, EndTime = endTime, SessionState = state, PixelFormat = (RdpPixelFormat)output.PixelFormat, Palette = output.Palette };
        }

        /// <summary>
        /// Returns up to maxFrameSetCount RDP frame sets starting at startTime. Backing up to a
        /// snapshot is rejected with NotImplementedException, and so is any pixel format other than
        /// Raw2Byte565; that format is checked only after the header has been read from the last
        /// audit store id.
        /// </summary>
        public RdpFrameSetList GetRdpFrames(string installationName, Guid sessionGuid, DateTime startTime, bool backupToSnapshot, int maxFrameSetCount)
        {
            if (string.IsNullOrEmpty(installationName))
            {
                throw new ArgumentNullException("installationName");
            }

            if (maxFrameSetCount <= 0)
            {
                throw new ArgumentException("max frameSet count must be > 0", "maxFrameSetCount");
            }

            if (backupToSnapshot)
            {
                throw new NotImplementedException();
            }

            var connectionString = GetManagementConnectionString(installationName);
            var pageSize = -1;
            var databaseHelper = new DatabaseHelper(connectionString, pageSize, sessionGuid);
            var auditStoreIds = databaseHelper.AuditStoreDatabaseIds;

            var input = new WindowsSessionGetHeader.Input(sessionGuid, auditStoreIds.Last());
            var pixelFormatEnum = (RdpPixelFormat)StoredProcedure<WindowsSessionGetHeader, WindowsSessionGetHeader.Input, WindowsSessionGetHeader.Output, WindowsSessionGetHeader.Variables>.Execute(connectionString, input, CommandBehavior.SequentialAccess).FirstOrDefault().PixelFormat;
            // Raw4Byte888 uses 4 bytes per pixel, Raw2Byte565 uses 2, and every other format uses 1, but
            // only Raw2Byte565 gets past the check below.
            var bytesPerPixel = (pixelFormatEnum == RdpPixelFormat.Raw4Byte888) ? 4 : ((pixelFormatEnum == RdpPixelFormat.Raw2Byte565) ? 2 : 1);
            if (pixelFormatEnum != RdpPixelFormat.Raw2Byte565)
            {
                throw new NotImplementedException("Replay is only support for 16 bit color depth with 5-6-5 encoding");
            }

            var start = startTime.Ticks;
            var result = new RdpFrameSetList { FrameSets = new List<RdpFrameSet>() };
            var frameSetCount = 0;
            // The limit counts frame sets rather than frames, so a limit of 2 can still return
            // many frames, because each stored row is expanded into all of its frames.
            foreach (var id in auditStoreIds)
            {
                var framesInput = new WindowsSessionGetFrameSets.Input(sessionGuid, id, start);
                foreach (var frameSets in StoredProcedure<WindowsSessionGetFrameSets, WindowsSessionGetFrameSets.Input, WindowsSessionGetFrameSets.Output, WindowsSessionGetFrameSets.Variables>.Execute(connectionString, framesInput, CommandBehavior.SequentialAccess))
                {
                    var frames = GetFrames(frameSets.Data, bytesPerPixel);
                    result.FrameSets.Add(new RdpFrameSet { Frames = frames });
                    if (++frameSetCount >= maxFrameSetCount)
                    {
                        // This stops every loop, the same as in GetSshFrames.
                        return result;
                    }
                }
            }

            return result;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Rebuilds terminal state by restoring the stored bytes into a fresh TerminalEmulator,
        /// then copying the cursor position, modes, scroll region, tab stops, document lines and
        /// saved lines into a Snapshot. width and height come from the restored document; null data
        /// gives 0 by 0 and a null snapshot, which GetSshFrames treats as a row to skip.
        /// </summary>
        private Snapshot GetSnapshot(byte[] snapshotData, out int width, out int height)
        {
            if (snapshotData == null)
            {
                width = 0;
                height = 0;
                return null;
            }

            var emulator = new TerminalEmulator();
            emulator.RestoreSnapshot(snapshotData);
            var terminal = emulator.Terminal;
            var document = emulator.Document;

            width = document.TerminalWidth;
            height = document.TerminalHeight;

            return new Snapshot
            {
                CurrentRow = (document.CurrentLineNumber - document.TopLineNumber),
                CurrentColumn = document.CaretColumn,
                CurrentCharAttributes = GetAttributes(terminal.CurrentTextAttributes),
                WrapAroundMode = terminal.WrapAroundMode,
                ReverseVideo = terminal.ReverseVideoMode,
                SavedRow = terminal.SavedRow,
                SavedColumn = terminal.SavedColumn,
                ScrollingTop = document.ScrollingTop,
                ScrollingBottom = document.ScrollingBottom,
                InsertMode = terminal.InsertMode,
                ScrollRegionRelative = terminal.ScrollRegionRelative,
                TerminalMode = (terminal.TerminalMode == TerminalMode.Normal),
                CursorTerminalMode = (terminal.CursorKeyMode == TerminalMode.Normal),
                EscapeSequence = terminal.EscapeSequence,
                TabStops = GetTabStops(terminal.TabStops),
                Lines = GetSshLines(document),
                SavedLines = GetSavedLines(terminal.SavedLines)
            };
        }

        /// <summary>
        /// Converts a per-column flag array into the indexes of the columns that are set, so
        /// [false, true, false, true] gives [1, 3]; a null array gives null rather than an empty
        /// list.
        /// </summary>
        private List<int> GetTabStops(bool[] tabStopsArray)
        {
            if (tabStopsArray == null)
            {
                return null;
            }

            var tabStops = new List<int>();
            for (var index = 0; index < tabStopsArray.Length; index++)
            {
                if (tabStopsArray[index])
                {
                    tabStops.Add(index);
                }
            }

            return tabStops;
        }

        /// <summary>
        /// Follows the document's linked lines from FirstLine through NextLine, so lines come out
        /// in document order; a document with no first line gives an empty list.
        /// </summary>
        private List<SshLine> GetSshLines(TerminalDocument document)
        {
            var result = new List<SshLine>();
            var line = document.FirstLine;
            while (line != null)
            {
                result.Add(GetSshLine(line));
                line = line.NextLine;
            }

            return result;
        }

        /// <summary>
        /// Null saved lines give null rather than an empty list; the foreach casts each ArrayList
        /// element to GLine, so an element of any other type throws InvalidCastException.
        /// </summary>
        private List<SshLine> GetSavedLines(ArrayList savedLines)
        {
            if (savedLines == null)
            {
                return null;
            }

            var result = new List<SshLine>();
            foreach (GLine line in savedLines)
            {
                result.Add(GetSshLine(line));
            }

            return result;
        }

        /// <summary>
        /// Turns one line's text into characters, each tagged with the decoration of the word it
        /// falls in. Words are walked alongside the text: once a character is added and the index
        /// reaches the next word's Offset, the attributes switch. For example, with words at
        /// offsets 0 and 3 in "abcdef", the characters a, b and c get the first word's decoration
        /// and d, e and f get the second's.
        /// </summary>
        private SshLine GetSshLine(GLine line)
        {
            var sshChars = new List<SshChar>();
            var word = line.FirstWord;
            var attributes = GetAttributes(word.Decoration);
            var index = 0;
            foreach (var value in line.Text)
            {
                // Ignore text left over after legitimate data. This means that something weird
                // happened to the snapshot (most likely) at the time it was recorded.
                if (value == '\0')
                {
                    break;
                }

                sshChars.Add(new SshChar { Char = value, Attributes = attributes });
                index++;

                if (word.Next != null && index == word.Next.Offset)
                {
                    word = word.Next;
                    attributes = GetAttributes(word.Decoration);
                }
            }

            return new SshLine { Chars = sshChars };
        }

        /// <summary>
        /// Background colors are matched against the darkened palette and foreground colors against
        /// the plain one, and each falls back to its own default color.
        /// </summary>
        private CharAttributes GetAttributes(TextDecoration textDecoration)
        {
            return new CharAttributes
            {
                Background = GetSshColor(textDecoration.BackColor, textDecoration.BackColorType, SshColor.DefaultBackground, true),
                Foreground = GetSshColor(textDecoration.TextColor, textDecoration.TextColorType, SshColor.DefaultForeground, false),
                IsUnderline = textDecoration.Underline,
                IsBold = textDecoration.Bold
            };
        }

        /// <summary>
        /// Maps a decoration color onto one of eight named terminal colors by exact ARGB
        /// comparison, trying black, red, green, yellow, blue, magenta, cyan and white in that
        /// order; the first match wins. An empty color gives the default for its color type, and
        /// any other type is logged and gets defaultColor. With isDark true, a background stored as
        /// DarkColor(Red) maps to Red.
        /// </summary>
        private SshColor GetSshColor(Color color, ColorType colorType, SshColor defaultColor, bool isDark)
        {
            if (color.IsEmpty)
            {
                if (colorType == ColorType.Back)
                {
                    return SshColor.DefaultBackground;
                }
                else if (colorType == ColorType.Text)
                {
                    return SshColor.DefaultForeground;
                }
                else
                {
                    s_logger.DebugFormat("Unexpected color type: {0}", colorType);
                    return defaultColor;
                }
            }

            var normalColors = new Color[] { Color.Black, Color.Red, Color.Green, Color.Yellow, Color.Blue, Color.Magenta, Color.Cyan, Color.White };
            var darkerColors = new Color[8];
            for (var index = 0; index < 8; index++)
            {
                darkerColors[index] = isDark ? DrawUtil.DarkColor(normalColors[index]) : normalColors[index];
            }

            // ToArgb compares channel values only, so a named color matches an unnamed color with
            // the same channels, which Color equality would not do because it also compares names.
            var argb = color.ToArgb();
            if (argb == darkerColors[0].ToArgb())
            {
                return SshColor.Black;
            }

            if (argb == darkerColors[1].ToArgb())
            {
                return SshColor.Red;
            }

            if (argb == darkerColors[2].ToArgb())
            {
                return SshColor.Green;
            }

            if (argb == darkerColors[3].ToArgb())
            {
                return SshColor.Yellow;
            }

            if (argb == darkerColors[4].ToArgb())
            {
                return SshColor.Blue;
            }

            if (argb == darkerColors[5].ToArgb())
            {
                return SshColor.Magenta;
            }

            if (argb == darkerColors[6].ToArgb())
            {
                return SshColor.Cyan;
            }

            if (argb == darkerColors[7].ToArgb())
            {
                return SshColor.White;
            }

            s_logger.DebugFormat("Unknown color {0}", color);
            return defaultColor;
        }

        /// <summary>
        /// Reads frame records back to back until the stream ends. Each record is a captured-time
        /// tick count, a timestamp tick count, a type byte where 0 means IFrame and any other value
        /// means PFrame, and then the compressed rectangle bytes. StreamReader here is the
        /// Zalmevik.Garratia type aliased at the top of the file, not the System.IO one.
        /// </summary>
        private List<RdpFrame> GetFrames(SqlBytes data, int bytesPerPixel)
        {
            var result = new List<RdpFrame>();
            var reader = new StreamReader(data.Stream, false);
            while (!reader.IsAtEnd())
            {
                // The frame times are stored in UTC format and must be converted back.
                var capturedTime = new DateTime(reader.GetInt64(), DateTimeKind.Utc);
                // The captured time is read before the timestamp, so swapping these two reads
                // would swap the two fields.
                var timeStamp = new DateTime(reader.GetInt64(), DateTimeKind.Utc);
                var frameType = (reader.GetByte() == 0) ? RdpFrameType.IFrame : RdpFrameType.PFrame;
                var compressedRectangles = reader.GetBytes();
                var rectangles = GetRectangles(compressedRectangles, bytesPerPixel);
                result.Add(new RdpFrame { RdpFrameType = frameType, TimeStamp = timeStamp, CapturedTime = capturedTime, Rectangles = rectangles });
            }

            return result;
        }

        /// <summary>
        /// Decompresses a block of rectangles and reads it with BinaryReader, so the integers are
        /// little-endian. The block holds a 32-bit rectangle count, then for each rectangle five
        /// 32-bit values (an index, x, y, width and height) followed by width * height *
        /// bytesPerPixel pixel bytes; for example, a 10 by 4 rectangle at 2 bytes per pixel reads
        /// 80 pixel bytes.
        /// </summary>
        private List<RdpRectangle> GetRectangles(byte[] compressedRectangles, int bytesPerPixel)
        {
            var uncompressedRectangles = MemoryZip.Decompress(compressedRectangles);
            var stream = new MemoryStream(uncompressedRectangles);
            var binaryReader = new BinaryReader(stream);
            var result = new List<RdpRectangle>();
            // A count of zero or less skips the loop and returns an empty list.
            var numberOfRectangles = binaryReader.ReadInt32();
            for (var index = 0; index < numberOfRectangles; index++)
            {
                var targetIndex = binaryReader.ReadInt32();
                var x = binaryReader.ReadInt32();
                var y = binaryReader.ReadInt32();
                var width = binaryReader.ReadInt32();
                var height = binaryReader.ReadInt32();
                var currentRectangleSize = width * height * bytesPerPixel;
                var pixels = new byte[currentRectangleSize];

                var totalRead = 0;
                // Read may return fewer bytes than asked for, so it is repeated until the
                // rectangle is full; a stream that ends early throws.
                while (totalRead < currentRectangleSize)
                {
                    var read = binaryReader.Read(pixels, totalRead, currentRectangleSize - totalRead);
                    if (read == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    totalRead += read;
                }

                result.Add(new RdpRectangle { X = x, Y = y, Width = width, Height = height, Pixels = pixels });
            }

            return result;
        }

        private static string GetManagementConnectionString(string installationName)
        {
            var connection = GetManagementConnection(installationName);
            return connection.ConnectionString;
        }

        /// <summary>
        /// Each call creates and connects a new Provider, looks up the installation by name and
        /// then its site management database, and returns a Connection to that server and database;
        /// nothing is cached between calls.
        /// </summary>
        private static Connection GetManagementConnection(string installationName)
        {
            var provider = new Provider();
            provider.Connect();
            var managementDatabase = provider.FindInstallation(installationName).FindSiteManagementDatabase();
            return new Connection(managementDatabase.ServerName, managementDatabase.DatabaseName);
        }

        /// <summary>
        /// An empty display value gives DateTime.MinValue; otherwise the value is parsed with
        /// SqlDateTime.Parse, and ToUniversalTime applies the time zone of the machine this code
        /// runs on.
        /// </summary>
        private static DateTime GetDateTime(WindowsSession session, Property targetType)
        {
            var value = session.GetDisplayValue(targetType);
            if (string.IsNullOrEmpty(value))
            {
                return DateTime.MinValue;
            }

            // The time is stored locally.
            var localTime = SqlDateTime.Parse(value);

            // We need to convert it back to UTC.
            return localTime.Value.ToUniversalTime();
        }

        /// <summary>
        /// Parses the state display text case-insensitively into State, so text that differs from a
        /// member name only in case still parses. Empty or unparsable text becomes -1, and the
        /// State value is then cast to SessionState by its number.
        /// </summary>
        private static SessionState GetSessionState(WindowsSession session)
        {
            var value = session.GetDisplayValue(TargetType.State);
            if (string.IsNullOrEmpty(value))
            {
                return (SessionState)(-1);
            }

            State result;
            if (!Enum.TryParse(value, true, out result))
            {
                result = (State)(-1);
            }

            return (SessionState)result;
        }
        #endregion
    }
}
