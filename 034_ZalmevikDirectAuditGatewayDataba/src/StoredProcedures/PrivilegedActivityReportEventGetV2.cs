/*
 * Builds and runs, inside SQL Server's CLR host, one UNION query that gathers privileged activity
 * from three sources and streams the rows back ordered by activity time. The sources are Unix
 * commands starting with dzdo or sudo, Windows wash events on desktops other than the default one,
 * and audit trail events. The stored procedure entry checks the client version and audit rights,
 * and turns those rights into per-platform WHERE fragments. It then adds optional user, machine,
 * time and event-type filters, runs the query against the audit store database that the rights
 * object resolves, and relays each row through one reused SqlDataRecord. That record's shape comes
 * from GetColumns, whose order must match the positional columns of the three select lists. The
 * client-side Execute method first looks up the audit store database and its audit store through
 * two other stored procedures, then calls this procedure by name and converts each row using the
 * same column order.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    using Query.Predicates;
    using Tables;
    using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;

    /// <summary>
    /// Class PrivilegedActivityReportEventGetV2.
    /// </summary>
    [ContainsStoredProcedure]
    public class PrivilegedActivityReportEventGetV2
    {
        /// <summary>
        /// The zalmevik suite productname
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";

        /// <summary>
        /// The DZ windows category
        /// </summary>
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        /// <summary>
        /// Default desktop name must be single-quoted
        /// </summary>
        private const string defaultDesktop = "'Default'";

        /// <summary>
        /// Gets the wash event select list.
        /// </summary>
        /// <returns></returns>
        private static string GetWashEventSelectList()
        {
            // Seven columns here; the main query appends the eighth, RoleUsed, as a correlated
            // subquery. The raw SystemTime is passed through dbo.BigIntToDateTimeFunction and
            // aliased ActivityTime, the name the final ORDER BY sorts on.
            string selectList = "Session.UserName" + ","
                + "Session.MachineName" + ", "
                + "dbo.BigIntToDateTimeFunction(" + "WashEvent.SystemTime" + ") "
                + "AS " + "ActivityTime" + ", "
                + "WashEvent.Module" + ", "
                + "WashEvent.Text" + ", "
                + "WashEvent.Event" + ", "
                + "DesktopInfo.DesktopName";
            return selectList;
        }

        /// <summary>
        /// Gets the command select list.
        /// </summary>
        /// <returns></returns>
        private static string GetCommandSelectList()
        {
            // Command rows put the command text in the fourth slot and fill the rest with
            // constants: the literal '$unix-command$' in the text slot, a zero tinyint in the
            // event slot, and 'n/a' for desktop and role. This gives eight positions that line up
            // with the other two branches.
            string selectList = "Session.UserName" + ","
                + "Session.MachineName" + ", "
                + "Command.Time" + " "
                + "AS ActivityTime" + ", "
                + "Command.Command" + ", "
                + "'$unix-command$'" + ", "
                + "Convert(tinyint, 0)" + ", "
                + "'n/a'" + ", "
                + "'n/a'";

            return selectList;
        }

        /// <summary>
        /// Gets the audit event select list.
        /// </summary>
        /// <returns></returns>
        private static string GetAuditEventSelectList()
        {
            // Audit trail rows carry their parameters in the fourth slot and the event's format
            // string in the text slot. They put a zero tinyint in the event slot, the literal
            // '$desktop-name$' in the desktop slot and 'n/a' as the role.
            string selectList = "AuditTrailEvent.Username" + ", "
                + "AuditTrailEvent.Machine" + ", "
                + "AuditTrailEvent.EventTime" + " " + "AS ActivityTime" + ", "
                + "AuditTrailEvent.Parameters" + ", "
                + "AuditEventStrings.FormatString" + ", "
                + "Convert(tinyint, 0)" + ", "
                + "'$desktop-name$'" + ", "
                + "'n/a'";
            return selectList;
        }

        /// <summary>
        /// Sends out the user activity report event from gateway to audit server.
        /// </summary>
        /// <param name="clientVersion">client version</param>
        /// <param name="user">user name, - NULL - not specified</param>
        /// <param name="machine">machine name, - NULL - not specified</param>
        /// <param name="timeSqlWashEvent">time sql for wash event, - NULL - not specified</param>
        /// <param name="timeSqlCommand">time sql for command, - NULL - not specified</param>
        /// <param name="timeSqlAuditEvent">time sql for audit event, - NULL - not specified</param>
        /// <param name="eventType">event Type</param>        
        /// <param name="auditStoreId">audit store id</param>
        /// <param name="auditDatabaseId">audit store database id</param>
        [SqlProcedure(Name = "PrivilegedActivityReportEventGetV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSqlWashEvent,
            string timeSqlCommand, string timeSqlAuditEvent, string eventType, int auditStoreId, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Built over the context connection, so the rights are read through the calling
            // session's own in-process connection rather than a new login.
            AccessRight accessRights = new AccessRight("context connection=true");

            if (!accessRights.CanPerformAudit)
            {
                // Raise access denied exception
                byte errorNumber = 127; // Access Denied
                // In RAISERROR(message, severity, state) the 127 fills the state argument, and 16
                // is the severity of a user-correctable error.
                string raiseErrorSql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorNumber);

                using (SqlCommand command = SqlHelper.CreateCommand(raiseErrorSql))
                {
                    // ExecuteAndSend runs the statement on the context connection and relays the
                    // resulting error message straight to the caller.
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }

            // WHERE fragments that limit sessions to audit trails the caller may read in this
            // database, one for Windows sessions and one for Unix sessions, used by the wash-event
            // and command branches respectively.
            string winSession = accessRights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                typeof(GatewayDatabase.Query.TargetTypes.WindowsAudit));
            string unixSession = accessRights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                typeof(GatewayDatabase.Query.TargetTypes.UnixAudit));

            // The same lookups with the extra true argument, used for the audit trail event
            // branch.
            string winEvent = accessRights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                typeof(GatewayDatabase.Query.TargetTypes.WindowsAudit), true);
            string unixEvent = accessRights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                typeof(GatewayDatabase.Query.TargetTypes.UnixAudit), true);

            // The two event fragments are joined with OR because audit trail events from either
            // platform belong in the same branch.
            string accessRightsWhereClause = "(" + winEvent + "OR" + unixEvent + ")";

            // Built unconditionally, but appended to the audit trail branch only when eventType is
            // non-empty.
            string eventGroupSql = AuditEventGetEvent.BuildAuditTrailEventGroupSql(eventType);

            // The three lists must stay positionally aligned at eight columns each, counting the
            // RoleUsed subquery added to the wash branch. UNION pairs columns by position, and
            // PublishDataRecord copies reader columns by index into the record built from
            // GetColumns.
            string washEventSelectList      = GetWashEventSelectList();
            string commandSelectList        = GetCommandSelectList();
            string auditEventSelectList     = GetAuditEventSelectList();

            // Three parenthesised SELECTs joined by UNION, which also drops duplicate rows; result
            // names come from the first (command) branch, so ORDER BY ActivityTime sorts
            // everything. The command branch keeps only commands beginning 'dzdo ' or 'sudo '. The
            // wash branch keeps events 1, 3, 4 and 12 on non-'Default' desktops, where the desktop
            // GUID matched a parameter at position 4 or matched no audit event; RoleUsed is that
            // event's position-0 parameter. Null or empty filters are skipped; user and machine
            // values are escaped and wrapped as N'...' literals.
            string strSql = SqlHelper.Build(
                // commands        
                "(SELECT", commandSelectList,
                "FROM", typeof(Command),
                "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", Command.SessionId,
                "LEFT JOIN", typeof(Status), "ON", Status.SessionId, "=", Session.SessionId,
                "LEFT JOIN", typeof(SessionDetail), "ON", SessionDetail.SessionId, "=", Session.SessionId,
                "LEFT JOIN", typeof(RawData), "ON", RawData.SessionId, "=", Session.SessionId,
                "WHERE", unixSession,
                "AND (", Command.Command, "LIKE", "N'dzdo %'", "OR", Command.Command, "LIKE", "N'sudo %')",
                string.IsNullOrEmpty(user)       ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                string.IsNullOrEmpty(machine)    ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                string.IsNullOrEmpty(timeSqlCommand) ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlCommand)),
                ")",

                "UNION",

                // wash event + runas
                "(SELECT", washEventSelectList, ",(SELECT", AuditTrailEventParameterValues.TextValue, "FROM", typeof(AuditTrailEventParameterValues), 
                "WHERE", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId, 
                "AND", AuditTrailEventParameterValues.ParameterPosition, "=", 0, ")",
                "AS", "RoleUsed",
                "FROM", typeof(WashEvent),
                "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", WashEvent.SessionId,
                "INNER JOIN", typeof(DesktopInfo), "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                "LEFT JOIN", typeof(Status), "ON", Status.SessionId, "=", Session.SessionId,
                "LEFT JOIN", typeof(SessionDetail), "ON", SessionDetail.SessionId, "=", Session.SessionId,
                "LEFT JOIN", typeof(AuditTrailEventParameterValues), "ON", "CONVERT(NVARCHAR(50),", WashEvent.DesktopGuid, ")", "=", AuditTrailEventParameterValues.TextValue,
                "LEFT JOIN", typeof(AuditTrailEvent), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                "WHERE", winSession,
                "AND", WashEvent.Event, "IN (1, 3, 4, 12)",
                "AND", DesktopInfo.DesktopName, "<>", defaultDesktop,
                string.IsNullOrEmpty(user)    ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                string.IsNullOrEmpty(machine) ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                string.IsNullOrEmpty(timeSqlWashEvent)  ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlWashEvent)),
                "AND", "(", AuditTrailEventParameterValues.ParameterPosition, "=", 4, "OR", AuditTrailEvent.UniqueId, "IS NULL", ")",

                ")", 

                "UNION",

                // audittrail event
                "(SELECT", auditEventSelectList,
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditEventStrings),
                "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(BaseAuditEventGroup),
                "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
                "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                "WHERE", accessRightsWhereClause,
                string.IsNullOrEmpty(user)       ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", AuditTrailEvent.Username, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                string.IsNullOrEmpty(machine)    ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", AuditTrailEvent.Machine, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                string.IsNullOrEmpty(timeSqlAuditEvent) ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlAuditEvent)),
                string.IsNullOrEmpty(eventType) ? string.Empty : eventGroupSql,

                ")",

                "ORDER BY",
                "ActivityTime", "ASC"
            );

            SqlConnection conn = null;
            // Set when an exception is rethrown, so the finally block does not try to end a result
            // set that the failure has already interrupted.
            bool errorAlreadyHandled = false;
            // Created before the try so the same record can announce the result shape and then
            // carry every row.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // The query runs on a separate connection to the audit store database resolved
                // from auditDatabaseId, not on the context connection.
                conn = new SqlConnection(accessRights.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                // Writes the full generated statement to the trace through the open connection,
                // which helps when checking the assembled SQL.
                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // Sends the column metadata and puts the pipe into sending-results mode, which the
                // catch and finally blocks test through IsSendingResults.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Overwrites the shared record with the current row's values.
                            PublishDataRecord(reader, record);
                            // SendResultsRow transmits the record's current values, so one record
                            // object serves every row.
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling first keeps the Close in finally from reading through the
                        // remaining rows of the result before the exception propagates.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        // Runs on success and failure alike, releasing the reader before the
                        // connection is closed.
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // Once results have started, the error can only be rethrown; marking it handled
                // keeps finally from calling SendResultsEnd on the broken result set.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    errorAlreadyHandled = true;
                    throw;
                }
                else
                {
                    // Before any row was sent, the SQL error is reported as a RAISERROR and not
                    // rethrown; for example, number 50000 with message X becomes the text '50000 -
                    // X'.
                    RaiseError(
                        ErrorState.EmbeddedError,
                        string.Format("{0} - {1}", sqlException.Number, sqlException.Message));
                }
            }
            catch (Exception)
            {
                // Any other failure is rethrown unchanged and likewise suppresses SendResultsEnd.
                errorAlreadyHandled = true;
                throw;
            }
            finally
            {
                // The audit store connection is closed on every path; conn stays null if the
                // constructor threw.
                if (conn != null)
                {
                    conn.Close();
                }

                // Ends the result set only after a run that started sending and finished without
                // rethrowing; a SqlException caught before SendResultsStart never started one.
                if (SqlContext.Pipe.IsSendingResults && !errorAlreadyHandled)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Error Reporting helper function
        /// </summary>
        /// <param name="error"></param>
        /// <param name="msg"></param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The ErrorState value becomes RAISERROR's state argument as its byte number.
            string raiseErrorNumber     = ((byte)error).ToString();
            // Single quotes are doubled so the message stays one T-SQL string literal; for
            // example, can't becomes 'can''t'.
            string raiseErrorMessage    = string.Format("'{0}'", msg.Replace("'", "''"));

            // Severity 16 matches the access-denied error raised by the stored procedure.
            string raiseError = SqlHelper.Build(
                "RAISERROR (", raiseErrorMessage, ",16,", raiseErrorNumber, ")"
                );

            using (SqlCommand command = SqlHelper.CreateCommand(raiseError))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Creates the data record.
        /// </summary>
        /// <returns></returns>
        private static SqlDataRecord CreateDataRecord()
        {
            // Metadata is collected in GetColumns order, which fixes the name and position of each
            // output column.
            List<SqlMetaData> metaData = new List<SqlMetaData>();

            Enum[] columns = GetColumns();

            foreach (Enum column in columns)
            {
                // Reflects the enum member's own field by name, because attributes are attached to
                // fields rather than to enum values.
                FieldInfo field = column.GetType().GetField(column.ToString());
                ColumnAttribute description = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                // A column whose field has no ColumnAttribute is left out of the record entirely.
                if (description != null)
                {
                    // For Decimal, MaxLength is cast to byte and used as the precision, with a
                    // scale of 0.
                    if (description.Type == SqlDbType.Decimal)
                    {
                        // The column name is the column's SQL text from SqlHelper.Build, trimmed
                        // of surrounding spaces.
                        metaData.Add(new SqlMetaData(
                            (SqlHelper.Build(column).Trim()),
                            description.Type,
                            (byte)description.MaxLength,
                            0
                        ));
                    }
                    else
                    {
                        // Types without a declared MaxLength use the two-argument SqlMetaData; the
                        // others pass the length as the maximum size.
                        metaData.Add(description.MaxLength == null
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(), description.Type)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), description.Type, description.MaxLength.Value));
                    }
                }
            }

            // The record's field count equals the number of attributed columns, which
            // PublishDataRecord later uses as its copy bound.
            SqlDataRecord record = new SqlDataRecord(metaData.ToArray());

            return record;
        }

        /// <summary>
        /// Publishes the data record.
        /// </summary>
        /// <param name="reader">The reader</param>
        /// <param name="record">The data record</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Copies by position up to the record's field count; any extra reader columns are
            // ignored.
            int fieldCount = record.FieldCount;

            object[] values = new object[fieldCount];

            for (int i = 0; i < fieldCount; i++)
            {
                // Null database values arrive as DBNull and are passed through as they are.
                values[i] = reader[i];
            }

            // Sets every field in one call, replacing the previous row's values.
            record.SetValues(values);
        }

        /// <summary>
        /// Gets the columns.
        /// </summary>
        /// <returns></returns>
        private static Enum[] GetColumns()
        {
            // Order matters: position i names and types column i of every UNION branch, and
            // Execute maps reader ordinals back to these same entries. The third slot is the
            // activity time, the fourth carries command text or parameters, and the last is the
            // role.
            Enum[] columns = new Enum[]
            {
                Session.UserName,
                Session.MachineName,
                Command.Time,
                AuditTrailEvent.Parameters,
                WashEvent.Text,
                WashEvent.Event,
                DesktopInfo.DesktopName,
                DesktopInfo.RoleUsed,
            };
            return columns;
        }

        /// <summary>
        /// Gets a dictionary that maps the ordinals of all columns returned by method <see cref="GetColumns"/> to
        /// columns.
        /// </summary>
        /// <returns>the ordinal to column dictionary</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            // Pairs each ordinal with its GetColumns entry so rows read by Execute can be turned
            // into output objects by position; for example, ordinal 0 maps to Session.UserName and
            // ordinal 7 maps to DesktopInfo.RoleUsed.
            Dictionary<int, Enum> ordinal2Column = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();

            for (int i = 0, len = columns.Length; i < len; ++i)
            {
                ordinal2Column[i] = columns[i];
            }

            return ordinal2Column;
        }

        /// <summary>
        /// Input to execution of stored procedure PrivilegedActivityReportEventGetV2.
        /// </summary>
        /// <seealso cref="PrivilegedActivityReportEventGetV2"/>
        public struct Input
        {
            /// <summary>
            /// User name, null for don't care. To be represeneted as '@user' in the database.
            /// </summary>
            public string User;

            /// <summary>
            /// Machine name. To be represented as '@machine' in the database.
            /// </summary>
            public string Machine;

            /// <summary>
            /// The time sql wash event string.
            /// </summary>
            public string TimeSqlWashEvent;

            /// <summary>
            /// The time sql command string.
            /// </summary>
            public string TimeSqlCommand;

            /// <summary>
            /// The time sql audit event string.
            /// </summary>
            public string TimeSqlAuditEvent;

            /// <summary>
            /// The type of events to be filtered (Login,Other...). To be represented as '@eventType' in the database.
            /// </summary>
            public string EventType;

            /// <summary>
            /// The audit store database id, 0 for all audit store databases.  To be represented as '@databaseId' in the database
            /// </summary>
            public int AuditDatabaseId;

            /// <summary>
            /// Copies each argument into the matching field; AuditDatabaseId chooses the audit
            /// store database that Execute looks up.
            /// </summary>
            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand, string timeSqlAuditEvent, string eventType, int auditDatabaseId)
            {
                User                = user;
                Machine             = machine;
                TimeSqlWashEvent    = timeSqlWashEvent;
                TimeSqlCommand      = timeSqlCommand;
                TimeSqlAuditEvent   = timeSqlAuditEvent;
                EventType           = eventType;
                AuditDatabaseId     = auditDatabaseId;
            }
        }

        /// <summary>
        /// Executes stored procedure PrivilegedActivityReportEventGetV2.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="input"></param>
        /// <returns>The rows returned by PrivilegedActivityReportEventGetV2.</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Execute is an iterator, so none of the code below runs, including both lookups,
            // until the caller starts enumerating, and their exceptions surface on the first
            // MoveNext.
            int auditStoreId     = -1;
            int auditDatabaseId  = input.AuditDatabaseId;
            // Built once per call and shared by every row conversion.
            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap();

            // Get AuditStoreDatabase and AuditStore
            AuditStoreDatabaseGetById.Input auditDatabaseInput = new AuditStoreDatabaseGetById.Input(auditDatabaseId);
            // The audit database must exist on the audit server; a Count of zero or less means it
            // was not found.
            AuditStoreDatabaseGetById.Output auditDatabaseOutput =
                StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output,
                    AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(connectionString, auditDatabaseInput);
            if (auditDatabaseOutput.Count <= 0)
            {
                string strErr = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(strErr);
            }

            // The audit store is then looked up through the AuditStoreId that the database record
            // carries.
            AuditStoreGetByIdV3.Input auditStoreInput = new AuditStoreGetByIdV3.Input(auditDatabaseOutput.AuditStoreId);
            AuditStoreGetByIdV3.Output auditStoreOutput =
                StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output,
                    AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, auditStoreInput);
            if (auditStoreOutput.Count <= 0)
            {
                string strErr = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditDatabaseOutput.AuditStoreId);
                throw new Exception(strErr);
            }
            // Replaces the -1 placeholder only after both lookups have succeeded.
            auditStoreId = auditDatabaseOutput.AuditStoreId;

            // The connection stays open while the caller enumerates, and is disposed when
            // enumeration ends or the enumerator is disposed.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command =
                    SqlHelper.CreateCommand(connection, "PrivilegedActivityReportEventGetV2", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // A C# null becomes DBNull.Value, because a SqlParameter whose Value is null
                    // is treated as not supplied, whereas DBNull sends SQL NULL.
                    command.Parameters.AddWithValue("@user", (object)input.User ?? DBNull.Value);
                    command.Parameters.AddWithValue("@machine", (object)input.Machine ?? DBNull.Value);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", (object)input.TimeSqlWashEvent ?? DBNull.Value);
                    command.Parameters.AddWithValue("@timeSqlCommand", (object)input.TimeSqlCommand ?? DBNull.Value);
                    command.Parameters.AddWithValue("@timeSqlAuditEvent", (object)input.TimeSqlAuditEvent ?? DBNull.Value);
                    command.Parameters.AddWithValue("@eventType", (object)input.EventType ?? DBNull.Value);                  
                    // Passes the store id found by the two lookups.
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is converted through the ordinal map; a null result is
                            // skipped rather than yielded.
                            QueryRun.Output row = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            if (row != null)
                            {
                                yield return row;
                            }
                        }
                    }
                    finally
                    {
                        // Runs when enumeration finishes or is abandoned through Dispose, so a
                        // caller that stops early still releases the reader.
                        reader.Close();
                    }
                }
            }
        }
    }
}
