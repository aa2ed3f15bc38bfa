/*
 * Builds and runs a privileged-activity report as a SQL CLR stored procedure that merges three
 * sources into one result set: Unix commands starting with dzdo or sudo, desktop events from
 * WashEvent rows, and audit trail events filtered by event group. The procedure gathers
 * access-right clauses and search conditions into one SQL text with a shared parameter list. It
 * runs that text against the audit store database chosen by id and streams each row back through
 * SqlContext.Pipe, using a record whose schema comes from the column attributes of GetColumns.
 * Execute is the calling counterpart: it resolves the audit store for a database id through two
 * lookup procedures, then calls this procedure by name and yields rows mapped by ordinal through
 * GetOrdinalToColumnMap.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Security.Principal;

    using Microsoft.SqlServer.Server;

    using Common.SqlClr;
    using Query;
    using Query.Authorization;
    using Query.TargetTypes;
    using Tables;

    [ContainsStoredProcedure]
    public class PrivilegedActivityReportEventGetV2
    {
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        /// <summary>
        /// The single quotes are part of the value so it can be spliced into the SQL text as a
        /// string literal after the &lt;&gt; operator.
        /// </summary>
        private const string defaultDesktop = "'Default'";

        /// <summary>
        /// Column list for the WashEvent branch. SystemTime passes through
        /// dbo.BigIntToDateTimeFunction before being aliased ActivityTime, the name the final ORDER
        /// BY uses. The RoleUsed subquery added during the build makes this the eighth column.
        /// </summary>
        private static string GetWashEventSelectList()
        {
            string to;

            to = "Session.UserName,Session.MachineName, dbo.BigIntToDateTimeFunction(WashEvent.SystemTime) AS ActivityTime, WashEvent.Module, WashEvent.Text, WashEvent.Event, DesktopInfo.DesktopName";

            return to;
        }

        /// <summary>
        /// Eight columns for the Unix command branch. Literals fill the slots the other branches
        /// use for other data: '$unix-command$' sits where WashEvent.Text and
        /// AuditEventStrings.FormatString appear, and tinyint 0 sits where WashEvent.Event appears.
        /// This way UNION sees matching column counts and compatible types.
        /// </summary>
        private static string GetCommandSelectList()
        {
            string to;
            to = "Session.UserName,Session.MachineName, Command.Time AS ActivityTime, Command.Command, '$unix-command$' AS col1, Convert(tinyint, 0) AS col2, 'n/a' AS col3, 'n/a' AS col4";

            return to;
        }

        /// <summary>
        /// Eight columns for the audit trail branch, aligned by position with the other two.
        /// Parameters and FormatString fill slots four and five, tinyint 0 stands in slot six for
        /// the event code, '$desktop-name$' fills the desktop name slot, and 'n/a' fills the
        /// RoleUsed slot.
        /// </summary>
        private static string GetAuditEventSelectList()
        {
            string to;

            to = "AuditTrailEvent.Username, AuditTrailEvent.Machine, AuditTrailEvent.EventTime AS ActivityTime, AuditTrailEvent.Parameters, AuditEventStrings.FormatString, Convert(tinyint, 0) AS col1, '$desktop-name$' AS col2, 'n/a' AS col3";

            return to;
        }

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "PrivilegedActivityReportEventGetV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSqlWashEvent, string timeSqlCommand, string timeSqlAuditEvent, string eventType, int auditStoreId, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // AccessRight is built over the context connection, which is the caller's own session,
            // so the rights check and the where-clause fragments below reflect the calling user
            // rather than the audit store connection opened later.
            AccessRight accessRight = new AccessRight("context connection=true");

            // A caller without audit permission gets a severity 16 RAISERROR with state 127
            // (0x7f), sent over the pipe. The message is fixed text, so no quote escaping is
            // needed.
            if (!accessRight.CanPerformAudit)
            {
                byte ACTIVITY_ACCESS_RIGHTS = 0x7f;
                string command;
                command = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", ACTIVITY_ACCESS_RIGHTS);

                using (SqlCommand sqlCommand1 = SqlHelper.CreateCommand(command))
                {
                    SqlContext.Pipe.ExecuteAndSend(sqlCommand1);
                }
            }


            // List for the parameters
            List<SqlParameter> parameterListAuditTrail = new List<SqlParameter>();

            string privilegedAuditPolicyCommandSql = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), false);
            string privilegedAuditPolicyCommandUnixSql = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);
            string auditPolicyCommandSql = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string auditPolicyCommandUnixSql = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The audit trail branch accepts rows allowed by either the Windows or the Unix clause
            // from the true-flagged calls. The two clauses are joined with OR and wrapped in
            // parentheses so the conditions appended after it combine with the whole disjunction.
            string privilegedAuditPolicyCommandEventGroupSql = "(" + auditPolicyCommandSql + "OR" + auditPolicyCommandUnixSql + ")";

            // User and machine filters are built twice: once against Session columns for the
            // command and WashEvent branches, and once against AuditTrailEvent columns. Every call
            // appends to the one shared list under its own name (username versus eventusername),
            // so each branch has distinct parameter names within the single command.
            string conditionUser = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref parameterListAuditTrail, true);
            string conditionMachine = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine", ref parameterListAuditTrail, true);
            // The time conditions take the caller-supplied SQL fragment for each source and add no
            // parameters. Each source needs its own fragment because its time column differs:
            // Command.Time, WashEvent.SystemTime or AuditTrailEvent.EventTime.
            string conditionTimeCommand = SearchHelper.BuildTimeSearchConiditionSql(Command.Time, timeSqlCommand, false);
            string conditionTimeWashEvent = SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent, true);
            string conditionUserAudiEvent = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "eventusername", ref parameterListAuditTrail, true);
            string conditionMachineAuditEvent = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "eventmachine", ref parameterListAuditTrail, true);
            string conditionTimeAudiEvent = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSqlAuditEvent, false);
            // The event type filter applies only to the audit trail branch, matching
            // BaseAuditEventGroup.EventGroup against eventType.
            string conditionEventGroup = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventType, "eventgroup", ref parameterListAuditTrail, true);

            // All three lists must keep the same column order. UNION pairs columns by position,
            // and PublishDataRecord copies reader columns by ordinal into the record built from
            // GetColumns.
            string selectWashEvent = GetWashEventSelectList();
            string selectCommand = GetCommandSelectList();
            // The audit branch joins each event to its base event, category, format string and
            // event group, then filters by the combined policy clause, user, machine, time and
            // event group.
            string selectAuditEvent = GetAuditEventSelectList();

            // Builds one statement: a derived table A made of three SELECT TOP (65536) branches
            // joined by UNION, which also drops rows duplicated across branches, under an outer
            // TOP (65536). Branch one keeps commands beginning with 'dzdo ' or 'sudo '. Branch two
            // keeps WashEvent rows with event codes 1, 3, 4 and 12 that are not on the 'Default'
            // desktop. Its LEFT JOINs match the desktop GUID, as nvarchar(50), to an audit
            // parameter value, and ParameterPosition = 4 OR UniqueId IS NULL keeps rows whose
            // match is at position 4 or that matched nothing. RoleUsed is that event's position-0
            // parameter.
            string strSql = SqlHelper.Build
                ("SELECT TOP(65536) * FROM (SELECT TOP (65536)",
                 selectCommand,
                 "FROM",
                 typeof(Command),
                 "INNER JOIN",             
                 typeof(Session),
                 "WITH (NOLOCK)", 
                 "ON",
                 Session.SessionId,
                 "=",
                 Command.SessionId,
                 "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                 "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                 "WHERE",
                 privilegedAuditPolicyCommandUnixSql,
                 // Trace events with command 'dzdo' or 'sudo'.
                 "AND (", Command.Command, "LIKE","N'dzdo %'", "OR", Command.Command, "LIKE", "N'sudo %')",
                 conditionUser,
                 conditionMachine,
                 conditionTimeCommand,
                 
                 "UNION",
                 "SELECT TOP (65536)",
                 selectWashEvent,
                 ",(SELECT", AuditTrailEventParameterValues.TextValue, "FROM", typeof(AuditTrailEventParameterValues), "WHERE",
                 AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId, "AND", AuditTrailEventParameterValues.ParameterPosition,
                 "=", 0, ")", "AS", "RoleUsed", 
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
                 "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                 "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                 "WHERE",
                 privilegedAuditPolicyCommandSql,
                 "AND",
                 WashEvent.Event,
                 "IN (1, 3, 4, 12)",
                 "AND",
                 DesktopInfo.DesktopName,
                 "<>",
                 defaultDesktop,
                 conditionUser,
                 conditionMachine,
                 conditionTimeWashEvent,
                 "AND",
                 "(",
                 AuditTrailEventParameterValues.ParameterPosition,
                 "=",
                 4,
                 "OR",
                 AuditTrailEvent.UniqueId,
                 "IS NULL",
                 ")",
                 "UNION",
                 "SELECT TOP (65536)",
                 selectAuditEvent,
                 "FROM",
                 typeof(AuditTrailEvent),
                 "INNER JOIN",
                 typeof(BaseAuditTrailEvent),
                 "ON",
                 BaseAuditTrailEvent.Id,
                 "=",
                 AuditTrailEvent.Id,
                 "INNER JOIN",
                 typeof(AuditTrailCategory),
                 "ON",
                 AuditTrailCategory.UniqueID,
                 "=",
                 BaseAuditTrailEvent.CategoryID,
                 "INNER JOIN",
                 typeof(AuditEventStrings),
                 "ON",
                 AuditEventStrings.Id,
                 "=",
                 BaseAuditTrailEvent.Id,
                 "INNER JOIN",
                 typeof(BaseAuditEventGroup),
                 "ON (",
                 BaseAuditEventGroup.Category,
                 "=",
                 AuditTrailCategory.Category,
                 "AND",
                 BaseAuditEventGroup.EventID,
                 "=",
                 BaseAuditTrailEvent.EventID,
                 ")",
                 "WHERE",
                 privilegedAuditPolicyCommandEventGroupSql, 
                 conditionUserAudiEvent,
                 conditionMachineAuditEvent,
                 conditionTimeAudiEvent, 
                 conditionEventGroup,
                 "ORDER BY",
                 "ActivityTime",
                 "ASC) AS A");



            // When publishResult is true, an exception is propagating and the finally block must
            // not call SendResultsEnd.
            SqlConnection sqlConnection = null;
            bool publishResult = false;

            try
            {

                // The report query runs on a separate connection to the audit store database for
                // auditDatabaseId, not on the context connection.
                sqlConnection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                sqlConnection.Open();

                SqlTrace.Trace(sqlConnection, "strSql = {0}", strSql);

                // Result set metadata is sent once before any row. The same record instance is
                // then refilled and sent for every row.
                SqlDataRecord record = CreateDataRecord();
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(sqlConnection, strSql))
                {
                    // Attaches the parameters collected while building the search conditions.
                    command.Parameters.AddRange(parameterListAuditTrail.ToArray());

                    // Get the result from database.
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record);

                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the rethrow lets the finally block close the reader
                        // without first reading through the remaining rows.
                        command.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                // ExecuteAndSend is not allowed while a result set is open on the pipe. The
                // SqlException is therefore rethrown, and publishResult stops the finally block
                // from ending the result set.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    publishResult = true;
                    throw;
                }

                // Otherwise the error is reported with state EmbeddedError and the text "number -
                // message"; for example, number 208 with message Invalid object gives '208 -
                // Invalid object'. The exception is not rethrown after this.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));

            }
            catch (Exception)
            {
                publishResult = true;
                throw;
            }
            finally
            {
                // Closes the audit store connection first. SendResultsEnd runs only when results
                // were started and no exception is on its way out.
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }

                if (SqlContext.Pipe.IsSendingResults && publishResult == false)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Re-raises an error to the caller with severity 16. The state is the ErrorState value
        /// narrowed to a byte. Single quotes in the message are doubled so it stays one T-SQL
        /// literal: it's becomes 'it''s'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int errorState = (byte)error;
            string errorStateStr = errorState.ToString();
            string strErrorMsg = string.Format("'{0}'", msg.Replace("'","''"));
            string strRaiseErrorSql = SqlHelper.Build("RAISERROR (", strErrorMsg, ",16,", errorStateStr, ")");
            using (SqlCommand sqlCommand2 = SqlHelper.CreateCommand(strRaiseErrorSql))
            {
                SqlContext.Pipe.ExecuteAndSend(sqlCommand2);
            }
        }

        /// <summary>
        /// Builds the output schema from the ColumnAttribute on each GetColumns value, in that
        /// order, naming each column with the built text of the value, trimmed. Decimal columns use
        /// MaxLength as precision with scale 0 and are left out if MaxLength is not set. Other
        /// types use MaxLength as the length when it is set. A value with no attribute adds no
        /// column, so every value needs one for the ordinals to stay aligned with the query.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> columns = new List<SqlMetaData>();

            foreach (Enum def in GetColumns())
            {
                FieldInfo fieldInfo = def.GetType().GetField(def.ToString());
                ColumnAttribute defAttr = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;

                if (defAttr != null)
                {
                    if (defAttr.Type == SqlDbType.Decimal)
                    {
                        // For decimal, here should manually specify the maxLength
                        if (defAttr.MaxLength.HasValue)
                        {
                            columns.Add(
                                new SqlMetaData(
                                    SqlHelper.Build(def).Trim(),
                                    defAttr.Type, 
                                    (byte)defAttr.MaxLength.Value, 
                                    0));
                        }
                    }
                    else
                    {
                        columns.Add(
                            defAttr.MaxLength.HasValue
                                ? new SqlMetaData(SqlHelper.Build(def).Trim(), defAttr.Type, defAttr.MaxLength.Value)
                                : new SqlMetaData(SqlHelper.Build(def).Trim(), defAttr.Type));
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(columns.ToArray());

            return record;
        }

        /// <summary>
        /// Copies the first FieldCount reader columns, by position, into the record, replacing all
        /// values from the previous row. This relies on the query's column order matching
        /// GetColumns.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Reset the output with the latest value
            int columnCount = record.FieldCount;

            object[] values = new object[columnCount];

            for (int i = 0; i < columnCount; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// The order here defines output ordinals 0 to 7 and must match the three select lists. For
        /// example, ordinal 3 is AuditTrailEvent.Parameters, which also carries WashEvent.Module
        /// and Command.Command values.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] to = {

                Session.UserName,
                Session.MachineName,
                Command.Time,
                AuditTrailEvent.Parameters,
                WashEvent.Text,
                WashEvent.Event,
                DesktopInfo.DesktopName,
                DesktopInfo.RoleUsed

            };

            return to;
        }

        /// <summary>
        /// Maps each position to its GetColumns value, so 0 maps to Session.UserName and 7 to
        /// DesktopInfo.RoleUsed. Execute passes this map to CreateFromQueryRunResult2 to label
        /// reader columns.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();

            for (int c = columns.Length, i = 0; i < c; i++)
            {
                map[i] = columns[i];
            }

            return map;
        }

        /// <summary>
        /// Carries the report arguments for Execute. The audit store id is not part of it because
        /// Execute resolves that id from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string TimeSqlAuditEvent;
            public string EventType;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand, string timeSqlAuditEvent, string eventType, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.TimeSqlWashEvent = timeSqlWashEvent;
                this.TimeSqlCommand = timeSqlCommand;
                this.TimeSqlAuditEvent = timeSqlAuditEvent;
                this.EventType = eventType;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
      
        /// <summary>
        /// Runs as an iterator: no lookup or query happens until enumeration starts, and the
        /// connection and reader stay open until enumeration ends or the enumerator is disposed. It
        /// first resolves the audit store through two lookup procedures, then calls
        /// PrivilegedActivityReportEventGetV2 by name with the input values.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // The -1 is replaced before use; each failed lookup below throws instead.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinalToColumn = GetOrdinalToColumnMap();

            {
                AuditStoreDatabaseGetByIdV1.Input paramGetAuditStoreDatabaseById = new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId);
                AuditStoreDatabaseGetByIdV1.Output resultGetAuditStoreDatabaseById = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1,
                                                                                            AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, paramGetAuditStoreDatabaseById);
                // A count of zero or less means no audit store database was found for this id, and
                // the report stops with an exception.
                if (resultGetAuditStoreDatabaseById.Count <= 0)
                {
                    string error_message = String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                    throw new System.Exception(error_message);
                }
                else
                {
                    AuditStoreGetByIdV3.Input paramGetAuditStoreById = new AuditStoreGetByIdV3.Input(resultGetAuditStoreDatabaseById.AuditStoreId);
                    AuditStoreGetByIdV3.Output resultGetAuditStoreById = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3,
                                                                                                AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, paramGetAuditStoreById);
                    // This lookup confirms the store exists. The id passed on still comes from the
                    // database lookup.
                    if (resultGetAuditStoreById.Count <= 0)
                    {
                        string error_message = String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", resultGetAuditStoreDatabaseById.AuditStoreId);
                        throw new System.Exception(error_message);
                    }

                    auditStoreId = resultGetAuditStoreDatabaseById.AuditStoreId;
                }
            }
            {
                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    // Parameters are bound by name, so their order here need not follow the
                    // procedure signature.
                    using (SqlCommand sqlCommand = Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.CreateCommand(sqlConnection, "PrivilegedActivityReportEventGetV2", true))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.AddWithValue("@user", input.User);
                        sqlCommand.Parameters.AddWithValue("@machine", input.Machine);
                        sqlCommand.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                        sqlCommand.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                        sqlCommand.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
                        sqlCommand.Parameters.AddWithValue("@eventType", input.EventType);
                        sqlCommand.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                        sqlCommand.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
   
                        SqlDataReader reader = sqlCommand.ExecuteReader();
                        try
                        {
                            // Each row becomes an Output with column identities from
                            // ordinalToColumn and is yielded at once, without buffering the result
                            // set.
                            while (reader.Read())
                            {
                                yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumn, reader);
                            }
                        }
                        finally
                        {
                            // Runs when enumeration finishes or the consumer disposes the
                            // enumerator early, closing the reader before the using blocks release
                            // the command and connection.
                            reader.Close();
                        }
                    }
                }
            }
        }
    }
}
