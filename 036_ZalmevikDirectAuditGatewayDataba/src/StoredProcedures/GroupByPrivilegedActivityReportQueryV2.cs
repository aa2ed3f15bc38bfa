/*
 * Produces a privileged-activity report listing the distinct user names or machine names involved
 * in privileged activity. It has a server half and a client half. On the server, the SQL CLR
 * procedure checks the client version and the caller's audit right. It then builds a UNION of
 * three queries over wash events, sudo/dzdo commands and audit trail events, runs it against an
 * audit store database and streams each row back through the SQL pipe. On the client, `Execute`
 * resolves the audit store for a database id, calls the procedure by name and yields mapped rows.
 * `GetColumns` feeds both the server's record shape and the client's ordinal map, so the two agree
 * on the single result column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Both halves of the report live here: a CLR entry point registered in SQL Server and a static
    /// client method that invokes it.
    /// </summary>
    [ContainsStoredProcedure]
    public class GroupByPrivilegedActivityReportQueryV2
    {
        /// <summary>
        /// The value carries its own quotes so it drops into the SQL text as a string literal;
        /// wash-event rows whose desktop name equals it are excluded.
        /// </summary>
        private const string defaultDesktop = "'Default'";

        /// <summary>
        /// Only the exact, case-sensitive string "User" selects the user-name column; anything
        /// else, including "user" or null, falls through to the machine-name column.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                return new Enum[] { Session.UserName };
            }
            else
            {
                return new Enum[] { Session.MachineName };
            }
        }

        /// <summary>
        /// Client-side arguments for `Execute`, bound one-for-one to procedure parameters; the
        /// three time strings feed separate filters for wash events, commands and audit trail
        /// events.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string TimeSqlAuditEvent;
            public string EventType;
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand,
                string timeSqlAuditEvent, string eventType, string groupBy, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                TimeSqlAuditEvent = timeSqlAuditEvent;
                EventType = eventType;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Runs inside SQL Server: it validates the caller, builds the union query with
        /// parameterised filters, opens a separate connection to the chosen audit store database
        /// and streams rows to the client through the pipe.
        /// </summary>
        [SqlProcedure(Name = "GroupByPrivilegedActivityReportQueryV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSqlWashEvent, string timeSqlCommand,
            string timeSqlAuditEvent, string eventType, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // Checked first, so a client version that `CheckVersion` rejects ends the call before
            // any rights lookup or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are evaluated over the context connection, that is, in the caller's own
            // session.
            AccessRight accessRight = new AccessRight("context connection=true");
            if (!accessRight.CanPerformAudit)
            {
                // Without the audit right the procedure sends a severity-16 RAISERROR to the
                // client and returns before any result set is started.
                byte errorState = 127;
                string accessDeniedSql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorState);
                using (SqlCommand cmd = SqlHelper.CreateCommand(accessDeniedSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            // Since the old table and SP will not be kept up to date with new event types,
            // we need to load the data from the old tables and verify the new events against the
            // audit trail db.
            string sessionDbWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.WindowsAudit), false);
            // The four clauses differ by target type and by the final flag; the two false variants
            // restrict the wash-event and command branches, and the two true variants together
            // restrict the audit trail branch.
            string uxDbWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.UnixAudit), false);
            string sessionDbAuditTrailWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.WindowsAudit), true);
            string uxDbAuditTrailWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.UnixAudit), true);
            // The parentheses keep the Windows and Unix alternatives grouped, so the later AND
            // filters apply to the whole OR rather than to its second half.
            var auditTrailWhereClause = "(" + sessionDbAuditTrailWhereClause + "OR" + uxDbAuditTrailWhereClause + ")";
            // Each search builder appends its parameters to this one shared list through `ref`, so
            // every parameter name passed in must be distinct. That is why the same user and
            // machine values are registered twice, once under "username"/"machine" and once under
            // "eventusername"/"eventmachine".
            var sqlParams = new List<SqlParameter>();
            // These two filters are reused in both the wash-event and the command branches, so
            // their parameters are added once and referenced twice in the SQL.
            var userFilter = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref sqlParams, true);
            var machineFilter = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine", ref sqlParams, true);
            // The command and wash-event time filters pass different final flags to the builder,
            // so the two time columns are filtered differently.
            var timeCommandFilter = SearchHelper.BuildTimeSearchConiditionSql(Tables.Command.Time, timeSqlCommand, false);
            var timeWashEventFilter = SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent, true);
            var eventUserNameFilter = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "eventusername", ref sqlParams, true);
            var eventMachineFilter = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "eventmachine", ref sqlParams, true);
            var eventTimeFilter = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSqlAuditEvent, false);
            // The event-type filter is used only in the audit trail branch.
            var eventTypeFilter = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventType, @"eventgroup", ref sqlParams, true);

            // The query is three DISTINCT one-column SELECTs joined by UNION, which also removes
            // duplicates across branches, so each name appears once. The column follows the same
            // "User" test as `GetColumns`; for example, groupBy "Machine" picks
            // Session.MachineName in the first two branches and AuditTrailEvent.Machine in the
            // third.
            string strSql =
                SqlHelper.Build(
                // fetch sessions from wash event table
                "(SELECT",
                            "DISTINCT",
                            groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName),
                            "FROM", typeof(WashEvent),
                            "INNER JOIN", typeof(Tables.Session), "WITH (NOLOCK)", "ON", Tables.Session.SessionId, "=", Tables.WashEvent.SessionId,
                            "INNER JOIN", typeof(DesktopInfo), "ON", Tables.WashEvent.DesktopGuid, "=", Tables.DesktopInfo.DesktopGuid,
                            "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                            "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                            "WHERE", sessionDbWhereClause, "AND",
                            WashEvent.Event, "IN (1, 3, 4, 12)", "AND",
                            DesktopInfo.DesktopName, "<>", defaultDesktop,
                            userFilter, machineFilter, timeWashEventFilter,
                        ")",
                "UNION",
                // fetch sessions from command table for elevated command
                "(SELECT",
                            "DISTINCT",
                            groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName),
                            "FROM", typeof(Tables.Command),
                            "INNER JOIN", typeof(Tables.Session), "WITH (NOLOCK)", "ON", Tables.Session.SessionId, "=", Tables.Command.SessionId,
                            "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                            "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                            "WHERE", uxDbWhereClause, "AND", 
                            "(", Tables.Command.Command, "LIKE", "N'dzdo %'", "OR",
                            Tables.Command.Command, "LIKE", "N'sudo %')",
                            userFilter, machineFilter, timeCommandFilter,
                        ")",
                "UNION",
                // fetch sessions from audit trail event table
                "(SELECT",
                            "DISTINCT",
                            groupBy == "User" ? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine),
                            "FROM", typeof(AuditTrailEvent),
                            "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                            "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                            "INNER JOIN", typeof(BaseAuditEventGroup), "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
                                "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                            "WHERE", auditTrailWhereClause,
                            eventUserNameFilter, eventMachineFilter, eventTimeFilter, eventTypeFilter,
                        ")");
            // `conn` stays null until construction succeeds, so `finally` can tell whether there
            // is anything to close. `isTransmissionStarted` is set on rethrow to stop `finally`
            // from ending the result set.
            SqlConnection conn = null;
            bool isTransmissionStarted = false;
            // The record is built before execution because its metadata fixes the result-set
            // shape, and the same instance is refilled and resent for every row.
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // The report query runs against the audit store database selected by id, not the
                // context connection, because the joined tables live there.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);
                // The result set is opened before the query executes, so any failure after this
                // point finds the pipe already sending results.
                SqlContext.Pipe.SendResultsStart(record);
                using (var cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    // The parameters registered by the filter builders are attached here, matching
                    // the placeholders they wrote into the SQL text.
                    cmd.Parameters.AddRange(sqlParams.ToArray());

                    SqlDataReader reader = cmd.ExecuteReader();

                    try
                    {
                        // Each row is copied into the shared record and sent immediately, so
                        // nothing is buffered in the procedure.
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record, conn);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Cancelling before rethrowing stops the server producing the remaining
                        // rows before the reader is closed.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        // Closed on both the success and the failure path, before the command and
                        // connection are disposed.
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Can't access Pipe if already sending results
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // The error is rethrown as is and `finally` is told not to call
                    // `SendResultsEnd`.
                    isTransmissionStarted = true;
                    throw;
                }
                // Reached only when no result set has started, for example when the connection
                // fails to open; the error number and message are resent as a RAISERROR instead.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (System.Exception)
            {
                // Any other exception is rethrown, and the flag stops `finally` from ending the
                // result set.
                isTransmissionStarted = true;
                throw;
            }
            finally
            {
                // `conn` is null if building the connection string or the connection threw.
                if (conn != null)
                {
                    conn.Close();
                }
                // On normal completion this closes the open result set; after an early
                // SqlException, `IsSendingResults` is false and nothing is sent.
                if (SqlContext.Pipe.IsSendingResults && !isTransmissionStarted)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Single quotes are doubled so the message stays inside one SQL literal; for example,
        /// "can't" becomes 'can''t'. The `ErrorState` value, cast to byte, becomes the RAISERROR
        /// state at severity 16.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            byte errorState = (byte)error;
            string errorStateStr = errorState.ToString();
            var quotedMsg = string.Format("'{0}'", msg.Replace("'", "''"));
            string sqlCommand = SqlHelper.Build("RAISERROR (", quotedMsg, ",16,", errorStateStr, ")");
            using (SqlCommand raiseErrorCommand = SqlHelper.CreateCommand(sqlCommand))
            {
                SqlContext.Pipe.ExecuteAndSend(raiseErrorCommand);
            }
        }

        /// <summary>
        /// Builds result metadata by reflecting each enum member's `ColumnAttribute`; the column
        /// name is the trimmed `SqlHelper.Build` text. Decimal columns take `MaxLength` as
        /// precision with scale 0 and are omitted when it is absent, other types use `MaxLength` as
        /// length when present, and members without the attribute are dropped.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaData = new List<SqlMetaData>();
            foreach (var e in GetColumns(groupBy))
            {
                FieldInfo enumField = e.GetType().GetField(e.ToString());
                ColumnAttribute colAttribute =
                    Attribute.GetCustomAttribute(enumField, typeof(ColumnAttribute)) as ColumnAttribute;
                if (colAttribute != null)
                {
                    if (colAttribute.Type == System.Data.SqlDbType.Decimal)
                    {
                        if (colAttribute.MaxLength.HasValue)
                        {
                            metaData.Add(new SqlMetaData(SqlHelper.Build(e).Trim(), colAttribute.Type, (byte)colAttribute.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        metaData.Add(colAttribute.MaxLength != null
                            ? new SqlMetaData(SqlHelper.Build(e).Trim(), colAttribute.Type, colAttribute.MaxLength.Value)
                            : new SqlMetaData(SqlHelper.Build(e).Trim(), colAttribute.Type));
                    }
                }
            }
            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader columns by ordinal, which relies on the SELECT list
        /// order matching the metadata order, and traces each value with its runtime type.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);

            object[] values = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                values[iRecord] = reader[iRecord];
                
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}",
                    iRecord, values[iRecord], values[iRecord].GetType());
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Maps result ordinal to enum column for the client; it uses the same `GetColumns` call as
        /// the server, so ordinal 0 names the column the procedure returns.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            var ordinalToColumnMap = new Dictionary<int, Enum>();

            var columns = GetColumns(groupBy);
            int nRtn = columns.Length;

            for (int i = 0; i < nRtn; i++)
            {
                ordinalToColumnMap[i] = columns[i];
            }

            return ordinalToColumnMap;
        }

        /// <summary>
        /// Because this is an iterator, none of the lookups or the query run until enumeration
        /// begins, and any exception surfaces at the first MoveNext.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString,
            GroupByPrivilegedActivityReportQueryV2.Input input)
        {
            // The -1 value is overwritten with the looked-up store id before it is sent as a
            // parameter.
            int auditStoreId = -1;
            int auditStoreDbId = input.AuditDatabaseId;
            var ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);
            
            // Resolves the database id to its parent audit store; an empty result throws with the
            // database id in the message.
            var auditStoreIfo = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input,
                AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.
                ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditStoreDbId));
            if (auditStoreIfo.Count <= 0)
            {
                string errStr = string.Format("Failed to get Audit Store Database information from Audit Server. " +
                    "The Audit Store Database id is: {0}", auditStoreDbId);
                throw new Exception(errStr);
            }

            // Confirms the parent audit store itself exists before the report is queried.
            var auditStore = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input,
                AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString,
                new AuditStoreGetByIdV3.Input(auditStoreIfo.AuditStoreId));
            if (auditStore.Count <= 0)
            {
                string errStr = string.Format("Failed to get Audit Store information from Audit Server. " +
                    "The Audit Store id is: {0}", auditStoreIfo.AuditStoreId);
                throw new Exception(errStr);
            }

            // The store id comes from the database record, not from `Input`.
            auditStoreId = auditStoreIfo.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "GroupByPrivilegedActivityReportQueryV2", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Each `Input` field is bound by name to the matching procedure parameter;
                    // @AuditStoreId uses the id resolved above.
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    cmd.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    cmd.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
                    cmd.Parameters.AddWithValue("@eventType", input.EventType);
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        // Rows are yielded while the connection is open; disposing the enumerator
                        // early runs the `finally` and the `using` blocks, closing the reader and
                        // connection.
                        while (reader.Read())
                        {
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }
    }
}
