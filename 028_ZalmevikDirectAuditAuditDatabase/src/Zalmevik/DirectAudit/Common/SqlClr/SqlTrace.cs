/*
 * Manages a server-side SQL trace for the current database from inside SQL CLR, and writes
 * messages into traces. One trace exists per database and Guid; it is found by matching its file
 * path in sys.traces, so GetStatus, Enable and Disable share no state beyond the server itself.
 * Enable and Disable take an application lock inside a transaction scope before reading the
 * status, so their check-then-act steps run one at a time. GetTraceFiles lists the rollover files
 * and Export reads rows back through fn_trace_gettable. The Trace extension methods split messages
 * into 128-character pieces and raise them as trace events, or hand them to a configured handler
 * outside SQL CLR.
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
    #region SqlTrace

    public static class SqlTrace
    {
        #region TraceFile

        /// <summary>
        /// Builds the trace file name in three forms from the same prefix, database name and Guid.
        /// The SQL name for creation, the LIKE pattern for sys.traces and the file-system wildcard
        /// must stay consistent, or existing traces and files will no longer be found.
        /// </summary>
        private static class TraceFile
        {
            public static readonly int TotalMaxSize = 800;

            public static readonly int Count = 10;

            public static readonly string TraceFilePrefix = "Zalmevik.DirectAudit.";

            /// <summary>
            /// Yields prefix + DB_NAME() + Guid + yyyymmdd (style 112) + hhmissmmm (style 114 with
            /// colons removed). These fixed-width date and time parts make file groups from later
            /// starts sort after earlier ones.
            /// </summary>
            public static string GetNewNameSqlText(Guid id)
            {
                return string.Format("N'{0}' + DB_NAME() + N'{1}' + CONVERT(VARCHAR, GETDATE(),112) + REPLACE(CONVERT(VARCHAR, GETDATE(),114),':','')", TraceFilePrefix, id.ToString());
            }

            /// <summary>
            /// The leading and trailing % let the pattern match the full path and any timestamp or
            /// rollover suffix after the Guid.
            /// </summary>
            public static string GetPathSqlPatternText(Guid id)
            {
                return string.Format("N'%{0}' + DB_NAME() + N'{1}%'", TraceFilePrefix, id.ToString());
            }

            /// <summary>
            /// The trailing * covers the timestamp and any _N rollover suffix before .trc.
            /// </summary>
            public static string GetNamePattern(string databaseName, Guid id)
            {
                return string.Format("{0}{1}{2}*.trc", TraceFilePrefix, databaseName, id.ToString());
            }
        }

        #endregion

        #region Constants

        public const string MASKED_TRACE_VALUE = "****************";

        #endregion

        #region Enumerations

        /// <summary>
        /// The member's value 0 serves as the column ordinal in GetTraceFiles; the size of 245
        /// equals the 260 - 15 used there.
        /// </summary>
        [Table("TraceGetFilesResultset", true)]
        public enum TraceGetFilesResultset
        {
            [Column(SqlDbType.NVarChar, 245)]
            TraceFile,
        }

        #endregion


        #region Subtypes

        /// <summary>
        /// Enable adds one exclusion filter to the new trace for each name in this list.
        /// </summary>
        public class SqlTraceOptions
        {
            private IList<string> m_excludedObjectNames = new List<string>();

            public IList<string> ExcludedObjectNames
            {
                get { return m_excludedObjectNames; }
                set { m_excludedObjectNames = value; }
            }
        }

        #endregion
        #region Static Fields

        /// <summary>
        /// Uses the full type name so the same lock resource is taken by every Enable and Disable
        /// call across sessions.
        /// </summary>
        private static readonly string TraceStatusLockName = typeof(SqlTrace).FullName + ".StatusLock";

        #endregion

        #region Public Members

        /// <summary>
        /// Reports traceId 0 and enabled false when no non-default trace path matches the pattern
        /// for this database and Guid.
        /// </summary>
        public static void GetStatus(out int traceId, out bool enabled, Guid id)
        {
            var text = new StringBuilder();
            text.AppendLine("SELECT TOP 1 @traceId = id, @enabled = status");
            text.AppendLine("FROM sys.traces");
            text.AppendLine("WHERE is_default = 0 AND path LIKE " + TraceFile.GetPathSqlPatternText(id));
            // When no row matches, the variables stay NULL; ISNULL turns them into 0 so the casts
            // below do not meet DBNull.
            text.AppendLine("SET @traceId = ISNULL(@traceId, 0)");
            text.AppendLine("SET @enabled = ISNULL(@enabled, 0)");

            var sql = text.ToString();
            using (var command = SqlHelper.CreateCommand(sql))
            {
                command.Parameters.Add(new SqlParameter("@traceId", SqlDbType.Int) { Direction = ParameterDirection.Output });
                command.Parameters.Add(new SqlParameter("@enabled", SqlDbType.Bit) { Direction = ParameterDirection.Output });

                SqlContext.Pipe.ExecuteAndSend(command);

                // Output parameter values are readable only after the command has executed.
                traceId = (int)command.Parameters["@traceId"].Value;
                enabled = (bool)command.Parameters["@enabled"].Value;
            }
        }


        /// <summary>
        /// Creates and starts the trace if none exists, restarts it if it is stopped, and does
        /// nothing if it is running. Only the creation path returns the new file name; otherwise
        /// the result is an empty string.
        /// </summary>
        public static string Enable(SqlTraceOptions options, Guid id)
        {
            var traceFile = string.Empty;

            // A null options argument is treated as an empty exclusion list.
            options = (options == null) ? new SqlTraceOptions() : options;

            using (var transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                // sp_getapplock defaults to a transaction-owned lock, so the lock lasts until this
                // scope ends. Without it, two callers could both see traceId 0 and each create a
                // trace.
                LockTraceStatus();

                var traceId = 0;
                var enabled = false;
                GetStatus(out traceId, out enabled, id);

                if (traceId == 0)
                {
                    var sql = new StringBuilder();
                    sql.AppendLine("DECLARE @TRACE_FILE_ROLLOVER int");
                    sql.AppendLine("DECLARE @on bit");
                    sql.AppendLine("DECLARE @maxFileSize bigint");
                    sql.AppendLine("DECLARE @fileCount int");
                    sql.AppendLine("DECLARE @databaseId int");
                    sql.AppendLine("DECLARE @traceId int");
                    sql.AppendLine("DECLARE @databaseFilePath nvarchar(260)");
                    sql.AppendLine("SET @TRACE_FILE_ROLLOVER = 2");
                    sql.AppendLine("SET @on = 1");
                    // Integer division: 800 / 10 gives 80.
                    sql.AppendLine("SET @maxFileSize = " + (TraceFile.TotalMaxSize / TraceFile.Count));
                    sql.AppendLine("SET @fileCount = " + TraceFile.Count);
                    sql.AppendLine("SET @databaseId = db_id()");
                    // Takes the folder of the first data file, including its trailing backslash.
                    // For physical_name C:\Data\db.mdf: LEN is 14, the last backslash is 7th from
                    // the end, 14 - 7 + 2 = 9, and SUBSTRING from 0 for 9 returns the 8 characters
                    // C:\Data\.
                    sql.AppendLine("SELECT TOP 1 @databaseFilePath = SUBSTRING(physical_name, 0, LEN(physical_name) - CHARINDEX(N'\\', REVERSE(physical_name)) + 2) from sys.database_files where type = 0");
                    // @traceFile has no extension here; it is declared as an output parameter of
                    // the command below, not in this batch.
                    sql.AppendLine(string.Format("SET @traceFile = @databaseFilePath + {0}", TraceFile.GetNewNameSqlText(id)));
                    sql.AppendLine("EXECUTE sp_trace_create @traceId OUTPUT, @options = @TRACE_FILE_ROLLOVER, @tracefile = @traceFile, @maxfilesize = @maxFileSize, @stoptime = NULL, @filecount = @fileCount");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 14, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 64, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 8, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 9, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 12, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 11, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 1, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 42, 34, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 14, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 64, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 8, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 9, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 12, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 11, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 44, 1, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 14, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 64, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 8, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 9, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 12, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 11, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 162, 1, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 14, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 8, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 64, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 9, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 12, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 11, @on");
                    sql.AppendLine("EXECUTE sp_trace_setevent @traceId, 82, 1, @on");
                    // These fixed filters use the current database id, the client name, the sa
                    // login and the sp_% object-name pattern.
                    sql.AppendLine("EXECUTE sp_trace_setfilter @traceId, 3, 0, 0, @databaseId");
                    sql.AppendLine("EXECUTE sp_trace_setfilter @traceId, 10, 0, 0, N'.Net SqlClient Data Provider'");
                    sql.AppendLine("EXECUTE sp_trace_setfilter @traceId, 11, 0, 1, N'sa'");
                    sql.AppendLine("EXECUTE sp_trace_setfilter @traceId, 34, 0, 7, N'sp_%'");
                    foreach (var excludedObjectName in options.ExcludedObjectNames)
                    {
                        // Doubling single quotes keeps each name inside its N'...' literal; a null
                        // entry becomes an empty-string filter.
                        sql.AppendFormat("EXECUTE sp_trace_setfilter @traceId, 34, 0, 1, N'{0}'", (excludedObjectName ?? string.Empty).Replace("'", "''"));
                        sql.AppendLine();
                    }
                    // Starts the trace once its events and filters are set.
                    sql.AppendLine("EXECUTE sp_trace_setstatus @traceId, 1");

                    var temp = sql.ToString();
                    using (var command = SqlHelper.CreateCommand(temp))
                    {
                        // The output parameter is 260 - 15 characters long and also carries the
                        // generated path into the batch.
                        var parameter = new SqlParameter("@traceFile", SqlDbType.NVarChar, (260 - 15));
                        parameter.Direction = ParameterDirection.Output;
                        command.Parameters.Add(parameter);

                        SqlContext.Pipe.ExecuteAndSend(command);

                        // Appends .trc to the name returned by the batch to give the file name
                        // passed back to the caller.
                        traceFile = string.Format("{0}.trc", (command.Parameters["@traceFile"].Value as string));
                    }
                }
                else
                {
                    // A running trace is left alone; a stopped one is restarted and keeps its
                    // original file, so traceFile stays empty.
                    if (!enabled)
                    {
                        var sql = "EXECUTE sp_trace_setstatus @traceId, 1";
                        using (SqlCommand command = SqlHelper.CreateCommand(sql))
                        {
                            command.Parameters.Add(new SqlParameter("@traceId", traceId));

                            SqlContext.Pipe.ExecuteAndSend(command);
                        }
                    }
                }

                // Without Complete the scope rolls back when disposed, which also releases the
                // application lock.
                transaction.Complete();
            }

            return traceFile;
        }


        /// <summary>
        /// Stops a running trace under the same lock as Enable. Status 0 stops the trace without
        /// removing its definition, so a later Enable finds a non-zero id and restarts that trace.
        /// </summary>
        public static void Disable(Guid id)
        {
            using (var transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                LockTraceStatus();

                var traceId = 0;
                var enabled = false;
                GetStatus(out traceId, out enabled, id);

                if (traceId > 0 && enabled)
                {
                    var sql = "EXECUTE sp_trace_setstatus @traceId, 0";
                    using (SqlCommand command = SqlHelper.CreateCommand(sql))
                    {
                        command.Parameters.Add(new SqlParameter("@traceId", traceId));

                        SqlContext.Pipe.ExecuteAndSend(command);
                    }
                }

                transaction.Complete();
            }
        }


        /// <summary>
        /// Returns one row per trace file for this database and Guid, ordered by
        /// CompareTraceFileName. If no files match, an empty result set is still sent.
        /// </summary>
        public static void GetTraceFiles(Guid id)
        {
            var text = new StringBuilder();
            // Uses the same folder expression as Enable, so the search runs in the folder where
            // the trace files were created.
            text.AppendLine("SELECT TOP 1 @databaseFilePath = SUBSTRING(physical_name, 0, LEN(physical_name) - CHARINDEX(N'\\', REVERSE(physical_name)) + 2) from sys.database_files where type = 0");
            text.AppendLine("SET @databaseName = DB_NAME()");

            string databaseFilePath;
            string databaseName;
            using (var command = SqlHelper.CreateCommand(text.ToString()))
            {
                command.Parameters.Add(new SqlParameter("@databaseFilePath", SqlDbType.NVarChar, (260)) { Direction = ParameterDirection.Output });
                command.Parameters.Add(new SqlParameter("@databaseName", SqlDbType.NVarChar, (255)) { Direction = ParameterDirection.Output });

                SqlContext.Pipe.ExecuteAndSend(command);

                databaseFilePath = (string)command.Parameters["@databaseFilePath"].Value;
                databaseName = (string)command.Parameters["@databaseName"].Value;
            }

            // Searches only the data-file folder itself, not its subfolders.
            var traceFiles = Directory.GetFiles(databaseFilePath, TraceFile.GetNamePattern(databaseName, id), SearchOption.TopDirectoryOnly);
            Array.Sort(traceFiles, CompareTraceFileName);

            // One reusable record is filled and sent for each row; the column length matches the
            // output parameter size in Enable.
            var record = new SqlDataRecord(new SqlMetaData("TraceFile", SqlDbType.NVarChar, (260 - 15)));

            SqlContext.Pipe.SendResultsStart(record);

            foreach (var traceFile in traceFiles)
            {
                record.SetString(((int)TraceGetFilesResultset.TraceFile), traceFile);
                SqlContext.Pipe.SendResultsRow(record);
            }

            SqlContext.Pipe.SendResultsEnd();
        }


        /// <summary>
        /// Exports records from trace file
        /// </summary>
        public static void Export(
            string traceFile, DateTime fromDateTime, DateTime toDateTime,
            string sessionLoginNames, string hostNames, 
            bool includeRollOver = false)
        {
            // Each list is used both to build the IN clauses and to add their parameters, so the
            // text and the parameters come from the same input.
            var sessionLoginNameList = SqlHelper.MulitpleValueString.ConvertFromInput(sessionLoginNames);
            var hostNameList = SqlHelper.MulitpleValueString.ConvertFromInput(hostNames);

            var text = new StringBuilder();
            text.AppendLine("SELECT StartTime, SessionLoginName, HostName, ClientProcessID, SPID, LoginName, TextData, ObjectName");
            // Quotes in the path are doubled because the path is placed in the SQL text. With
            // includeRollOver the function reads up to Count (10) files; otherwise it reads just
            // the named file.
            text.AppendLine(string.Format("FROM fn_trace_gettable('{0}', {1})", (traceFile ?? string.Empty).Replace("'", "''"), includeRollOver ? TraceFile.Count : 1));
            text.AppendLine("WHERE StartTime BETWEEN @fromDateTime AND @toDateTime");
            text.AppendLine(SqlHelper.MulitpleValueString.BuildWhereInClause("AND {0}", "SessionLoginName", sessionLoginNameList));
            text.AppendLine(SqlHelper.MulitpleValueString.BuildWhereInClause("AND {0}", "HostName", hostNameList));

            var query = text.ToString();
            using (var command = SqlHelper.CreateCommand(query))
            {
                // Both bounds are converted with ToLocalTime before they are compared with
                // StartTime in the BETWEEN clause.
                command.Parameters.Add(new SqlParameter("@fromDateTime", fromDateTime.ToLocalTime()) { Direction = ParameterDirection.Input });
                command.Parameters.Add(new SqlParameter("@toDateTime", toDateTime.ToLocalTime()) { Direction = ParameterDirection.Input });
                SqlHelper.MulitpleValueString.AddWhereInClauseParameters(command, "SessionLoginName", sessionLoginNameList);
                SqlHelper.MulitpleValueString.AddWhereInClauseParameters(command, "HostName", hostNameList);

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Must run inside an open transaction, because the lock is transaction-owned and is
        /// released only when that transaction ends.
        /// </summary>
        private static void LockTraceStatus()
        {
            var sql = "EXECUTE sp_getapplock @Resource = @traceStatusLockName, @LockMode = 'Exclusive';";
            using (SqlCommand command = SqlHelper.CreateCommand(sql))
            {
                command.Parameters.Add(new SqlParameter("@traceStatusLockName", TraceStatusLockName));

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }


        /// <summary>
        /// Orders trace files first by group, meaning the name with any trailing _digits removed.
        /// Within a group, shorter names come first. So abc precedes abc_2, and abc_2 precedes
        /// abc_10 because it is one character shorter, which gives numeric order.
        /// </summary>
        private static int CompareTraceFileName(string path1, string path2)
        {
            var fileName1 = Path.GetFileNameWithoutExtension(path1);
            var fileName2 = Path.GetFileNameWithoutExtension(path2);

            // compares the group name of file name
            var result = string.Compare(GetTraceGroupName(fileName1), GetTraceGroupName(fileName2), true);
            if (result == 0)
            {
                // places the file without sequence number firstly
                var length = fileName1.Length - fileName2.Length;
                // Names of equal length fall back to a case-insensitive ordinal-like comparison,
                // so abc_3 comes before abc_4.
                result = (length == 0) ? string.Compare(fileName1, fileName2, true) : length;
            }

            return result;
        }

        /// <summary>
        /// The pattern also removes a bare trailing underscore, since [0-9]* may match zero digits;
        /// for example, name_12 becomes name.
        /// </summary>
        private static string GetTraceGroupName(string fileName)
        {
            return Regex.Replace(fileName, "_[0-9]*$", string.Empty);
        }
        #endregion

        #region Inner Methods

        /// <summary>
        /// Both write paths send failures here, so a failed trace write never reaches the caller of
        /// Trace.
        /// </summary>
        private static void HandleWriteException(Exception exception)
        {
            // Avoid to block tracing, so ignore this exception.
        }

        #region Tracing

        /// <summary>
        /// Formats the message first, then writes it through the given context connection or a new
        /// one inside SQL CLR. Outside SQL CLR it goes to SqlHelper.Settings.TraceHandler, and it
        /// is dropped if that handler is null.
        /// </summary>
        public static void Trace(this SqlConnection connection, string format, params object[] args)
        {
            var message = string.Format(format, args);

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
        /// Routes a message in the same way as the formatting overload, without calling
        /// string.Format.
        /// </summary>
        public static void Trace(this SqlConnection connection, string message)
        {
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
        /// Matches only the exact string context connection=true, ignoring case; any other spelling
        /// is treated as an ordinary connection and gets a new context connection.
        /// </summary>
        private static bool IsContextConnection(SqlConnection connection)
        {
            return (connection != null && string.Compare(connection.ConnectionString, "context connection=true", true) == 0);
        }


        /// <summary>
        /// Opens its own context connection for callers whose connection cannot raise events in the
        /// current context, and disposes it after the write.
        /// </summary>
        private static void WriteWithNewContextConnection(string message)
        {
            try
            {
                using (var context = new SqlConnection("context connection=true"))
                {
                    context.Open();
                    WriteWithContextConnection(context, message);
                }
            }
            catch (Exception exception)
            {
                HandleWriteException(exception);
            }
        }


        /// <summary>
        /// Writes a message as one event when it is at most 128 characters long, and otherwise as
        /// consecutive 128-character pieces.
        /// </summary>
        private static void WriteWithContextConnection(SqlConnection contextConnection, string message)
        {
            try
            {
                var length = message.Length;
                if (length <= 128)
                {
                    GenerateTraceEvent(contextConnection, message);
                }
                else
                {
                    var currentIndex = 0;
                    var toLength = 0;
                    var partMessge = null as string;

                    while (currentIndex < length)
                    {
                        // The last piece takes only the remainder: a 300-character message gives
                        // pieces at 0, 128 and 256, with lengths 128, 128 and 44.
                        toLength = (currentIndex + 128 > length) ? (length - currentIndex) : 128;
                        partMessge = message.Substring(currentIndex, toLength);

                        GenerateTraceEvent(contextConnection, partMessge);

                        currentIndex += 128;
                    }
                }
            }
            catch (Exception exception)
            {
                HandleWriteException(exception);
            }
        }

        /// <summary>
        /// Raises a user trace event with the message as user info. The trace built in Enable
        /// subscribes to event class 82, so these messages can appear in its files.
        /// </summary>
        private static void GenerateTraceEvent(SqlConnection contextConnection, string message)
        {
            using (var command = SqlHelper.CreateCommand(contextConnection, "sp_trace_generateevent"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("@event_class", 82));
                command.Parameters.Add(new SqlParameter("@userinfo", message));
                command.ExecuteNonQuery();
            }
        }

        #endregion

        #endregion
    }
    #endregion
}
