/*
 * Implements a SQL CLR stored procedure that returns DirectAuthorize Windows audit trail events
 * from one audit store database, and a client-side Execute that calls it by name. The procedure
 * checks the caller's audit rights over the context connection. It then builds one SELECT that
 * joins event, base event, parameter value, parameter, string, category and product tables,
 * filtered by readable audit trails and the search arguments. It streams the rows through
 * SqlContext.Pipe. GetColumns fixes the column order shared by the SELECT list, the result
 * metadata, the positional row copy and the ordinal map used by Execute, so any change there
 * affects all four.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using QueryRun = Zalmevik.DirectAudit.GatewayDatabase.Query.StoredProceduresRun.DirectAuthorizeEventsGetRun;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Marks the class as holding a stored procedure; the procedure itself is the static
    /// StoredProcedure method below.
    /// </summary>
    [ContainsStoredProcedure]
    public class DirectAuthorizeEventsGet
    {
        /// <summary>
        /// Search arguments for Execute; string fields may be null, and Execute sends each null as
        /// an empty string.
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
            /// The sessionId argument is stored in EventID, which Execute passes as the eventids
            /// parameter.
            /// </summary>
            public Input(string sessionId, string username, string machinename, string datetime, string auditTrailParameterName, string auditTrailParameterValue, int auditDatabaseId, bool exactSearch)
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
        /// Matched as a quoted literal against the product name in the WHERE clause.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        /// <summary>
        /// Matched as a quoted literal against the category, so only events in this category are
        /// returned.
        /// </summary>
        const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        
        [SqlProcedure(Name = "DirectAuthorizeEventsGet")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string eventids,
            string username,
            string machine,
            string datetime,
            string auditTrailParameterValue,
            string auditTrailParameterName,
            int auditStoreId,
            int auditDatabaseId,
            bool exactSearch)
        {

            // Rights are read through the caller's context connection before any audit store
            // database is opened.
            AccessRight access = new AccessRight("context connection=true");

            // Either right is enough; without both, a severity 16 error with state 127 is raised
            // and no result set is sent.
            if (!access.CanPerformAudit && !access.CanManageAuditRole)
            {
                Byte errorState = 127;
                String sqlstring = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorState);
                using (SqlCommand cmd = SqlHelper.CreateCommand(sqlstring))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            #region Build sql query

            // Same array that CreateDataRecord uses, so SELECT positions line up with the metadata
            // positions.
            Enum[] columns = DirectAuthorizeEventsGet.GetColumns();

            {
                bool isFirstColumn = true;
                StringBuilder columnsInQuery = new StringBuilder();
                foreach (Enum column in columns)
                {
                	String columnname = string.Empty;
                	// Session is not joined. AuditStoreId is therefore selected as the
                	// auditStoreId argument, aliased to the column name.
                	if (column.ToString() == Session.AuditStoreId.ToString())
                	{
		                columnname = SqlHelper.Build(auditStoreId, "AS",string.Format("[{0}]", Session.AuditStoreId.ToString()));
			        }
                	else if (column.ToString() == Session.SessionType.ToString())
                	{
		                // Every row reports the Windows session type, as a TinyInt constant under
		                // the SessionType name.
		                columnname = SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", string.Format("[{0}]", Session.SessionType.ToString()));
			        }
					else 
					{
		                columnname = SqlHelper.Build(column);
			        }
                    
                    // Joins column expressions with commas and puts none before the first.
                    if (isFirstColumn)
                    {
                        columnsInQuery.Append(columnname);
                        isFirstColumn = false;
                    }
                    else
                    {
                        columnsInQuery.AppendFormat(",{0}", columnname);
                    }
                }

                // Matching is by exact string, so "1,2,5" sets containRoleId but "1, 2" does not,
                // because " 2" keeps its space.
                string[] eventIdsArray = eventids.Split(',');
                // Event IDs 2 or 10, and 4 or 11 below, widen the parameter filter used when no
                // parameter value is given.
                bool containRoleId = ((IList<string>) eventIdsArray).Contains("2") || ((IList<string>) eventIdsArray).Contains("10");
                bool containPasswordCheckedOutId = ((IList<string>)eventIdsArray).Contains("4") || ((IList<string>)eventIdsArray).Contains("11");

                // Limits results to audit trails the caller may read, for both Windows and Unix
                // audit types, combined with OR inside parentheses.
                string winAuditTrailWhere = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
                string unixAuditTrailWhere = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
                string sessionWhere = "(" + winAuditTrailWhere + "OR" + unixAuditTrailWhere + ")";
                // Filled by the search helpers through ref and attached to the command just before
                // it runs.
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                
                // exactSearch applies only to username and machine; parameter value and name
                // always use exact matching.
                string search_username = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, username, "username", ref sqlParameters, exactSearch);
                string search_machine = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref sqlParameters, exactSearch);
                // The time condition is built without adding to sqlParameters.
                string search_datetime = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, datetime, false);
                string search_parameter_value = SearchHelper.BuildSearchConditionSql(AuditTrailEventParameterValues.TextValue, auditTrailParameterValue, "paramvalue", ref sqlParameters, true);
                string search_parameter_name = SearchHelper.BuildSearchConditionSql(AuditParameter.Name, auditTrailParameterName, "paramname", ref sqlParameters, true);
                string search_eventids = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventids, "eventid", ref sqlParameters);

                // With no parameter value, a parameter row qualifies only if its position matches
                // and it is named Role, or if its event ID is one of the requested special IDs.
                // For eventids "4" this yields (Name = N'Role' OR EventID = 4 OR EventID = 11).
                // Otherwise the value and name conditions apply. Results are ordered newest first.
                string sql =
                    SqlHelper.Build("SELECT",
                        columnsInQuery.ToString(),
                        "FROM",
                        typeof (AuditTrailEvent),
                        "INNER JOIN",
                        typeof (BaseAuditTrailEvent),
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
                        sessionWhere,
                        "AND",
                        AuditTrailProduct.Name,
                        "=",
                        String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                        "AND",
                        AuditTrailCategory.Category,
                        "=",
                        String.Format("'{0}'", DZWIN_CATEGORY),
                        search_eventids,
                        search_username,
                        search_machine,
                        string.IsNullOrEmpty(auditTrailParameterValue) ?
                            SqlHelper.Build("AND", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter,
                            "AND", "(", AuditParameter.Name, "=", "N'Role'",
                               (containRoleId ? SqlHelper.Build("OR", BaseAuditTrailEvent.EventID, "=", "2", "OR",
                                 BaseAuditTrailEvent.EventID, "=", "10") : String.Empty),
                               (containPasswordCheckedOutId ? SqlHelper.Build("OR", BaseAuditTrailEvent.EventID, "=", "4", "OR",
                                 BaseAuditTrailEvent.EventID, "=", "11") : String.Empty),")") : SqlHelper.Build(search_parameter_value, "AND", AuditTrailEventParameterValues.ParameterPosition,"=",AuditParameter.Parameter, search_parameter_name),
                        search_datetime, "ORDER BY", AuditTrailEvent.EventTime, "DESC"
                    );


                // Declared outside the try so the finally block can close it.
                SqlConnection conn = null;
                {
                    // Set when an exception is rethrown, so that the finally block does not call
                    // SendResultsEnd.
                    bool dontCloseContext = false;
                    SqlDataRecord returnRecord = CreateDataRecord();

                    try
                    {
                        // Queries go to the audit store database chosen by auditDatabaseId, not to
                        // the context connection.
                        conn = new SqlConnection(access.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                        conn.Open();

                        SqlTrace.Trace(conn, "sql {0} ", new object[] { sql });

                        // The result set is started before the query runs, so a query with no rows
                        // still sends an empty result set.
                        SqlContext.Pipe.SendResultsStart(returnRecord);
                        using (SqlCommand command = SqlHelper.CreateCommand(conn,sql))
                        {
                            command.Parameters.AddRange(sqlParameters.ToArray());
                            SqlDataReader reader = command.ExecuteReader();
                            try
                            {
                                while (reader.Read())
                                {
                                    // Each reader row is copied into the single reused record and
                                    // sent right away.
                                    PublishDataRecord(reader, returnRecord);
                                    SqlContext.Pipe.SendResultsRow(returnRecord);
                                }
                            }
                            catch (Exception)
                            {
                                // Cancelling first means closing the reader does not have to read
                                // the rest of the rows.
                                command.Cancel();
                                throw;
                            }
                            finally
                            {
                                reader.Close();
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        // Once results have started, the SqlException is rethrown instead of being
                        // turned into RAISERROR.
                        if (SqlContext.Pipe.IsSendingResults)
                        {
                            dontCloseContext = true;
                            throw;
                        }

                        // Otherwise the failure is reported as a SQL error, for example "208 -
                        // Invalid object name ...".
                        RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", exception.Number, exception.Message));
                    }
                    catch (Exception)
                    {
                        dontCloseContext = true;
                        throw;
                    }
                    finally
                    {
                        if (conn != null)
                        {
                            // The audit store connection is closed on every path, whether it
                            // succeeds or fails.
                            conn.Close();
                        }
                        // Ends the result set only if it was started and no exception is being
                        // rethrown.
                        if (SqlContext.Pipe.IsSendingResults && !dontCloseContext)
                        {
                            SqlContext.Pipe.SendResultsEnd();
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Sends RAISERROR at severity 16, using the enum's integer as the state.
        /// </summary>
        static void RaiseError(ErrorState error, string msg)
        {
            int errorState = (int)error;
            string errorStateString = string.Format("{0}", errorState);
            // Doubles single quotes so the message stays one SQL literal; "can't" becomes
            // 'can''t'.
            string msgString = string.Format("'{0}'", msg.Replace("'", "''"));

            string sql = SqlHelper.Build("RAISERROR (", msgString, ",16,", errorStateString, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Builds result metadata from each column's ColumnAttribute, read by reflection on the
        /// enum field, with the name taken from SqlHelper.Build(column) trimmed.
        /// </summary>
        static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> metadataList = new List<SqlMetaData>();

            Enum[] columns = GetColumns();

            foreach (Enum column in columns)
            {
                System.Reflection.FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttribute =
                        Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute))
                        as ColumnAttribute;
                
                // A column without ColumnAttribute gets no metadata entry.
                if (columnAttribute == null)
                {
                    continue;
                }

                // For Decimal, MaxLength serves as the precision with scale 0. A Decimal column
                // without MaxLength is skipped.
                if (columnAttribute.Type == SqlDbType.Decimal)
                {
                    if (columnAttribute.MaxLength != null)
                    {
                        metadataList.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength, 0));
                    }
                    continue;
                }

                // Other types get a length only when MaxLength is set.
                metadataList.Add(columnAttribute.MaxLength != null
                    ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type, (long)columnAttribute.MaxLength)
                    : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type));
            }

            return new SqlDataRecord(metadataList.ToArray());
        }

        /// <summary>
        /// Copies reader values by position, for as many columns as the record has fields, so
        /// record order must match the SELECT order.
        /// </summary>
        static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int columns = record.FieldCount;
            Object[] values = new Object[columns];
            for (int columnIndex = 0; columnIndex < columns; columnIndex++)
            {
                values[columnIndex] = reader[columnIndex];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Central column order. Its index is the ordinal in the SELECT, in the metadata and in
        /// GetOrdinalToColumnMap.
        /// </summary>
        static Enum[] GetColumns()
        {
            Enum[] columns =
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

            return columns;
        }

        /// <summary>
        /// Maps each ordinal to its column, for example 0 to EventID and 12 to TextValue.
        /// </summary>
        static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> returnValue = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            for (int i = 0, numColumns = columns.Length; i < numColumns; ++i)
            {
                returnValue[i] = columns[i];
            }
            return returnValue;
        }

        #region QueryRun implementation
        /// <summary>
        /// An iterator, so nothing runs until enumeration. The existence checks, their exceptions
        /// and the connection are all deferred until the first MoveNext.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Replaced below by the store found through the database lookup; the -1 is never sent.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            
            Dictionary<int, Enum> ordinalToColumnMap = DirectAuthorizeEventsGet.GetOrdinalToColumnMap();
                
            // Looks up the audit store database by id; a Count of zero or less stops with an
            // exception.
            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseGetByIdResult = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            if (auditStoreDatabaseGetByIdResult.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(message);
            }

            // Confirms that the owning audit store also exists before the main procedure is
            // called.
            if (Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetByIdResult.AuditStoreId)).Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseGetByIdResult.AuditStoreId);
                throw new Exception(message);
            }

            // The store ID comes from the database lookup, because Input does not carry one.
            auditStoreId = auditStoreDatabaseGetByIdResult.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, "DirectAuthorizeEventsGet", true))
                {
                    command.CommandType = CommandType.StoredProcedure;

					// Null strings become empty strings, so the procedure always receives a value
					// for each argument.
					command.Parameters.AddWithValue("eventids", input.EventID ?? string.Empty);
					command.Parameters.AddWithValue("@username", input.UserName ?? string.Empty);
					command.Parameters.AddWithValue("@machine", input.MachineName ?? string.Empty);
					command.Parameters.AddWithValue("@datetime", input.Datetime ?? string.Empty);
					command.Parameters.AddWithValue("@auditTrailParameterValue", input.AuditTrailParameterValue ?? string.Empty);
					command.Parameters.AddWithValue("@auditTrailParameterName", input.AuditTrailParameterName ?? string.Empty);
					// Passed as the procedure's auditStoreId argument, which fills the constant
					// AuditStoreId column.
					command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
					command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
					command.Parameters.AddWithValue("@exactSearch", input.ExactSearch);
                    
                    // Disposing the enumerator early, for example by breaking out of a foreach,
                    // still disposes the reader and the connection.
                    using (SqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// Each row is turned into Output by ordinal through the map, which
							// depends on the GetColumns order.
							yield return QueryRun.Output.CreateFromQueryRunResult(ordinalToColumnMap, reader);
						}
					}
				}
			}
        }
        #endregion
    }
}
