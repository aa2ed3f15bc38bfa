/*
 * Builds and runs a privileged-activity report that merges three kinds of rows into one result
 * ordered by time: su/sudo commands joined to their sessions, WashEvent desktop events with an
 * optional role value, and selected audit trail events. StoredProcedure runs inside SQL Server. It
 * assembles the query as text with SqlHelper.Build, opens its own connection to the audit store
 * database chosen by id, and streams each row back through SqlContext.Pipe. The record it streams
 * into is shaped from GetColumns by CreateDataRecord. Execute is the client-side counterpart: it
 * checks that the audit store database and its audit store exist, calls the procedure by name, and
 * turns rows into QueryRun.Output objects through the same column order. The three select lists,
 * GetColumns and PublishDataRecord all depend on one shared eight-column order.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Query;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using System.Security.Principal;
    using System.Data.SqlClient;

    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class PrivilegedActivityReportEventGet
    {
        /// <summary>
        /// Compared with AuditTrailProduct.Name in the audit branch; the surrounding quotes are
        /// added where it is used, so the value must not itself contain a single quote.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        /// <summary>
        /// Already carries its SQL quotes, so it is spliced into the query as a literal; WashEvent
        /// rows on the desktop with this name are left out.
        /// </summary>
        const string defaultDesktop = "'Default'";

        #region string list function

        /// <summary>
        /// Select list for the WashEvent branch: these seven columns plus the RoleUsed subquery
        /// appended in the query give eight, in the same positions as the other branches.
        /// SystemTime is a bigint turned into a datetime by a database function, so this
        /// ActivityTime has the same kind of value as the other branches' times.
        /// </summary>
        private static string GetWashEventSelectList()
        {
            string strWashSelect =
                "Session.UserName," +
                "Session.MachineName, " +
                "dbo.BigIntToDateTimeFunction(WashEvent.SystemTime) AS ActivityTime, " +
                "WashEvent.Module, " +
                "WashEvent.Text, " +
                "WashEvent.Event, " +
                "DesktopInfo.DesktopName";

            return strWashSelect;
        }

        /// <summary>
        /// Select list for the su/sudo branch, the first SELECT of the UNION, so its ActivityTime
        /// alias is the name the final ORDER BY refers to. Positions with no source data are filled
        /// with constants: a fixed marker text as the fifth column, 0 as a tinyint for the event
        /// column, and 'n/a' for desktop and role.
        /// </summary>
        private static string GetCommandSelectList()
        {
            string strCommandSelect =
                "Session.UserName," +
                "Session.MachineName, " +
                "Command.Time AS ActivityTime, " +
                "Command.Command, " +
                "'$unix-command$', " +
                "Convert(tinyint, 0), " +
                "'n/a', 'n/a'";

            return strCommandSelect;
        }

        /// <summary>
        /// Select list for the audit trail branch: Parameters fills the fourth column and the
        /// event's format string the fifth, with 0 as the event column, a fixed marker text as the
        /// desktop name and 'n/a' as the role.
        /// </summary>
        private static string GetAuditEventSelectList()
        {
            string strAuditSelect =
                "AuditTrailEvent.Username, " +
                "AuditTrailEvent.Machine, " +
                "AuditTrailEvent.EventTime AS ActivityTime, " +
                "AuditTrailEvent.Parameters, " +
                "AuditEventStrings.FormatString, " +
                "Convert(tinyint, 0), " +
                "'$desktop-name$', 'n/a'";

            return strAuditSelect;
        }

        #endregion

        #region stored procedure

        /// <summary>
        /// Empty or null user, machine or time arguments add no filter to their branch, so with all
        /// of them empty every row matching the fixed conditions is returned. User and machine are
        /// escaped and wrapped as N'...' literals. Each time argument goes through
        /// StringPredicate.GetFirstSQLString and is appended after AND as predicate text, only in
        /// its own branch. Rows are sent to the caller as they are read, not buffered.
        /// </summary>
        [SqlProcedure(Name = "PrivilegedActivityReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string user,
            string machine,
            string timeSqlWashEvent,
            string timeSqlCommand,
            string timeSqlAuditEvent,
            int auditStoreId,
            int auditDatabaseId)
        {
            // check version
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Built on the context connection; it is used below only to turn auditDatabaseId into
            // the audit store database's connection string.
            AccessRight accessRight = new AccessRight("context connection=true");

            // Each select list is fetched once and spliced into its branch; their column positions
            // must match the eight fields of the record created later.
            string strSelectListWash = GetWashEventSelectList();
            string strSelectListCommand = GetCommandSelectList();
            string strSelectListAudit = GetAuditEventSelectList();

            // Branches: su/sudo commands; WashEvent codes 1, 3, 4 or 12 off the default desktop;
            // audit events 5, 6, 12 or 13 of one product and category. UNION drops rows equal in
            // all eight columns, then the whole result is sorted by ActivityTime ascending. In the
            // WashEvent branch the left joins match the desktop guid, as text, to an audit
            // parameter value. A row is kept when that value is parameter 4 or the joined audit
            // event is null, and RoleUsed is that event's parameter 0.
            string strSql = SqlHelper.Build(
                // select unix privilege activities
                "(SELECT",
                strSelectListCommand,
                "FROM",
                typeof(Command),
                "INNER JOIN",
                typeof(Session),
                "WITH (NOLOCK)",
                "ON",
                Session.SessionId,
                "=",
                Command.SessionId,
                "WHERE (",
                Command.Command,
                "LIKE",
                "N'su %'",
                "OR",
                Command.Command,
                "LIKE",
                "N'sudo %')",
                String.IsNullOrEmpty(user) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        Session.UserName,
                        "=",
                        "N'" + StringPredicate.EscapeNormalString(user) + "'"
                    ),
                String.IsNullOrEmpty(machine) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        Session.MachineName,
                        "=",
                        "N'" + StringPredicate.EscapeNormalString(machine) + "'")
                ,
                String.IsNullOrEmpty(timeSqlCommand) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        StringPredicate.GetFirstSQLString(timeSqlCommand)
                    )
                ,
                ")",

                "UNION",

                "(SELECT",

                // selec wash privilege activities
                strSelectListWash,
                ",(SELECT",
                    AuditTrailEventParameterValues.TextValue,
                    "FROM",
                    typeof(AuditTrailEventParameterValues),
                    "WHERE",
                    AuditTrailEventParameterValues.EventInstanceId,
                    "=",
                    AuditTrailEvent.UniqueId,
                    "AND",
                    AuditTrailEventParameterValues.ParameterPosition,
                    "=",
                    0,
                    ")",
                "AS",
                "RoleUsed",

                "FROM",
                typeof(WashEvent),
                "INNER JOIN",
                typeof(Session),
                "WITH (NOLOCK)",
                "ON",
                Session.SessionId,
                "=",
                WashEvent.SessionId,
                "INNER JOIN",
                typeof(DesktopInfo),
                "ON",
                WashEvent.DesktopGuid,
                "=",
                DesktopInfo.DesktopGuid,
                "LEFT JOIN",
                typeof(AuditTrailEventParameterValues),
                "ON",
                "CONVERT(NVARCHAR(50),",
                WashEvent.DesktopGuid,
                ")",
                "=",
                AuditTrailEventParameterValues.TextValue,
                "LEFT JOIN",
                typeof(AuditTrailEvent),
                "ON",
                AuditTrailEventParameterValues.EventInstanceId,
                "=",
                AuditTrailEvent.UniqueId,
                "WHERE",

                WashEvent.Event,
                "IN (1, 3, 4, 12)",
                "AND",
                DesktopInfo.DesktopName,
                "<>",
                defaultDesktop,
             
                String.IsNullOrEmpty(user) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        Session.UserName,
                        "=",
                        "N'" + StringPredicate.EscapeNormalString(user) + "'"
                    ),
                    String.IsNullOrEmpty(machine) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        Session.MachineName,
                        "=",
                        "N'" + StringPredicate.EscapeNormalString(machine) + "'")
                ,
                String.IsNullOrEmpty(timeSqlWashEvent) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        StringPredicate.GetFirstSQLString(timeSqlWashEvent))
                    ,
                 "AND",
                        "(",
                        AuditTrailEventParameterValues.ParameterPosition,
                        "=",
                        4,
                        "OR",
                         AuditTrailEvent.UniqueId,
                        "IS NULL",
                        ")",
                       
                ")",

                "UNION",

                // select the audit trail privilege activities
                "(SELECT",
                strSelectListAudit,
                "FROM",
                typeof(AuditTrailEvent),
                "INNER JOIN",
                typeof(BaseAuditTrailEvent),
                "ON",
                BaseAuditTrailEvent.Id,
                "=",
                AuditTrailEvent.Id,
                "INNER JOIN",
                typeof(AuditEventStrings),
                "ON",
                AuditEventStrings.Id,
                "=",
                BaseAuditTrailEvent.Id,
                "INNER JOIN",
                typeof(AuditTrailCategory),
                "ON",
                AuditTrailCategory.UniqueID,
                "=",
                BaseAuditTrailEvent.CategoryID,
                "INNER JOIN",
                typeof(AuditTrailProduct),
                "ON",
                AuditTrailProduct.ProductID,
                "=",
                AuditTrailCategory.ProductID,
                "WHERE",
                AuditTrailProduct.Name,
                "=",
                string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND",
                AuditTrailCategory.Category,
                "=",
                string.Format("'{0}'", DZWIN_CATEGORY),
                "AND",
                BaseAuditTrailEvent.EventID,
                "IN (5,6,12,13)",
                String.IsNullOrEmpty(user) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        AuditTrailEvent.Username,
                        "=",
                        "N'" + StringPredicate.EscapeNormalString(user) + "'"
                    ),
                String.IsNullOrEmpty(machine) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        AuditTrailEvent.Machine,
                        "=",
                        "N'" + StringPredicate.EscapeNormalString(machine) + "'")
                ,
                String.IsNullOrEmpty(timeSqlAuditEvent) ?
                    SqlHelper.Build(
                        string.Empty
                    )
                :
                    SqlHelper.Build(
                        "AND",
                        StringPredicate.GetFirstSQLString(timeSqlAuditEvent))
                    ,

                ")",

                // order by column
                "ORDER BY",
                "ActivityTime",
                "ASC"
                );

            // Set when the error is passed on to the caller; in that case the finally block must
            // not end the result set.
            SqlConnection conn = null;
            bool rethrowException = false;
            // Created once and refilled for every row, so all rows share its eight-column
            // metadata.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // A separate connection to the audit store database, not the context connection,
                // runs the report query; finally closes it on every path.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // Result metadata is sent before the query runs, so from here on IsSendingResults
                // is true. A SqlException from Open above therefore becomes a RAISERROR, while one
                // from ExecuteReader or reading is rethrown.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                //Set Column Values
                                PublishDataRecord(reader, record);
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // Cancelling first keeps the Close in finally from reading through the
                            // rest of the result after a row has failed.
                            cmd.Cancel();
                            throw;
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                // A started result set cannot be replaced by a RAISERROR, so the exception is
                // rethrown. Otherwise the error is raised as its number and message joined by " -
                // ".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    rethrowException = true;
                    throw;
                }
                else
                {
                    RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch (Exception)
            {
                rethrowException = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

                // Ends the result set only when one was started and is not being abandoned by a
                // rethrow; with zero rows read it still ends an empty result set.
                if (SqlContext.Pipe.IsSendingResults && !rethrowException)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        #endregion

        #region Helper Function

        /// <summary>
        /// A simple utility to raise errors to the client
        /// </summary>
        /// <param name="error">The error state reported with the error.</param>
        /// <param name="msg">The error message.</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The enum value cast to byte becomes the RAISERROR state, written into the SQL as a
            // number.
            string strError = ((byte)error).ToString();
            // Single quotes are doubled so the message stays one literal, e.g. can't becomes
            // 'can''t'.
            string strMsg = string.Format("'{0}'", msg.Replace("'", "''"));
            // Severity 16 is an error level, so the caller receives it as an error rather than an
            // informational message.
            string strSql = SqlHelper.Build(
                "RAISERROR (",
                strMsg,
                ",16,",
                strError,
                ")"
            );
            using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
            {
                // Executed through the pipe so the error reaches whoever called the procedure.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Each GetColumns entry's ColumnAttribute gives the SQL type and optional maximum length,
        /// and SqlHelper.Build gives the trimmed column name. Entries without the attribute are
        /// skipped, which would leave the record with fewer fields than the query returns.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> list = new List<SqlMetaData>();
            Enum[] columns = GetColumns();
            foreach (var item in columns)
            {
                // The enum member is found by its name through reflection so its attribute can be
                // read; entries come from several different table enums.
                FieldInfo field = item.GetType().GetField(item.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    // For decimal, MaxLength is read as the precision and cast to byte, with scale
                    // 0, so a decimal column listed here must declare MaxLength or .Value throws.
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        // Decimal types require a fully-qualified sql_variant type, so precision and scale need to be provided
                        //NOTE: This is a known issue https://connect.microsoft.com/VisualStudio/feedback/details/777106/issues-passing-decimal-values
                        list.Add(
                            new SqlMetaData(SqlHelper.Build(item).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength.Value, (byte)0)
                        );
                    }
                    else
                    {
                        // Other types use the length overload only when MaxLength is set;
                        // otherwise only the type is given.
                        list.Add(
                            columnAttribute.MaxLength != null ?
                            new SqlMetaData(SqlHelper.Build(item).Trim(), columnAttribute.Type, columnAttribute.MaxLength.Value) :
                            new SqlMetaData(SqlHelper.Build(item).Trim(), columnAttribute.Type)
                            );
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(list.ToArray());

            return record;
        }    

        /// <summary>
        /// Copies the first FieldCount reader columns by ordinal into the reused record: reader
        /// column i fills field i, any further reader columns are ignored, and each value must suit
        /// the type of its field.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] values = new object[fieldCount];
            // Copy from reader to a object list
            for (int i = 0; i < fieldCount; ++i)
            {
                values[i] = reader[i];
            }

            // Will do validation in SetValues function
            record.SetValues(values);
        }

        /// <summary>
        /// Fixes the output column order for both the pipe record and the client-side ordinal map.
        /// Positions follow the select lists rather than the tables named: position 2,
        /// Command.Time, also carries the WashEvent and audit times. Position 7,
        /// DesktopInfo.RoleUsed, receives the RoleUsed subquery.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns =
            {
                Session.UserName,
                Session.MachineName,
                Command.Time,
                AuditTrailEvent.Parameters,
                WashEvent.Text,
                WashEvent.Event,
                DesktopInfo.DesktopName,
                DesktopInfo.RoleUsed
            };
            return columns;
        }

        /// <summary>
        /// Maps each result ordinal to its GetColumns entry, e.g. 0 to Session.UserName and 7 to
        /// DesktopInfo.RoleUsed, so QueryRun.Output can read the reader by position.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> dict = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            for (int i = 0, n = columns.Length; i < n; ++i)
            {
                dict[i] = columns[i];
            }
            return dict;
        }

        #endregion

        #region Inner Types

        /// <summary>
        /// Carries Execute's arguments; the time strings are SQL predicate fragments passed
        /// unchanged to the procedure's matching parameters.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string TimeSqlAuditEvent;
            public int AuditDatabaseId;

            public Input(
                string user, 
                string machine,
                string timeSqlWashEvent,
                string timeSqlCommand, 
                string timeSqlAuditEvent,
                int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.TimeSqlWashEvent = timeSqlWashEvent;
                this.TimeSqlCommand = timeSqlCommand;
                this.TimeSqlAuditEvent = timeSqlAuditEvent;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        #endregion
        /// <summary>
        /// Being an iterator, it does nothing until first enumerated. The lookups then run, and the
        /// connection and reader stay open until enumeration ends or the enumerator is disposed.
        /// The audit store database with input.AuditDatabaseId and its audit store must both exist,
        /// or a plain Exception is thrown before the report runs.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;

            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap();

            // Looks up the audit store database by id; a Count of zero or less means no row was
            // found.
            var auditStoreDB = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(
                  connectionString,
                  new AuditStoreDatabaseGetById.Input(auditDatabaseId)
                  );

            if (auditStoreDB.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            // The owning audit store is looked up only as an existence check; the id passed on
            // below comes from the database row.
            var auditStore = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreGetByIdV3.Input(auditStoreDB.AuditStoreId));

            if (auditStore.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDB.AuditStoreId);
                throw new Exception(msg);
            }

            auditStoreId = auditStoreDB.AuditStoreId;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // CommandType is set to StoredProcedure, so the name is run as a procedure and the
                // parameters below are bound by name.
                using (var command = (SqlCommand)SqlHelper.CreateCommand(connection, "PrivilegedActivityReportEventGet", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    SqlDataReader queryReader = command.ExecuteReader();
                    try
                    {
                        while (queryReader.Read())
                        {
                            // Each row is converted through the ordinal map; a null output is
                            // skipped rather than yielded.
                            QueryRun.Output output = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, queryReader);
                            if (output != null)
                            {

                                yield return output;
                            }
                        }
                    }
                    finally
                    {
                        // Closed in finally so the reader is released even when the caller stops
                        // enumerating early, before the connection is disposed.
                        queryReader.Close();
                    }
                }
            }
        }
    }
}
