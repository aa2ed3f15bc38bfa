/*
 * Lists the distinct user names or machine names that show privileged activity, as a SQL CLR
 * stored procedure plus a client-side caller for it. The procedure checks the client version and
 * the caller's audit permission. It then builds one UNION query over Windows desktop events, Unix
 * dzdo/sudo commands and grouped audit-trail events, each part limited to the audit trails the
 * caller may read and to the optional filters. It runs that query against the audit store database
 * chosen by id and streams each row back through the SQL pipe as a one-column record. Execute
 * first resolves the audit database and its store through two other stored procedures, then calls
 * this procedure by name and yields one output per row, using an ordinal-to-column map built from
 * the same group-by rule.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.Extensions;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using StoredProcedure = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure;
using ParameterDirection = Zalmevik.DirectAudit.Common.SqlClr.ParameterDirection;
using ContainsStoredProcedure = Zalmevik.DirectAudit.Common.SqlClr.ContainsStoredProcedure;
using StoredProcedureAttribute = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Holds no state between calls; the procedure entry point, its helpers and Execute pass
    /// everything through parameters.
    /// </summary>
    [ContainsStoredProcedure]
    public class GroupByPrivilegedActivityReportQueryV2
    {
        /// <summary>
        /// Filter values for Execute; each string is forwarded unchanged as a procedure parameter,
        /// and AuditDatabaseId is used both for the store lookups and as a parameter.
        /// </summary>
        public struct Input
        {
            public Input(
                string user,
                string machine,
                string timeSqlWashEvent,
                string timeSqlCommand,
                string timeSqlAuditEvent,
                string eventType,
                string groupBy,
                int auditDatabaseId)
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
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string TimeSqlAuditEvent;
            public string EventType;
            public string GroupBy;
            public int AuditDatabaseId;
        }

        /// <summary>
        /// Already quoted as a SQL literal, so it can be placed straight into the Windows branch to
        /// exclude events from the desktop named Default.
        /// </summary>
        private const string defaultDesktop = "'Default'";
        /// <summary>
        /// Only the exact string "User" selects the user name column; any other value, including
        /// null or "user", selects the machine name column. The query branches use the same test,
        /// so the record shape and the selected column always agree.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            //Result Columns
            return groupBy == "User" ?
                        new Enum[] { Session.UserName } :
                            new Enum[] { Session.MachineName };
        }

        /// <summary>
        /// Registered under this name, which is also the name Execute uses to call it with named
        /// parameters.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupByPrivilegedActivityReportQueryV2")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string user,
            string machine,
            string timeSqlWashEvent,
            string timeSqlCommand,
            string timeSqlAuditEvent,
            string eventType,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId
            )
        {
            //Make sure the client version compatible with the DB version
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The permission check runs over the context connection, so rights are those of the
            // calling session.
            AccessRight ac = new AccessRight("context connection=true");
            // Without audit permission the caller gets a severity 16 error with state 127, and no
            // query is built or run.
            if (!ac.CanPerformAudit)
            {
                //the user does not have permission to access audit
                byte error = 127;
                string errorSql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", error);
                using (SqlCommand cmd = SqlHelper.CreateCommand(errorSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            //Audit Trail conditions
            string whereAuditTrailsWin = ac.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), false);
            // The false variants restrict the Session-based Windows and Unix branches; the true
            // variants are combined below for the audit-trail branch.
            string whereAuditTrailsUnix = ac.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);
            string whereAuditTrailsWinAudit = ac.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string whereAuditTrailsUnixAudit = ac.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);

            // An audit-trail event passes if either the Windows or the Unix trail rules allow it;
            // the parentheses keep this OR from mixing with the filter fragments appended after it
            // in the WHERE clause.
            string whereAuditTrailAudit = "(" + whereAuditTrailsWinAudit + "OR" + whereAuditTrailsUnixAudit + ")";

            // SQL Parameters 
            List<SqlParameter> parameterList = new List<SqlParameter>();
            // Each search call adds its SqlParameters to parameterList under the given name prefix
            // and returns a SQL fragment. The fragment is placed directly after the other WHERE
            // conditions, with no AND between them, and the user and machine fragments are reused
            // in both the Windows and Unix branches.
            string usernameSql = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username",
                                                                        ref parameterList, true);
            string machineNameSql = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine",
                                                                        ref parameterList, true);

            // Each time string becomes a condition on its own table's time column, so desktop
            // events, commands and audit events can each have a separate range.
            string timeSqlCommandCondition = SearchHelper.BuildTimeSearchConiditionSql(Command.Time, timeSqlCommand, false);
            string timeSqlWashEventCondition = SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent, true);

            //for auditTrail
            string usernameAuditSql = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user,
               "eventusername", ref parameterList, true);
            // The audit-trail branch filters on AuditTrailEvent columns instead of Session, so the
            // same user and machine values get separate parameter names in the shared list.
            string machineNameAuditSql = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine,
                                                                        "eventmachine", ref parameterList, true);
            string timeSqlAuditTrail = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSqlAuditEvent, false);
            // The event type value may name several groups; its condition applies only to the
            // audit-trail branch.
            string eventTypeSql = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventType, "eventgroup", ref parameterList, true);

            // The query has three parenthesised SELECT DISTINCT blocks joined by UNION, which also
            // removes duplicates across blocks, so a user found in both desktop and command
            // activity appears once. Every block selects exactly one column, which matches the
            // single-column record. The Unix block keeps only commands that start with "dzdo " or
            // "sudo ".
            string strSql =
                    // Activity monitoring
                    SqlHelper.Build(
                        "(SELECT", "DISTINCT", groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName), "FROM", typeof(WashEvent),
                        "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", WashEvent.SessionId,
                        "INNER JOIN", typeof(DesktopInfo), "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
                        "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                        "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                        "WHERE", whereAuditTrailsWin,
                        "AND", WashEvent.Event, "IN (1, 3, 4, 12)",
                        "AND", DesktopInfo.DesktopName, "<>", defaultDesktop,
                        usernameSql,
                        machineNameSql,
                        timeSqlWashEventCondition,
                        ")",
                        "UNION",
                        //for command
                        "(SELECT", "DISTINCT", groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName),
                        "FROM", typeof(Command),
                        "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", Command.SessionId,
                        "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                        "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                        "WHERE", whereAuditTrailsUnix,
                        "AND", "(", Command.Command, "LIKE", "N'dzdo %'", "OR", Command.Command, "LIKE", "N'sudo %')",
                        usernameSql,
                        machineNameSql,
                        timeSqlCommandCondition,
                        ")",
                        "UNION",
                        //for Privileged Auth
                        "(SELECT", "DISTINCT", groupBy == "User" ? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine),
                        "FROM", typeof(AuditTrailEvent), "INNER JOIN", typeof(BaseAuditTrailEvent), "ON",
                        BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                        "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                        "INNER JOIN", typeof(BaseAuditEventGroup), "ON (",
                        BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category, "AND",
                        BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                        "WHERE", whereAuditTrailAudit,
                        usernameAuditSql,
                        machineNameAuditSql,
                        timeSqlAuditTrail,
                        eventTypeSql,
                        ")"
                    );


            // Database location        
            SqlConnection conn = null;
            // Set when an exception is rethrown, so that finally does not end a result set that is
            // being abandoned.
            bool sendingResults = false;

            // Destination for query results
            var records = CreateDataRecord(groupBy);
            // The query runs on its own connection to the audit store database, not on the context
            // connection, which is why finally closes it.
            try
            {
                conn = new SqlConnection(ac.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                // Records the full generated SQL on the connection for tracing.
                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // Send data back to client
                SqlContext.Pipe.SendResultsStart(records);

                // The parameter names collected above must match the ones embedded in the
                // fragments; both come from the same search helper calls.
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(parameterList.ToArray());
                    // If reading or sending a row fails, the command is cancelled before the
                    // rethrow so the server stops producing rows, and the reader is closed in
                    // every case.
                    SqlDataReader reader = cmd.ExecuteReader();

                    try
                    {
                        while (reader.Read())
                        {
                            // The same SqlDataRecord is overwritten for each row and sent
                            // immediately, so no row is buffered.
                            PublishDataRecord(reader, records, conn);
                            SqlContext.Pipe.SendResultsRow(records);
                        }
                    }
                    catch (Exception)
                    {
                        cmd.Cancel();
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
                // Can not raise error after sending results
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // Once SendResultsStart has run, a RAISERROR cannot go through the pipe, so
                    // the exception is rethrown and SendResultsEnd is skipped.
                    sendingResults = true;
                    throw;
                }
                else
                {
                    // Before results start, a SQL error becomes a RAISERROR of its number and
                    // message; for example, Number 50000 with message Bad is sent as "50000 -
                    // Bad".
                    RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch (Exception)
            {
                // Any other exception is rethrown and likewise prevents the result set from being
                // ended.
                sendingResults = true;
                throw;
            }
            finally
            {
                // The result set is ended only when it was started and no exception is being
                // rethrown.
                if (conn != null) conn.Close();
                if (SqlContext.Pipe.IsSendingResults && !sendingResults)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends a severity 16 error whose state is the byte value of the given ErrorState.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string errorStr = ((byte)error).ToString();
            // Single quotes are doubled so the message stays one SQL string literal: It's becomes
            // 'It''s'.
            string msgStr = string.Format("'{0}'", msg.Replace("'", "''"));
            string strSql = SqlHelper.Build("RAISERROR (", msgStr, ",16,", errorStr, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }


        /// <summary>
        /// Derives the name, SQL type and length of each result column from the ColumnAttribute on
        /// its enum field; a field without the attribute adds no column.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaDataList = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);
            foreach (Enum column in columns)
            {
                // Finds the enum member's field by its name, for example the UserName field of the
                // type that declares Session.UserName.
                System.Reflection.FieldInfo info = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttribute =
                    Attribute.GetCustomAttribute(info, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    // A Decimal column takes its precision from MaxLength with scale 0, and is
                    // left out when MaxLength is absent; other types get a length only when one is
                    // given.
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength != null)
                        {
                            metaDataList.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type,
                                                             (byte)columnAttribute.MaxLength.Value, (byte)0));
                        }
                    }
                    else
                    {
                        metaDataList.Add(columnAttribute.MaxLength == null
                                             ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type)
                                             : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type,
                                                               (long)columnAttribute.MaxLength.Value));
                    }
                }
            }

            return new SqlDataRecord(metaDataList.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader columns by ordinal into the record; this works
        /// because every query block selects its column in the same order as GetColumns.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            // Map the values in the database to the ones that will be returned to client.
            int numRecordField = record.FieldCount;

            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);
            object[] oneRecord = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                oneRecord[iRecord] = reader[iRecord];
                // Logs each value with its runtime type; DBNull values appear as DBNull, not null.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, oneRecord[iRecord], oneRecord[iRecord].GetType());
            }
            record.SetValues(oneRecord);
        }


        /// <summary>
        /// Maps result ordinals to column enums; for "User" the map is {0: Session.UserName}, and
        /// for anything else it is {0: Session.MachineName}.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> ordinalToColumnMap = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            int columnCount = columns.Length;
            for (int i = 0; i < columnCount; i++)
            {
                ordinalToColumnMap[i] = columns[i];
            }
            return ordinalToColumnMap;
        }

        //StoredProcedureV2 interface with data server
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, GroupByPrivilegedActivityReportQueryV2.Input input)
        {
            // Because Execute is an iterator, none of this, including the lookups, runs until
            // enumeration begins.
            int auditStoreId;
            int auditDatabaseId = input.AuditDatabaseId;

            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);
            // Looks up the audit database by id; an empty result stops the call before any report
            // query is sent.
            var auditDatabase = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1,
                                                                AuditStoreDatabaseGetByIdV1.Input,
                            AuditStoreDatabaseGetByIdV1.Output,
                            AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString,
                            new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (auditDatabase.Count <= 0)
                throw new Exception(string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId));
            // Confirms that the audit store owning that database exists, using the store id
            // returned by the lookup above.
            var auditStore = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3,
                                                                AuditStoreGetByIdV3.Input,
                            AuditStoreGetByIdV3.Output,
                            AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString,
                            new AuditStoreGetByIdV3.Input(auditDatabase.AuditStoreId));
            if (auditStore.Count <= 0)
                throw new Exception(string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditDatabase.AuditStoreId));
            auditStoreId = auditDatabase.AuditStoreId;
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Calls the procedure above by name over a client connection, which stays open
                // until enumeration ends or the enumerator is disposed.
                using (var cmd = SqlHelper.CreateCommand(conn, "GroupByPrivilegedActivityReportQueryV2", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    cmd.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    cmd.Parameters.AddWithValue("@timeSqlAuditEvent",input.TimeSqlAuditEvent);
                    cmd.Parameters.AddWithValue("@eventType", input.EventType);
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is turned into an output through the ordinal map, so column
                            // 0 is read as the group-by column.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }

    }
}
