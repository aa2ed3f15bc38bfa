/*
 * Implements a SQLCLR stored procedure that returns audit trail events for the "DirectAuthorize -
 * Windows" category of the "Zalmevik Suite" product, plus a client-side method that calls it. The
 * procedure checks the caller's audit rights on the context connection and builds one SELECT
 * statement from enum column tokens and search conditions. It runs that statement on the audit
 * store database chosen by id and streams each row back through SqlContext.Pipe. The ordered list
 * in GetColumns drives the SELECT list, the streamed record's metadata and the ordinal-to-column
 * map, so those three stay aligned by position. Execute looks up the audit store for a database
 * id, calls the procedure and yields one mapped output per row.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <remarks>
    /// This class contains both the managed code and the regenerated code for the underlying T/SQL stored
    /// procedure, which are very tightly linked. Any changes in this file should be made to:
    ///         OnlyGWDatabase\DTGateway\StoredProcedures\DirectAuthorizeEventsGet.cs
    /// </remarks>
    [Common.SqlClr.ContainsStoredProcedure]
    [Obsolete("19.73.0.0")]
    public class DirectAuthorizeEventsGet
    {
        /// <summary>
        /// Embedded in the WHERE clause as a quoted literal through string.Format, so the value
        /// must not contain a single quote.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        /// <summary>
        /// eventids is a comma-separated list of event ids; exactSearch affects only the username
        /// and machine conditions, while the parameter value and name conditions always pass true.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "DirectAuthorizeEventsGet")]
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string eventids, string username, string machine,
            string datetime, string auditTrailParameterValue, string auditTrailParameterName, int auditStoreId, int auditDatabaseId, bool exactSearch)
        {
            // Rights are evaluated for the calling session over the in-process context connection;
            // the same object later supplies the trail filters and the audit store connection
            // string.
            AccessRight rights = new AccessRight("context connection=true");
            // Either right is enough; with neither, a severity 16 error with state 127 is executed
            // and sent to the caller.
            if (!rights.CanPerformAudit && !rights.CanManageAuditRole)
            {

                byte errorCode = 127;
                string sqlQuery = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorCode);
                using (var access = SqlHelper.CreateCommand(sqlQuery))
                {
                    SqlContext.Pipe.ExecuteAndSend(access);
                }
            }
            // Builds the comma-separated SELECT list in GetColumns order, which must match the
            // order used by CreateDataRecord and GetOrdinalToColumnMap.
            var fieldList = GetColumns();
            bool first = true;
            StringBuilder sbQuery = new StringBuilder();
            foreach (var field in fieldList)
            {
                // Two columns are replaced by constants aliased to their own names, so the result
                // shape is unchanged: AuditStoreId becomes the auditStoreId argument and
                // SessionType becomes SessionType.Windows converted to TinyInt; for example,
                // auditStoreId 7 yields "7 AS [AuditStoreId]". Matching compares enum names as
                // strings.
                string fieldNullChecked = field.ToString() == Session.AuditStoreId.ToString() ? SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString())) :
                    field.ToString() == Session.SessionType.ToString() ? SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", string.Format("[{0}]", Session.SessionType.ToString())) : SqlHelper.Build(field);
                // The first flag keeps a comma from being placed before the first column.
                if (first)
                {
                    sbQuery.Append(fieldNullChecked);
                    first = false;
                }
                else
                {
                    sbQuery.AppendFormat(",{0}", fieldNullChecked);
                }
            } 
            // Contains compares whole tokens exactly, so "2,4" sets both flags below, while " 2"
            // with a leading space matches neither 2 nor 10.
            string[] eventid = eventids.Split(',');
            // When event 2 or 10 is requested, their ids are ORed into the parenthesized Role
            // condition so those events pass without a Role parameter row; events 4 and 11 are
            // handled the same way just below.
            bool searchForSessionType = (eventid.Contains("2") || eventid.Contains("10"));
            bool getStatus = eventid.Contains("4") || eventid.Contains("11");
            string searchForSessionTypeStr = string.Empty;
            if (searchForSessionType == true)
            {
                searchForSessionTypeStr = SqlHelper.Build("OR",BaseAuditTrailEvent.EventID, "=", "2","OR",BaseAuditTrailEvent.EventID, "=", "10");
            }
            string getStatusStr = string.Empty;
            if (getStatus == true)
            {
                getStatusStr = SqlHelper.Build("OR",BaseAuditTrailEvent.EventID, "=", "4", "OR",BaseAuditTrailEvent.EventID, "=", "11");
            }
            // Read-right filters for Windows and Unix trails are combined with OR and wrapped in
            // parentheses so they bind as one term before the following AND conditions.
            string auditTrailWhereClauseWindow = rights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string auditTrailWhereClauseUnix = rights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            var whereClause = "(" + auditTrailWhereClauseWindow + "OR" + auditTrailWhereClauseUnix + ")";
            var commonParameter = new List<SqlParameter>();
            // Each search helper returns an SQL fragment and appends its SqlParameter objects to
            // commonParameter under a distinct name prefix; the whole list is attached to the
            // command before it runs.
            string userNameSearch = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, username, "username", ref commonParameter, exactSearch);
            string machineNameSearch = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref commonParameter, exactSearch);
            // The time condition is built without the shared parameter list.
            string datetimeSearch = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, datetime, false);
            string auditTrailParameterValueSearch = SearchHelper.BuildSearchConditionSql(AuditTrailEventParameterValues.TextValue, auditTrailParameterValue, "paramvalue", ref commonParameter, true);
            string auditTrailParameterNameSearch = SearchHelper.BuildSearchConditionSql(AuditParameter.Name, auditTrailParameterName, "paramname", ref commonParameter, true);
            string eventidsSearch = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventids, "eventid", ref commonParameter);
            string sql;
            // Without a parameter value, only parameter rows named Role (or those admitted by the
            // event id ORs) are returned; the ParameterPosition = Parameter join condition pairs
            // each stored value with its parameter definition.
            if (string.IsNullOrEmpty(auditTrailParameterValue))
            {
                sql = SqlHelper.Build(
                        "SELECT",
                        sbQuery.ToString(),
                        "FROM",
                        typeof(AuditTrailEvent),
                        "INNER JOIN",
                        typeof(BaseAuditTrailEvent),
                        "ON",
                        AuditTrailEvent.Id,
                        "=",
                        BaseAuditTrailEvent.Id,
                        "INNER JOIN",
                        typeof(AuditTrailEventParameterValues),
                        "ON",
                        AuditTrailEventParameterValues.EventInstanceId,
                        "=",
                        AuditTrailEvent.UniqueId,
                        "INNER JOIN",
                        typeof(AuditParameter),
                        "ON",
                        AuditParameter.AuditEventID,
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
                        whereClause,
                        "AND",
                        AuditTrailProduct.Name,
                        "=",
                        string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                        "AND",
                        AuditTrailCategory.Category,
                        "=",
                        string.Format("'{0}'", DZWIN_CATEGORY),
                        eventidsSearch,
                        userNameSearch,
                        machineNameSearch,
                        "AND",
                        AuditTrailEventParameterValues.ParameterPosition,
                        "=",
                        AuditParameter.Parameter,
                        "AND",
                        "(",
                        AuditParameter.Name,
                        "=",
                        "N'Role'",
                        searchForSessionTypeStr,
                        getStatusStr,
                        ")",
                        datetimeSearch,
                       "ORDER BY", AuditTrailEvent.EventTime, "DESC");
            }
            else
            {
                // With a parameter value, the Role restriction is dropped and the value and name
                // conditions filter the parameter rows instead; both shapes sort newest event
                // first.
                sql = SqlHelper.Build(
                        "SELECT",
                        sbQuery.ToString(),
                        "FROM",
                        typeof(AuditTrailEvent),
                        "INNER JOIN",
                        typeof(BaseAuditTrailEvent),
                        "ON",
                        AuditTrailEvent.Id,
                        "=",
                        BaseAuditTrailEvent.Id,
                        "INNER JOIN",
                        typeof(AuditTrailEventParameterValues),
                        "ON",
                        AuditTrailEventParameterValues.EventInstanceId,
                        "=",
                        AuditTrailEvent.UniqueId,
                        "INNER JOIN",
                        typeof(AuditParameter),
                        "ON",
                        AuditParameter.AuditEventID,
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
                       whereClause,
                        "AND",
                        AuditTrailProduct.Name,
                        "=",
                        string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                        "AND",
                        AuditTrailCategory.Category,
                        "=",
                        string.Format("'{0}'", DZWIN_CATEGORY),
                        eventidsSearch,
                        userNameSearch,
                        machineNameSearch,
                        auditTrailParameterValueSearch,
                        "AND",
                        AuditTrailEventParameterValues.ParameterPosition,
                        "=",
                        AuditParameter.Parameter,
                        auditTrailParameterNameSearch,
                        datetimeSearch,
                       "ORDER BY", AuditTrailEvent.EventTime, "DESC");
            }

            // errorRaised marks an exception that is propagating, so the finally block does not
            // end a result set that failed partway.
            SqlConnection connection = null;
            bool errorRaised = false;
            // The record and its metadata are built before any connection is opened, so a metadata
            // error stops the call before anything is sent.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // Rows come from the audit store database picked by auditDatabaseId, not from the
                // context connection, and are forwarded through the pipe.
                connection = new SqlConnection(rights.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();
                SqlTrace.Trace(connection, "sql {0} ", sql);
                // The result set starts before the query runs, so the caller gets the column
                // layout even when no row matches.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand command = SqlHelper.CreateCommand(connection, sql))
                {
                    command.Parameters.AddRange(commonParameter.ToArray());
                    var reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Values are copied by ordinal, which relies on the SELECT list and
                            // the record metadata having the same column order.
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancel running program if client has close the connection.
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
                // A result set is already open, so the error cannot be sent with ExecuteAndSend;
                // it is rethrown instead. Before the start, it becomes a RAISERROR such as "208 -
                // Invalid object name ...".
                if (SqlContext.Pipe.IsSendingResults == true)
                {
                    errorRaised = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                errorRaised = true;
                throw;
            }
            finally
            {
                // The audit store connection is closed on every path, success or failure.
                if (connection != null)
                {
                    connection.Close();
                }
                // This holds only when no exception escaped after SendResultsStart, so a failed
                // stream is never ended as if complete.
                if ((SqlContext.Pipe.IsSendingResults == true) && (errorRaised == false))
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends msg back as a severity 16 error whose state is the byte value of error; single
        /// quotes are doubled so the message stays one literal, for example it's becomes 'it''s'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string sqlQuery;
            string sqlStatusCode = ((byte) error).ToString();
            string sqlMessage = string.Format("'{0}'", msg.Replace("'", "''"));

            sqlQuery = SqlHelper.Build("RAISERROR (", sqlMessage, ",16,", sqlStatusCode, ")");
            using (var command = SqlHelper.CreateCommand(sqlQuery))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Builds the record layout from the ColumnAttribute on each enum member in GetColumns,
        /// named by the trimmed SqlHelper.Build output. Decimal columns use MaxLength as precision
        /// with scale 0 (MaxLength 18 gives decimal(18,0)) and are skipped without MaxLength; other
        /// types pass MaxLength as the length when it is set.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            var meta = new List<SqlMetaData>();
            var fieldList = GetColumns();

            foreach (var field in fieldList)
            {
                // Looks up the enum member's FieldInfo by its name so its attributes can be read.
                var attribute = field.GetType().GetField(field.ToString());
                var columnProperty = Attribute.GetCustomAttribute(attribute, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnProperty != null)
                {
                    if (columnProperty.Type == SqlDbType.Decimal)
                    {
                        if (columnProperty.MaxLength != null)
                        {
                            meta.Add(new SqlMetaData(SqlHelper.Build(field).Trim(), columnProperty.Type,
                                (byte)columnProperty.MaxLength, 0));
                        }
                    }
                    else
                    {
                        meta.Add(columnProperty.MaxLength == null
                            ? new SqlMetaData(SqlHelper.Build(field).Trim(), columnProperty.Type)
                            : new SqlMetaData(SqlHelper.Build(field).Trim(), columnProperty.Type,
                                (long)columnProperty.MaxLength));
                    }
                }
            }
            return new SqlDataRecord(meta.ToArray());
        }

        /// <summary>
        /// Copies the first record.FieldCount reader columns by position into one array and sets
        /// them on the reused record in a single SetValues call.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] values = new object[fieldCount];
            for (int i = 0; i < fieldCount; ++i)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        /// <summary>
        /// The order here is the positional contract shared by the SELECT list, the record metadata
        /// and the ordinal map. A new array is returned on each call.
        /// </summary>
        private static Enum[] GetColumns()
        {
            var fieldList = new Enum[]
            {
                BaseAuditTrailEvent.EventID,
                AuditTrailEvent.SessionID,
                Session.SessionType,
                AuditTrailEvent.EventTime,
                AuditTrailEvent.Machine,
                AuditTrailEvent.Username,
                AuditTrailEvent.UserSid,
                AuditTrailEvent.Parameters,
                AuditEventStrings.FormatString,
                AuditTrailEvent.ProcessSessionId, 
                AuditTrailEvent.UniqueId,
                Session.AuditStoreId,
                AuditTrailEventParameterValues.TextValue
            };
            return fieldList;
        }

        /// <summary>
        /// Maps each result ordinal to its column enum, for example 0 to EventID and 12 to
        /// TextValue, so Execute can read rows by position.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var fieldList = GetColumns();
            var dictionary = new Dictionary<int, Enum>();
            for (int i = 0, n = fieldList.Length; i < n; ++i)
            {
                dictionary[i] = fieldList[i];
            }
            return dictionary;
        }




        /// <summary>
        /// Filter values passed by the client to Execute; the audit store id is not part of it
        /// because Execute resolves it from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string EventID;
            public string UserName;
            public string MachineName;
            public string Datetime;
            public string AuditTrailParameterValue;
            public string AuditTrailParameterName;
            public int AuditDatabaseId;
            public bool ExactSearch;

            /// <summary>
            /// The first argument is stored in EventID and sent as the eventids list.
            /// </summary>
            public Input(string sessionId, string username, string machinename, string datetime, 
                string auditTrailParameterName, string auditTrailParameterValue, int auditDatabaseId, bool exactSearch)
            {
                EventID = sessionId;
                UserName = username;
                MachineName = machinename;
                AuditTrailParameterValue = auditTrailParameterValue;
                AuditTrailParameterName = auditTrailParameterName;
                Datetime = datetime;
                AuditDatabaseId = auditDatabaseId;
                ExactSearch = exactSearch;
            }
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts. The connection stays open while
        /// results are enumerated and is disposed when enumeration ends or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Find the AuditStoreId of the requested Audit Store database, then invoke the
            // DirectAuthorizeEventsGet stored procedure to fetch the requested events.
            int databaseId = input.AuditDatabaseId;
            var columnMap = GetOrdinalToColumnMap();

            // Resolves the database id to its audit store; an empty result throws before any event
            // query is run.
            var db = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery
                (connectionString, new AuditStoreDatabaseGetByIdV1.Input(databaseId));
            if (db.Count <= 0)
            {
                var message =
                    string.Format(
                        "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                        databaseId);
                throw new Exception(message);
 }
            // Confirms the audit store found above exists; an empty result throws.
            var d = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery
                (connectionString, new AuditStoreGetByIdV3.Input(db.AuditStoreId));
            if (d.Count <= 0)
            {
                var message =
                    string.Format(
                        "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                        db.AuditStoreId);
                throw new Exception(message);
            }
            int auditStoreId = db.AuditStoreId;
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = SqlHelper.CreateCommand(connection, "DirectAuthorizeEventsGet", true))
                {
                    // Runs the registered DirectAuthorizeEventsGet procedure by name, so the
                    // arguments below bind by parameter name rather than by position.
                    command.CommandType = CommandType.StoredProcedure;
                    // Null filter values are sent as empty strings instead of DBNull.
                    command.Parameters.AddWithValue("eventids", input.EventID ?? string.Empty);
                    command.Parameters.AddWithValue("@username", input.UserName ?? string.Empty);
                    command.Parameters.AddWithValue("@machine", input.MachineName ?? string.Empty);
                    command.Parameters.AddWithValue("@datetime", input.Datetime ?? string.Empty);
                    command.Parameters.AddWithValue("@auditTrailParameterValue", input.AuditTrailParameterValue ?? string.Empty);
                    command.Parameters.AddWithValue("@auditTrailParameterName", input.AuditTrailParameterName ?? string.Empty);
                    // The store id comes from the database lookup, not from input.
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    command.Parameters.AddWithValue("@exactSearch", input.ExactSearch);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is turned into an output using the ordinal map built from
                            // GetColumns.
                            yield return QueryRun.Output.CreateFromQueryRunResult(columnMap, reader);
                        }
                    }
                }
            }
        }
    }
}
