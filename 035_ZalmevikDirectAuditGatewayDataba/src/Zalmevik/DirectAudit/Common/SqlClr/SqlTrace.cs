/*
 * Manages a server-side SQL Trace for one database and configuration Guid from SQL CLR code, and
 * reads back what it records. Enable and Disable take an exclusive application lock inside a
 * transaction and look up the existing trace through GetStatus by its file path pattern. They then
 * create and start, restart or stop that trace; the nested TraceFile class supplies the matching
 * names, path patterns and size numbers. GetTraceFiles lists the trace files beside the database's
 * data file in rollover order, and Export reads rows from them filtered by time, login and host.
 * The Trace extension methods either write messages into the trace as events in 128-character
 * pieces or hand them to a configured handler outside SQL Server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Server;
using System.Transactions;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// Contains SQL Server procedures and utility methods related to SQL Trace data collection configuration.
    /// </summary>
    public static class SqlTrace
    {
        public const string MASKED_TRACE_VALUE = "****************"; // 16 characters

        /// <summary>
        /// sp_trace_generateevent accepts at most 128 characters of user info, so
        /// WriteWithContextConnection cuts longer messages into pieces of this length.
        /// </summary>
        private const int MaxTracingChars = 128;
        /// <summary>
        /// This is the event class passed to sp_trace_generateevent. Enable turns on columns for
        /// this same class, so messages written by Trace end up in the trace file.
        /// </summary>
        private const int UserConfigurableEventClass = 82;

        /// <summary>
        /// Gets the SQL Server trace identifier and status.
        /// </summary>
        /// <param name="traceId">On return contains the trace identifier.</param>
        /// <param name="enabled">On return contains the trace status - enabled (<code>true</code>) or not(<code>false</code>).</param>
        /// <param name="id">The unique identifier of the data collection configuration.</param>
        public static void GetStatus(out int traceId, out bool enabled, Guid id)
        {
            // Finds the trace by matching its file path against the database name and
            // configuration Guid; is_default = 0 skips the server's default trace.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT TOP 1 @traceId = id, @enabled = status");
            sb.AppendLine("FROM sys.traces");
            sb.AppendLine("WHERE is_default = 0 AND path LIKE " + TraceFile.GetPathSqlPatternText(id));
            // When no trace matches, the SELECT leaves both variables NULL. ISNULL turns them into
            // 0, so a traceId of 0 means no trace to Enable and Disable, and the casts below never
            // meet DBNull.
            sb.AppendLine("SET @traceId = ISNULL(@traceId, 0)");
            sb.AppendLine("SET @enabled = ISNULL(@enabled, 0)");
            string sql = sb.ToString();

            using (SqlCommand command = SqlHelper.CreateCommand(sql))
            {
                command.Parameters.Add(new SqlParameter("@traceId", SqlDbType.Int) { Direction = ParameterDirection.Output});
                command.Parameters.Add(new SqlParameter("@enabled", SqlDbType.Bit) { Direction = ParameterDirection.Output});
                // The output values are read back after ExecuteAndSend returns. Status is assigned
                // to a bit, so any nonzero status reads as enabled.
                SqlContext.Pipe.ExecuteAndSend(command);
                traceId = (int)command.Parameters["@traceId"].Value;
                enabled = (bool)command.Parameters["@enabled"].Value;
            }
        }

        /// <summary>
        /// Enables SQL Server Trace to start collecting activity information.
        /// </summary>
        /// <param name="options">The SQL Trace options.</param>
        /// <param name="id">The unique identifier of the data collection configuration.</param>
        /// <returns>The trace file name.</returns>
        public static string Enable(SqlTraceOptions options, Guid id)
        {
            string traceFile = string.Empty;
            // A null options object behaves like one with an empty exclusion list.
            options = options == null ? new SqlTraceOptions() : options;
			
            // The scope and the application lock taken next make lookup and creation one step.
            // sp_getapplock with its default owner holds the lock until the transaction ends, so
            // two concurrent calls cannot both see traceId 0 and create two traces.
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                LockTraceStatus();
                int traceId = 0;
                bool enabled = false;
                GetStatus(out traceId, out enabled, id);
                // There are three cases: with no trace yet, one is created and started; a stopped
                // trace is restarted; a running trace is left alone. Only the first case returns a
                // file name; the others return the empty string set above.
                if (traceId == 0)
                {
                    StringBuilder sb  = new StringBuilder();
                    sb.AppendLine("DECLARE @TRACE_FILE_ROLLOVER int");
                    sb.AppendLine("DECLARE @on bit");
                    sb.AppendLine("DECLARE @maxFileSize bigint");
                    sb.AppendLine("DECLARE @fileCount int");
                    sb.AppendLine("DECLARE @databaseId int");
                    sb.AppendLine("DECLARE @traceId int");
                    sb.AppendLine("DECLARE @databaseFilePath nvarchar(260)");
                    sb.AppendLine("SET @TRACE_FILE_ROLLOVER = 2");
                    sb.AppendLine("SET @on = 1");
                    // With TotalMaxSize 800 and Count 10, each rollover file is limited to 800 /
                    // 10 = 80, in the megabytes sp_trace_create takes, so the ten files hold at
                    // most 800 in total.
                    sb.AppendLine("SET @maxFileSize = " + (TraceFile.TotalMaxSize / TraceFile.Count).ToString());
                    sb.AppendLine("SET @fileCount = " + TraceFile.Count.ToString());
                    sb.AppendLine("SET @databaseId = db_id()");
                    // Keeps the data file's directory with its trailing backslash. For
                    // C:\Data\db.mdf, LEN is 14 and the reversed string has the backslash at
                    // position 7, so the length is 14 - 7 + 2 = 9. SUBSTRING from position 0 then
                    // yields the first eight characters, C:\Data\.
                    sb.AppendLine("SELECT TOP 1 @databaseFilePath = SUBSTRING(physical_name, 0, LEN(physical_name) - CHARINDEX(N'\\', REVERSE(physical_name)) + 2) from sys.database_files where type = 0");
                    // The new name is the prefix, the database name, the Guid, then the current
                    // date and time. Each created trace therefore gets a fresh name that still
                    // matches the patterns used by GetStatus and GetTraceFiles.
                    sb.AppendLine(string.Format("SET @traceFile = @databaseFilePath + {0}", TraceFile.GetNewNameSqlText(id)));
                    sb.AppendLine("EXECUTE sp_trace_create @traceId OUTPUT, @options = @TRACE_FILE_ROLLOVER, @tracefile = @traceFile, @maxfilesize = @maxFileSize, @stoptime = NULL, @filecount = @fileCount");
                    // The four event classes below share columns 14, 64, 8, 9, 12, 11 and 1, and
                    // class 42 also gets column 34. Class 82 is UserConfigurableEventClass, the
                    // class Trace writes.
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 14, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 64, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 8, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 9, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 12, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 11, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 1, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 34, @on");

                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 14, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 64, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 8, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 9, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 12, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 11, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 1, @on");

                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 14, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 64, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 8, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 9, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 12, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 11, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 1, @on");

                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 14, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 8, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 64, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 9, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 12, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 11, @on");
                    sb.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 1, @on");
                    // The first filter compares column 3 with the current database id. The next
                    // three compare columns 10, 11 and 34 with fixed text, and the loop below adds
                    // one more filter on column 34 for each excluded name.
                    sb.AppendLine("EXECUTE sp_trace_setfilter @traceId, 3, 0, 0, @databaseId");
                    sb.AppendLine("EXECUTE sp_trace_setfilter @traceId, 10, 0, 0, N'.Net SqlClient Data Provider'");
                    sb.AppendLine("EXECUTE sp_trace_setfilter @traceId, 11, 0, 1, N'sa'");
                    sb.AppendLine("EXECUTE sp_trace_setfilter @traceId, 34, 0, 7, N'sp_%'");
                    foreach (string excludedObjectName in options.ExcludedObjectNames)
                    {
                        // Single quotes are doubled because the name is pasted into an N'...'
                        // literal, so O'Brien becomes N'O''Brien'. A null entry formats as an
                        // empty string, giving N''.
                        string escapedObjectName = excludedObjectName == null ? null : excludedObjectName.Replace("'", "''");
                        sb.AppendFormat("EXECUTE sp_trace_setfilter @traceId, 34, 0, 1, N'{0}'", escapedObjectName).AppendLine();
                    }
                    // Status 1 starts the trace only after all events and filters are set, because
                    // sp_trace_setevent and sp_trace_setfilter work on a stopped trace.
                    sb.AppendLine("EXECUTE sp_trace_setstatus @traceId, 1");

                    string sql = sb.ToString();
                    using (SqlCommand command = SqlHelper.CreateCommand(sql))
                    {
                        // Receives the path built in the script. sp_trace_create gets that path
                        // without an extension, so ".trc" is appended for the caller. If the value
                        // comes back as DBNull, the as cast gives null and the result is just
                        // ".trc".
                        SqlParameter traceFileParameter = new SqlParameter("@traceFile", SqlDbType.NVarChar, 245);
                        traceFileParameter.Direction = ParameterDirection.Output;
                        command.Parameters.Add(traceFileParameter);
                        SqlContext.Pipe.ExecuteAndSend(command);
                        traceFile = (command.Parameters["@traceFile"].Value as string) + ".trc";
                    }
                }
                else if (!enabled)
                {
                    // The existing trace keeps its definition and files; only its status is set
                    // back to 1.
                    string sql = "EXECUTE sp_trace_setstatus @traceId, 1";
                    using (SqlCommand command = SqlHelper.CreateCommand(sql))
                    {
                        command.Parameters.Add(new SqlParameter("@traceId", traceId));
                        SqlContext.Pipe.ExecuteAndSend(command);
                    }
                }

                // Without Complete, the scope rolls back on dispose, and that also releases the
                // application lock.
                transaction.Complete();
            }

            return traceFile;
        }

        /// <summary>
        /// Disables SQL Server Trace.
        /// </summary>
        /// <param name="id">The unique identifier of the data collection configuration.</param>
        public static void Disable(Guid id)
        {
            // Takes the same lock and does the same lookup as Enable, so enabling and disabling
            // for one Guid do not interleave.
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                LockTraceStatus();
                int traceId = 0;
                bool enabled = false;
                GetStatus(out traceId, out enabled, id);
                // Status 0 only stops the trace; its definition stays in sys.traces. A later
                // Enable therefore finds a nonzero traceId and restarts the trace instead of
                // creating a new file. A missing or already stopped trace leaves nothing to do.
                if (traceId > 0)
                {
                    if (enabled)
                    {
                        string sql = "EXECUTE sp_trace_setstatus @traceId, 0";
                        using (SqlCommand command = SqlHelper.CreateCommand(sql))
                        {
                            command.Parameters.Add(new SqlParameter("@traceId", traceId));
                            SqlContext.Pipe.ExecuteAndSend(command);
                        }
                    }
                }
                transaction.Complete();
            }
        }

        /// <summary>
        /// The member's ordinal, 0, is used as the column index when GetTraceFiles fills its rows.
        /// </summary>
        [Table("TraceGetFilesResultset", true)]
        public enum TraceGetFilesResultset : int
        {
            [Column(SqlDbType.NVarChar, 245)]
            TraceFile
        }

        /// <summary>
        /// Lists this configuration's trace files as a one-column result set. The directory comes
        /// from the database's first file of type 0, and the file name pattern from
        /// TraceFile.GetNamePattern.
        /// </summary>
        public static void GetTraceFiles(Guid id)
        {
            StringBuilder commandText = new StringBuilder();
            commandText.AppendLine("SELECT TOP 1 @databaseFilePath = SUBSTRING(physical_name, 0, LEN(physical_name) - CHARINDEX(N'\\', REVERSE(physical_name)) + 2) from sys.database_files where type = 0");
            commandText.AppendLine("SET @databaseName = DB_NAME()");
            string databaseFilePath = null;
            string databaseName = null;
            string sql = commandText.ToString();
            using (SqlCommand command = SqlHelper.CreateCommand(sql))
            {
                command.Parameters.Add(new SqlParameter("@databaseFilePath", SqlDbType.NVarChar, 260) { Direction = ParameterDirection.Output});
                command.Parameters.Add(new SqlParameter("@databaseName", SqlDbType.NVarChar, 255) { Direction = ParameterDirection.Output});
                SqlContext.Pipe.ExecuteAndSend(command);
                databaseFilePath = (string)command.Parameters["@databaseFilePath"].Value;
                databaseName = (string)command.Parameters["@databaseName"].Value;
            }

            // Matches include files with a timestamp and a rollover suffix, because the pattern
            // has * between the Guid and .trc.
            string[] traceFilePaths = Directory.GetFiles(databaseFilePath, TraceFile.GetNamePattern(databaseName, id));
            // Plain string order would put X_10 before X_2. CompareTraceFileName keeps each
            // trace's files together and orders them X, X_2, X_10.
            Array.Sort(traceFilePaths, CompareTraceFileName);

            // Rows are streamed: one record is reused and overwritten for each path between
            // SendResultsStart and SendResultsEnd. An empty list still sends the column definition
            // with no rows.
            SqlDataRecord record = new SqlDataRecord(new SqlMetaData[] { new SqlMetaData("TraceFile", SqlDbType.NVarChar, 245) });
            SqlContext.Pipe.SendResultsStart(record);
            foreach (string traceFilePath in traceFilePaths)
            {
                record.SetString((int)TraceGetFilesResultset.TraceFile, traceFilePath);
                SqlContext.Pipe.SendResultsRow(record);
            }
            SqlContext.Pipe.SendResultsEnd();
        }

        /// <summary>
        /// Exports the SQL Trace data.
        /// </summary>
        /// <param name="traceFile">The trace file name to export from.</param>
        /// <param name="fromDateTime">The exporting start datetime.</param>
        /// <param name="toDateTime">The exporting end datetime.</param>
        /// <param name="sessionLoginNames">The session login names.</param>
        /// <param name="hostNames">The host client names.</param>
        /// <param name="includeRollOver">if set to <code>true</code> the rollover data is included.</param>
        public static void Export(string traceFile, DateTime fromDateTime, DateTime toDateTime, string sessionLoginNames, string hostNames, bool includeRollOver = false)
        {
            var loginNames = SqlHelper.MulitpleValueString.ConvertFromInput(sessionLoginNames);
            var hosts = SqlHelper.MulitpleValueString.ConvertFromInput(hostNames);

            StringBuilder commandText = new StringBuilder();
            commandText.AppendLine("SELECT StartTime, SessionLoginName, HostName, ClientProcessID, SPID, LoginName, TextData, ObjectName");
            // The second argument of fn_trace_gettable is the number of files to read. A value of
            // 1 reads only the named file, while includeRollOver reads up to TraceFile.Count, 10,
            // starting from that file.
            commandText.AppendLine(string.Format("FROM fn_trace_gettable(@traceFile, {0})", includeRollOver ? TraceFile.Count : 1));
            // BETWEEN includes both ends of the range.
            commandText.AppendLine("WHERE StartTime BETWEEN @fromDateTime AND @toDateTime");
            // Each column name is passed identically to BuildWhereInClause here and to
            // AddWhereInClauseParameters below, with the same list from ConvertFromInput.
            commandText.AppendLine(SqlHelper.MulitpleValueString.BuildWhereInClause("AND {0}", "SessionLoginName", loginNames));
            commandText.AppendLine(SqlHelper.MulitpleValueString.BuildWhereInClause("AND {0}", "HostName", hosts));

            string sql = commandText.ToString();
            using (SqlCommand command = SqlHelper.CreateCommand(sql))
            {
                // A null file name is sent as DBNull.
                command.Parameters.Add(new SqlParameter("@traceFile", SqlDbType.NVarChar, 260) { Value = (object)traceFile ?? DBNull.Value, Direction = ParameterDirection.Input });
                // Both bounds are converted to local time before comparison. Under
                // DateTime.ToLocalTime, Utc values are shifted, Local values stay as they are, and
                // Unspecified values are treated as Utc.
                command.Parameters.Add(new SqlParameter("@fromDateTime", fromDateTime.ToLocalTime()) { Direction = ParameterDirection.Input });
                command.Parameters.Add(new SqlParameter("@toDateTime", toDateTime.ToLocalTime()) { Direction = ParameterDirection.Input});
                SqlHelper.MulitpleValueString.AddWhereInClauseParameters(command, "SessionLoginName", loginNames);
                SqlHelper.MulitpleValueString.AddWhereInClauseParameters(command, "HostName", hosts);
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Send a message to the activity log.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        public static void Trace(this SqlConnection connection, string format, params object[] args)
        {
            // string.Format runs before any try block, so a bad format string throws to the
            // caller. Text with literal braces belongs in the overload that takes only a message.
            string message = string.Format(format, args);

            // Inside SQL Server, the message becomes trace events on a context connection, reusing
            // the caller's connection if it is one. Outside SQL Server it goes to TraceHandler,
            // and it is dropped when no handler is set.
            if (SqlContext.IsAvailable)
            {
                if (IsContextConnection(connection))
                {
                    WriteWithContextConnection(connection, message);
                }
                else
                {
                    WriteWithNewContextConnection(message);
                }
            }
            else
            {
                if (SqlHelper.Settings.TraceHandler != null)
                {
                    SqlHelper.Settings.TraceHandler(message);
                }
            }
        }

        /// <summary>
        /// Send a message to the activity log.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="message">The message.</param>
        public static void Trace(this SqlConnection connection, string message)
        {
            // Routes the message the same way as the formatting overload, using the message as it
            // is.
            if (SqlContext.IsAvailable)
            {
                if (IsContextConnection(connection))
                {
                    WriteWithContextConnection(connection, message);
                }
                else
                {
                    WriteWithNewContextConnection(message);
                }
            }
            else
            {
                if (SqlHelper.Settings.TraceHandler != null)
                {
                    SqlHelper.Settings.TraceHandler(message);
                }
            }
        }

        private static bool IsContextConnection(SqlConnection connection)
        {
            // Only an exact case-insensitive match counts. "Context Connection=True" is reused,
            // but a string with extra spaces or keywords is not, and Trace then opens its own
            // context connection.
            return connection != null && string.Compare(connection.ConnectionString, "context connection=true", true) == 0;
        }

        /// <summary>
        /// Shared by Enable and Disable as the sp_getapplock resource, which here is
        /// Zalmevik.DirectAudit.Common.SqlClr.SqlTrace.StatusLock.
        /// </summary>
        private static readonly string TraceStatusLockName = typeof(SqlTrace).FullName + ".StatusLock";

        private static void WriteWithNewContextConnection(string message)
        {
            try
            {
                // Opening and disposing its own context connection leaves the caller's connection
                // untouched. Errors from opening go to HandleWriteException, as write errors do.
                using (SqlConnection contextConnection = new SqlConnection("context connection=true"))
                {
                    contextConnection.Open();
                    WriteWithContextConnection(contextConnection, message);
                }
            }
            catch (Exception exception)
            {
                HandleWriteException(exception);
            }
        }

        private static void WriteWithContextConnection(SqlConnection contextConnection, string message)
        {
            try
            {
                int length = message.Length;
                // For example, a 300-character message becomes pieces of 128, 128 and 44
                // characters, each written as a separate event in order, while a message of 128
                // characters or fewer goes out whole. A null message throws at Length and lands in
                // the catch below.
                if (length <= MaxTracingChars)
                {
                    GenerateTraceEvent(contextConnection, message);
                }
                else
                {
                    // Split a long message to several messages.
                    int startIndex = 0;
                    int count = 0;
                    string tempMessage = null;
                    while (startIndex < length)
                    {
                        // The last piece takes only what remains, so Substring never reads past
                        // the end.
                        count = (startIndex + MaxTracingChars > length) ? (length - startIndex) : MaxTracingChars;
                        tempMessage = message.Substring(startIndex, count);
                        GenerateTraceEvent(contextConnection, tempMessage);
                        startIndex += MaxTracingChars;
                    }
                }
            }
            catch (Exception exception)
            {
                HandleWriteException(exception);
            }
        }

        private static void GenerateTraceEvent(SqlConnection contextConnection, string message)
        {
            // The command is built on the given context connection and run with ExecuteNonQuery
            // rather than through SqlContext.Pipe.
            using (SqlCommand command = SqlHelper.CreateCommand(contextConnection, "sp_trace_generateevent"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("@event_class", UserConfigurableEventClass));
                command.Parameters.Add(new SqlParameter("@userinfo", message));
                command.ExecuteNonQuery();
            }
        }

        private static void LockTraceStatus()
        {
            // Exclusive mode makes a second caller wait until the first one's transaction ends.
            // This must run inside the TransactionScope of Enable or Disable, since the lock is
            // owned by the transaction by default.
            string sql = "EXECUTE sp_getapplock @Resource = @traceStatusLockName, @LockMode = 'Exclusive';";
            using (SqlCommand command = SqlHelper.CreateCommand(sql))
            {
                command.Parameters.Add(new SqlParameter("@traceStatusLockName", TraceStatusLockName)); 
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Files are ordered by group name, ignoring case. Within a group the shorter name comes
        /// first, and names of equal length are ordered by case-insensitive text.
        /// </summary>
        private static int CompareTraceFileName(string path1, string path2)
        {
            string fileName1 = Path.GetFileNameWithoutExtension(path1);
            string fileName2 = Path.GetFileNameWithoutExtension(path2);

            int compareResult = string.Compare(GetTraceGroupName(fileName1), GetTraceGroupName(fileName2), true);
            if (compareResult == 0)
            {
                int lengthDifference = fileName1.Length - fileName2.Length;
                compareResult = (lengthDifference == 0) ? string.Compare(fileName1, fileName2, true) : lengthDifference;
            }
            return compareResult;
        }

        private static string GetTraceGroupName(string fileName)
        {
            // Strips a trailing underscore and its digits, so "Trace_12" becomes "Trace". A bare
            // trailing "_" is removed as well, since * allows zero digits.
            return Regex.Replace(fileName, @"_[0-9]*$", string.Empty);
        }

        private static class TraceFile
        {
            /// <summary>
            /// Count is used both as the file count for sp_trace_create and as the rollover read
            /// count in Export, so changing it changes both.
            /// </summary>
            public static readonly int TotalMaxSize = 800;
            public static readonly int Count = 10;
            public static readonly string TraceFilePrefix = "Zalmevik.DirectAudit.";

            public static string GetNewNameSqlText(Guid id)
            {
                // CONVERT style 112 yields the date as yyyymmdd and style 114 the time as
                // hh:mi:ss:mmm. Removing the colons leaves only digits in the timestamp part of
                // the name.
                return string.Format("N'{0}' + DB_NAME() + N'{1}' + CONVERT(VARCHAR, GETDATE(),112) + REPLACE(CONVERT(VARCHAR, GETDATE(),114),':','')", TraceFilePrefix, id);
            }

            public static string GetPathSqlPatternText(Guid id)
            {
                // The surrounding % signs make the LIKE match the name anywhere in the full path,
                // whatever directory and suffix it has.
                return string.Format("N'%{0}' + DB_NAME() + N'{1}%'", TraceFilePrefix, id);
            }

            public static string GetNamePattern(string databaseName, Guid id)
            {
                // Used with Directory.GetFiles, where * matches the timestamp and any rollover
                // suffix. It needs the database name and the Guid to format the same way as in
                // GetNewNameSqlText.
                return string.Format("{0}{1}{2}*.trc", TraceFilePrefix, databaseName, id);
            }
        }

        /// <summary>
        /// Enable iterates ExcludedObjectNames, so the list must not be null; it starts out empty.
        /// </summary>
        public class SqlTraceOptions
        {
            public IList<string> ExcludedObjectNames
            {
                get
                {
                    return m_excludedObjectNames;
                }

                set
                {
                    m_excludedObjectNames = value;
                }
            }

            private IList<string> m_excludedObjectNames = new List<string>();
        }

        private static void HandleWriteException(Exception exception)
        {
            return;
        }
    }
}
