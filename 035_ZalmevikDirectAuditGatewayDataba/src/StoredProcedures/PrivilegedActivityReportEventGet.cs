/*
 * Builds and runs a privileged-activity report as a SQL Server CLR stored procedure, and also
 * offers a client-side way to call it. StoredProcedure checks the client version and audit rights,
 * then builds per-source filters that share one parameter list. It assembles a three-part UNION
 * over Unix su/sudo commands, Windows desktop events and audit-trail events, and streams each row
 * back through SqlContext.Pipe in a record shaped by GetColumns. Execute resolves the audit store
 * for a database id through two lookup procedures, calls the procedure by name and yields rows
 * mapped through GetOrdinalToColumnMap. The UNION column order, the GetColumns order and the
 * by-ordinal row copy must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
    public class PrivilegedActivityReportEventGet
    {
        /// <summary>
        /// Wrapped in single quotes and compared with AuditTrailProduct.Name in the audit-event
        /// part of the query.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        /// <summary>
        /// Wrapped in single quotes and compared with AuditTrailCategory.Category in the
        /// audit-event part of the query.
        /// </summary>
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        /// <summary>
        /// Already includes its SQL quotes, so it is inserted unchanged into the desktop-event
        /// part, which leaves out rows whose DesktopName equals it.
        /// </summary>
        private const string defaultDesktop = @"'Default'";

        /// <summary>
        /// Gives seven columns, with no trailing comma. The query text adds a comma and a RoleUsed
        /// subquery as the eighth column. Module sits in the fourth slot, the one Command.Command
        /// and AuditTrailEvent.Parameters fill in the other parts.
        /// </summary>
        private static string GetWashEventSelectList()
        {
            string washEventSelectList =
                "Session.UserName," +
                "Session.MachineName, " +
                "dbo.BigIntToDateTimeFunction(WashEvent.SystemTime) AS ActivityTime, " +
                "WashEvent.Module, " +
                "WashEvent.Text, " +
                "WashEvent.Event, " +
                "DesktopInfo.DesktopName";
            return washEventSelectList;
        }

        /// <summary>
        /// Matches the eight-column shape of the other UNION parts. The command text takes slot
        /// four, and the constants fill the Text, Event, DesktopName and RoleUsed slots, which Unix
        /// commands lack. Only the first SELECT's ActivityTime alias names the sort column.
        /// </summary>
        private static string GetCommandSelectList()
        {
            string commandSelectList =
                "Session.UserName," +
                "Session.MachineName, " +
                "Command.Time AS ActivityTime, " +
                "Command.Command, " +
                "'$unix-command$', " +
                "Convert(tinyint, 0), " +
                "'n/a', " +
                "'n/a'";
            return commandSelectList;
        }

        /// <summary>
        /// The format string fills the Text slot and a constant 0 fills the Event slot.
        /// '$desktop-name$' and 'n/a' fill the desktop and role slots, keeping eight columns in the
        /// same order as the other parts.
        /// </summary>
        private static string GetAuditEventSelectList()
        {
            string washEventSelectList =
                "AuditTrailEvent.Username, " +
                "AuditTrailEvent.Machine, " +
                "AuditTrailEvent.EventTime AS ActivityTime, " +
                "AuditTrailEvent.Parameters, " +
                "AuditEventStrings.FormatString, " +
                "Convert(tinyint, 0), " +
                "'$desktop-name$', " +
                "'n/a'";
            return washEventSelectList;
        }

        /// <summary>
        /// SPP #376 - Privileged Activity Report (Events)
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(
            Name = "PrivilegedActivityReportEventGet"
            )]
        public static void StoredProcedure(
            string clientVersion,
            string user,
            string machine,
            string timeSqlWashEvent,
            string timeSqlCommand,
            string timeSqlAuditEvent,
            int auditStoreId,
            int auditDatabaseId
            )
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The rights object runs on the caller's context connection. The report query itself
            // later runs on a separate connection whose string this object supplies.
            var accessRight = new AccessRight("context connection=true");
            // A caller without audit rights gets a severity-16 RAISERROR with state 127, executed
            // through the pipe.
            if (!accessRight.CanPerformAudit)
            {
                byte sqlMessage = 127;
                string accessDeniedSql = string.Format(
                    "RAISERROR('{0}',16,{1})",
                    "Access Denied",
                    sqlMessage);
                using (var sqlCommand = SqlHelper.CreateCommand(accessDeniedSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                }
            }

            // The four clauses differ only in target type and the final flag. The false-flag
            // Windows and Unix clauses restrict the desktop-event and command parts. The true-flag
            // pair is ORed together for the audit-event part.
            string windows = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.WindowsAudit), false);
            string unix = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.UnixAudit), false);
            string windowsStar = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.WindowsAudit), true);
            string unixStar = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.UnixAudit), true);
            // The outer parentheses keep the OR from binding to the AND predicates that follow it
            // in the WHERE clause.
            string auditTrailCond = "(" + windowsStar + "OR" + unixStar + ")";
            // Each BuildSearchConditionSql call adds its SqlParameters to this one list, which is
            // attached to the final command. Every placeholder name used in the built text must
            // therefore be unique across all three parts.
            var parameters = new List<SqlParameter>();
            // userCondition and machineCondition are placed in both the command part and the
            // desktop-event part. Both copies refer to the same named parameters, which is valid
            // within a single batch.
            string userCondition = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref parameters, true);
            string machineCondition = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine", ref parameters, true);
            // The command part filters on Command.Time and the desktop part on
            // WashEvent.SystemTime, each with its own caller-supplied time text. SystemTime is the
            // value the select list converts with dbo.BigIntToDateTimeFunction.
            string timeCondition = SearchHelper.BuildTimeSearchConiditionSql(Command.Time, timeSqlCommand, false);
            string timeConditionWE = SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent, true);

            // The audit-event part filters on AuditTrailEvent columns, so the same user and
            // machine inputs are bound again under different parameter names.
            string usernameCondition = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "eventusername", ref parameters, true);
            string machineCondition2 = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "eventmachine", ref parameters, true);
            string timeCondition2 = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSqlAuditEvent, false);

            // The three parts are joined with UNION, which also drops rows that are identical
            // across or within parts. ORDER BY ActivityTime sorts the combined result. In the
            // desktop part, the last AND keeps only rows whose joined parameter sits at position 4
            // or that matched no audit event. The RoleUsed subquery reads position 0 of the
            // matched event.
            string sessionWashEventSelectList = GetWashEventSelectList();
            string commandSelectList = GetCommandSelectList();
            string auditEventSelectList = GetAuditEventSelectList();

            /* UNION the data from 3 tables at different time and sort */
            string strSql = SqlHelper.Build(
                // part 1: session command input
                "(SELECT",
                commandSelectList,
                "FROM", typeof(Command),
                "INNER JOIN", typeof(Session), "WITH (NOLOCK)",
                "ON", Session.SessionId, "=", Command.SessionId,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE", unix,
                "AND (", Command.Command, "LIKE", @"N'su %'", "OR", Command.Command, "LIKE", @"N'sudo %')",
                userCondition,
                machineCondition,
                timeCondition,
                ")",

                "UNION",

                // part 2: WasHEvent
                "(SELECT",
                sessionWashEventSelectList,
                ",(SELECT", AuditTrailEventParameterValues.TextValue, "FROM", typeof(AuditTrailEventParameterValues), "WHERE", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId, "AND", AuditTrailEventParameterValues.ParameterPosition, "=", 0 /* role used position in AccessAtuthorized event*/, ")", "AS", "RoleUsed",

                "FROM", typeof(WashEvent),
                "INNER JOIN", typeof(Session), "WITH (NOLOCK)",
                "ON", Session.SessionId, "=", WashEvent.SessionId,
                "INNER JOIN", typeof(DesktopInfo),
                "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                //we need to join AuditTrailEventParameterValues and AuditTrailEvents in case of wash events for reverse path or input/output
                "LEFT JOIN", typeof(AuditTrailEventParameterValues),
                "ON",
                      "CONVERT(NVARCHAR(50),", WashEvent.DesktopGuid, ")", "=", AuditTrailEventParameterValues.TextValue,
                "LEFT JOIN", typeof(AuditTrailEvent),
                "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                 "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                 "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE", windows,
                "AND", WashEvent.Event, "IN (1, 3, 4, 12)" /*only list the events unique for desktop: UDDesktopBegin,UDDesktopEnd, UDDesktopPauseUser,UDDesktopResumeUser*/,
                "AND", DesktopInfo.DesktopName, "<>", defaultDesktop,
                userCondition,
                machineCondition,
                timeConditionWE,
                "AND", "(", AuditTrailEventParameterValues.ParameterPosition, "=", 4, "OR", AuditTrailEvent.UniqueId, "IS NULL", ")", //for windows role used.

                ")",

                "UNION",

                // part 3: AuditEvent
                "(SELECT",
                auditEventSelectList,
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditEventStrings),
                "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct),
                "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE", auditTrailCond,
                "AND", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND", AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY),
                "AND", BaseAuditTrailEvent.EventID,
                "IN (5,6,12,13)",
                usernameCondition,
                machineCondition2,
                timeCondition2,
                ")",

                "ORDER BY",
                "ActivityTime",
                "ASC"
                );

            SqlConnection connection = null;
            bool sendResultsEnd = false;
            // The record fixes the result-set schema for SendResultsStart and is reused for every
            // row, with its values overwritten before each send.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // Uses the audit store database chosen by auditDatabaseId, not the context
                // connection.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();
                // The full SQL text is traced before the result set is opened.
                SqlTrace.Trace(connection, "strSql = {0}", strSql);
                // Once results are started, every exit path must either end them or leave them
                // open for an exception to propagate. The sendResultsEnd flag tracks this.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, strSql))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    // The reader is not in a using block; the finally below closes it on success
                    // and on failure.
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Rows are copied one at a time and sent immediately, so the full
                            // result is never held in memory.
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the finally closes the reader keeps Close from reading
                        // out the remaining rows of a failed query.
                        command.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // If rows were already streaming, no new error result can be sent in their place.
                // The flag skips SendResultsEnd and the exception propagates.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    sendResultsEnd = true;
                    throw;
                }

                // A SqlException raised before streaming began is turned into a RAISERROR that
                // carries the SQL error number and message. For example, 208 with "Invalid object
                // name" becomes "208 - Invalid object name".
                RaiseError(
                    ErrorState.EmbeddedError,
                    string.Format("{0} - {1}", sqlException.Number, sqlException.Message));
            }
            catch (Exception)
            {
                // Any other exception is rethrown, and the flag stops the finally block from
                // ending the result set.
                sendResultsEnd = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }

                // Ends the result set only when it was started and no exception path has claimed
                // it.
                if (SqlContext.Pipe.IsSendingResults && !sendResultsEnd)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the message stays one T-SQL string literal. For example,
        /// can't becomes 'can''t'. The enum's byte value becomes the RAISERROR state, and severity
        /// is fixed at 16.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int state = (byte)error;
            string strState = state.ToString();
            string strMsg = string.Format("'{0}'", msg.Replace(@"'", @"''"));
            string strSql = SqlHelper.Build("RAISERROR (", strMsg, ",16,", strState, ")");
            using (SqlCommand sqlCommand = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
            }
        }

        /// <summary>
        /// Builds the result schema from GetColumns by reading each enum member's ColumnAttribute.
        /// Members with no attribute are skipped, and so are decimal members with no MaxLength.
        /// Such skips shorten the record and shift which query columns PublishDataRecord copies.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> sqlColumns = new List<SqlMetaData>();
            System.Enum[] columns = GetColumns();
            foreach (System.Enum column in columns)
            {
                FieldInfo field = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute == null)
                {
                    continue;
                }
                // For decimal columns, MaxLength is used as precision with scale 0. For example,
                // MaxLength 18 gives decimal(18,0).
                if (columnAttribute.Type == SqlDbType.Decimal)
                {
                    if (columnAttribute.MaxLength != null)
                    {
                        // when Type is decimal, we must have precision and scale, which are required in the constructor.
                        // MaxLength specify the precision in our defination, so the scale is set to 0.
                        sqlColumns.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength.Value, 0));
                    }
                }
                else
                {
                    // Other types use MaxLength as the column length when it is set, or the type's
                    // default size when it is not.
                    sqlColumns.Add(columnAttribute.MaxLength != null
                        ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type, columnAttribute.MaxLength.Value)
                        : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type));
                }
            }
            return new SqlDataRecord(sqlColumns.ToArray());
        }

        /// <summary>
        /// Copies by ordinal, taking the first FieldCount reader columns in order, so the query's
        /// SELECT order must match the record's column order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] fieldValues = new object[fieldCount];
            for (int index = 0; index < fieldCount; index++)
            {
                fieldValues[index] = reader[index];
            }
            record.SetValues(fieldValues);
        }

        // do not change the order of the columns
        private static System.Enum[] GetColumns()
        {
            // The member at index N names and types output column N. Its position must match slot
            // N of all three UNION select lists.
            System.Enum[] columns = {
                    Session.UserName, Session.MachineName,
                    Command.Time, AuditTrailEvent.Parameters,WashEvent.Text , WashEvent.Event, DesktopInfo.DesktopName, DesktopInfo.RoleUsed
                };
            return columns;
        }

        /// <summary>
        /// Maps each position to its GetColumns member, so Execute can interpret reader columns by
        /// ordinal.
        /// </summary>
        private static Dictionary<int, System.Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, System.Enum> ordinalToColumn = new Dictionary<int, System.Enum>();
            System.Enum[] columns = GetColumns();
            int length = columns.Length;
            for (int index = 0; index < length; index++)
            {
                ordinalToColumn[index] = columns[index];
            }
            return ordinalToColumn;
        }
        /// <summary>
        /// Bundles the report filters for Execute. The audit store id is not included, because
        /// Execute derives it from AuditDatabaseId.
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
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                TimeSqlAuditEvent = timeSqlAuditEvent;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// This is an iterator, so the lookups, their exceptions and the connection all start only
        /// when enumeration begins. The connection stays open until enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, System.Enum> ordinalToColumn = GetOrdinalToColumnMap();
            
            var auditStoreDatabaseStruct = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A Count of zero or less means no audit store database matched the id, so the report
            // stops with an exception.
            if (auditStoreDatabaseStruct.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(message);
            }
            
            // Looks up the store that owns the database. Here the result only confirms that the
            // store exists before its id is sent on.
            var auditStoreStruct = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseStruct.AuditStoreId));
            if (auditStoreStruct.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseStruct.AuditStoreId);
                throw new Exception(message);
            }
            
            auditStoreId = auditStoreDatabaseStruct.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Calls the deployed procedure by name. The true argument passed to CreateCommand
                // is forwarded to SqlHelper as given.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "PrivilegedActivityReportEventGet", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
                    // The id sent here comes from the database lookup, not from the caller's
                    // input.
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted through the ordinal-to-column map and yielded
                            // lazily as the caller enumerates.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumn, reader);
                        }
                    }
                }
            }
        }
    }
}
