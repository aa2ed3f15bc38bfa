namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Reflection;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// This class contains a stored procedure that lists distinct machine/user for group by zone admin audit trail summary.
    /// </summary>
    [ContainsStoredProcedure]
    public class GroupByZoneAdminReportQueryV2
    {
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            public string EventType;
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSql, string eventType, string groupBy, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.TimeSql = timeSql;
                this.EventType = eventType;
                this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive string "User" selects the user column. Any other value,
        /// null included, falls back to Machine. The SELECT list and the ordinal map follow the
        /// same rule, so all three must change together.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                return new Enum[] { AuditTrailEvent.Username };
            }
            return new Enum[] { AuditTrailEvent.Machine };
        }

        /// <summary>
        /// Stored procedure definition.
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="user">User to filter.If is null - no filter. It can be any valid Regular Expression</param>
        /// <param name="timeSql">SQL fragment representing the time filter</param>
        /// <param name="eventType">Event Type (Authentication, Authorization)</param>
        /// <param name="groupBy">Group by table</param>
        /// <param name="auditStoreId">Audit Store ID</param>
        /// <param name="auditDatabaseId">Audit Store database ID</param>
        [SqlProcedure(Name = "GroupByZoneAdminReportQueryV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSql, string eventType, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            //
            // verify the client and server stored procedure version requirement
            //
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are evaluated over the context connection, so they belong to the caller of
            // the procedure.
            AccessRight accessRight = new AccessRight("context connection=true");
            //
            // first check read access to the component
            //
            if (!accessRight.CanPerformAudit && !accessRight.CanManageAuditRole)
            {
                // raise exception
                byte errorCode = (byte)127;
                // The literal contains no quote, so it needs none of the escaping that RaiseError
                // applies. The state is 127.
                string msg = String.Format(CultureInfo.InvariantCulture, "RAISERROR('{0}',16,{1})", "Access denied.", errorCode);
                using (SqlCommand cmd = SqlHelper.CreateCommand(msg))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }
            //
            // retrieve authorized audit trail id
            //
            string auditTrailIdRestrictionWindows = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string auditTrailIdRestrictionUnix = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // A trail passes if the caller may read it as either a Windows or a Unix audit trail.
            // The outer parentheses keep the OR from binding to the filters appended after it.
            string auditTrailIdRestriction = "(" + auditTrailIdRestrictionWindows + "OR" + auditTrailIdRestrictionUnix + ")";

            //
            // now we start to build the query to perform search
            //
            // prepare the parameters
            List<SqlParameter> parameters = new List<SqlParameter>();

            // All three builders add their parameters to one shared list that feeds a single
            // command. The names "username", "machine" and "eventgroup" must therefore stay
            // distinct.
            string userSql = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref parameters, true);
            string machineSql = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref parameters, true);
            string timeClause = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);
            string eventTypeQulifier = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventType, "eventgroup", ref parameters, true);

            // Each filter fragment follows the restriction with no connective added here. So each
            // fragment must bring its own joining keyword, or be empty when its filter is absent.
            string query = SqlHelper.Build(
                "(SELECT",
                "DISTINCT",
                (groupBy == "User") ? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine),
                "FROM",
                typeof(AuditTrailEvent),
                "INNER JOIN",
                typeof(BaseAuditTrailEvent),
                "ON",
                BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN",
                typeof(AuditTrailCategory),
                "ON",
                AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN",
                typeof(BaseAuditEventGroup),
                "ON (",
                BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
                "AND",
                BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID,
                ")",
                "WHERE",
                auditTrailIdRestriction,
                userSql,
                machineSql,
                timeClause,
                eventTypeQulifier,
                ")");

            SqlConnection cn = null;
            // Set once results may already be streaming. It stops the finally block from ending
            // the result set, so the exception reaches the caller instead.
            bool bExceptionOccurred = false;

            // create the sql record
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                //
                // Open connection. This will open the database where this procedure resides in
                //

                cn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                // This is the audit store database chosen by id, not the context connection used
                // for the rights check.
                cn.Open();

                SqlTrace.Trace(cn, "strSql = {0}", query);

                //
                // BEGIN SEND_RESULTS
                //
                SqlContext.Pipe.SendResultsStart(record);


                // execute the query
                using (SqlCommand cmd = SqlHelper.CreateCommand(cn, query))
                {
                    cmd.Parameters.AddRange(parameters.ToArray());

                    using (SqlDataReader sqlReader = cmd.ExecuteReader())
                    {
                        try
                        {
                            while (sqlReader.Read())
                            {
                                PublishDataRecord(sqlReader, record, cn);

                                // 
                                // SEND_RESULTS_ROW - send the row across the context pipe
                                //
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception e)
                        {
                            // Cancelling first means closing the reader does not read through the
                            // rows that remain.
                            cmd.Cancel();
                            throw;
                        }
                        finally
                        {
                            sqlReader.Close();
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                //
                // close the result set if it is sending data to client already. It will allow 
                // us to raise an error for 
                //
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // Once SendResultsStart has run, no RAISERROR can be sent through the pipe.
                    // The only way out is to rethrow.
                    bExceptionOccurred = true;

                    // as we cannot throws to error directly, we have to get out here and being a 
                    // raiseerror indirectly through the SQL_WITH_CUSTOM_ERROR error state
                    throw;
                }

                // Before any row is sent, a SQL error becomes a RAISERROR carrying its number and
                // message. The procedure then returns normally.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
            }
            catch (Exception e)
            {
                bExceptionOccurred = true;
                throw;
            }
            finally
            {
                if (cn != null)
                {
                    // The connection closes on every path, before the result set is ended.
                    cn.Close();
                }

                // close the sql results pipe if it is still opened
                if (SqlContext.Pipe.IsSendingResults && !bExceptionOccurred)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        private static void RaiseError(ErrorState error, string msg)
        {
            // The ErrorState value becomes the RAISERROR state. Severity is fixed at 16.
            byte errorCode = (byte)error;
            string strErrorCode = errorCode.ToString();
            // Single quotes are doubled so the message stays one T-SQL literal. For example,
            // O'Neil becomes 'O''Neil'.
            string strMsg = string.Format(CultureInfo.InvariantCulture, "'{0}'", msg.Replace("'", "''"));

            string strSql = SqlHelper.Build("RAISERROR (", strMsg, ",16,", strErrorCode, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
            {
                // don't go with SqlHelper.ExecuteNonQuery as it will cause problem for 
                // running raiserror
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            // loop through each field of the stored procedure
            List<SqlMetaData> lstSqlMetaData = new List<SqlMetaData>();

            // retrive the list of meta data
            Enum[] rgEnums = GetColumns(groupBy);

            // loop through to get the column spec for each column
            foreach (Enum e in rgEnums)
            {
                // The enum member's own field is fetched by name to read its ColumnAttribute.
                // Members without the attribute add no column.
                FieldInfo fi = e.GetType().GetField(e.ToString());
                ColumnAttribute ca = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;

                if (ca != null)
                {
                    //
                    // for primitive data type with length, we will add them into the field types
                    // and leave the other undefined and let the ADO.NET runtime to determine
                    // the type for us.
                    //
                    if (ca.Type == SqlDbType.Decimal)
                    {
                        // A decimal column without MaxLength is left out of the record. With
                        // MaxLength, that value is the precision and the scale is 0, so MaxLength
                        // 18 gives decimal(18,0).
                        if (ca.MaxLength.HasValue)
                        {
                            //
                            // 2nd parameter is the precision, we simply discard the decimal dot to
                            // make it simple. 
                            //
                            lstSqlMetaData.Add(new SqlMetaData(SqlHelper.Build(e).Trim(), ca.Type, (byte)ca.MaxLength.Value, (byte)0));
                        }
                    }
                    else
                    {
                        // Without MaxLength, the two-argument SqlMetaData overload is used.
                        lstSqlMetaData.Add(
                            ca.MaxLength.HasValue ?
                            new SqlMetaData(SqlHelper.Build(e).Trim(), ca.Type, ca.MaxLength.Value) :
                            new SqlMetaData(SqlHelper.Build(e).Trim(), ca.Type));
                    }
                }
            }
            // create the sql record
            return new SqlDataRecord(lstSqlMetaData.ToArray());
        }
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            //
            // get the ordinal from the itemToStrOrdinalMapping. The number of items in the itemToStrOrdinalMappings 
            // represents the columns exported through result set. 
            //
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);

            object[] values = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                // Values are copied by position, so the reader's first FieldCount columns must be
                // in record order.
                values[iRecord] = reader[iRecord];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, values[iRecord], values[iRecord].GetType());
            }

            // set the values back into the row
            record.SetValues(values);
        }

        /// <summary>
        /// Maps each result ordinal to its column enum for CreateFromQueryRunResult2. With one
        /// column this is always { 0 → Username } or { 0 → Machine }.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> result = new Dictionary<int, Enum>();
            Enum[] rgEnums = GetColumns(groupBy);

            for (int iEnum = 0, cntEnum = rgEnums.Length; iEnum < cntEnum; iEnum++)
            {
                result[iEnum] = rgEnums[iEnum];
            }

            return result;
        }

        /// <summary>
        /// Encapsulate call to the stored procedure.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // This is an iterator. The lookups, the connection and the procedure call run only
            // when enumeration starts. The connection stays open until enumeration ends or the
            // enumerator is disposed.
            int iStoreId = -2;
            var mapColumnItemsToOrdinal = GetOrdinalToColumnMap(input.GroupBy);
            int auditDatabaseId = input.AuditDatabaseId;

            var resultDatabase = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // The database id must resolve to a record. Otherwise the store id below cannot be
            // found.
            if (resultDatabase.Count <= 0)
            {
                var errorMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(errorMessage);
            }

            var resultStore = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(resultDatabase.AuditStoreId));
            if (resultStore.Count <= 0)
            {
                var errorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", resultDatabase.AuditStoreId);
                throw new Exception(errorMessage);
            }
            // The store id comes from the database record, not from the caller. It replaces the -2
            // above before it is ever sent.
            iStoreId = resultDatabase.AuditStoreId;

            // run the query
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (var cmd = SqlHelper.CreateCommand(conn, "GroupByZoneAdminReportQueryV2", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    cmd.Parameters.AddWithValue("@eventType", input.EventType);
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@AuditStoreId", iStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            QueryRun.Output newOutput = QueryRun.Output.CreateFromQueryRunResult2(mapColumnItemsToOrdinal, reader);
                            // return the new record
                            yield return newOutput;
                        }
                    }
                }
            }
        }
    }
}
