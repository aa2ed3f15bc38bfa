/*
 * Runs an AQL query against one audit store database as a SQL CLR stored procedure and streams the
 * matching rows back through the SqlContext pipe. Execute is the caller's side: it calls that
 * procedure and yields the rows it returns. The procedure first checks the client version and the
 * caller's rights. It then looks up the audit store database and its audit store, parses the AQL,
 * and builds and traces one SQL statement per target type. It builds one SqlDataRecord shape from
 * the query's output columns and sends every row from every target type in that shape, dropping
 * rows whose key was already sent unless a group factory parses them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
 
using Microsoft.SqlServer.Server;
 
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Holds the QueryRunV2 procedure, the helpers that build and fill its result record, and the
    /// Execute method that calls the procedure.
    /// </summary>
    [ContainsStoredProcedure]
    public static class QueryRunV2
    {
        /// <summary>
        /// Create data record information, include meta data
        /// </summary>
        /// <param name="aqlQuery">AqlCommand</param>
        /// <param name="ordinals">Column - Ordinal map</param>
        /// <returns>Created SqlDataRecord</returns>
        private static SqlDataRecord CreateDataRecord(AqlCommand aqlQuery, out Dictionary<Enum, int> ordinals)
        {
            // Record columns follow the order of GetOutputColumns. Columns with neither well-known
            // metadata nor a ColumnAttribute are skipped and get no ordinal. Because i only
            // advances when a column is added, record positions stay contiguous; for example
            // [Session.Id, unattributed X, Session.State] gives ordinals {Id:0, State:1} and a
            // two-column record.
            List<SqlMetaData> metaDataList = new List<SqlMetaData>();
            ordinals = new Dictionary<Enum, int>();
            int i = 0;
            foreach (Enum column in aqlQuery.GetOutputColumns())
            {
                SqlMetaData sqlMetaData = null;
                // The fixed table takes precedence; the attribute path below only runs for columns
                // that table does not know.
                if (TryGetSqlMetaDataForWellKnownColumn(column, out sqlMetaData) && sqlMetaData != null)
                {
                    metaDataList.Add(sqlMetaData);
                    ordinals[column] = i++;
                }
                else
                {
                    // Reads the ColumnAttribute from the enum member's own field, found by the
                    // member's name.
                    FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                    //Get MaxLength from ColumnAttribute instance
                    ColumnAttribute attr = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                    if (attr != null)
                    {
                        // A null MaxLength selects the SqlMetaData constructor without a length.
                        // Both branches name the column with the same trimmed SqlHelper.Build
                        // text.
                        metaDataList.Add(attr.MaxLength != null ?
                            new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, attr.MaxLength.Value)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type)
                            );
                        ordinals[column] = i++;
                    }
                }
            }

            // A single record instance is reused for every row of every target type;
            // PublishDataRecord overwrites all of its values each time.
            return new SqlDataRecord(metaDataList.ToArray());
        }

        /// <summary>
        /// Fixed bracketed names, SQL types and lengths for known Session, WashSession,
        /// SessionDetail, Status and AuditStoreDatabase columns. Any other column returns false
        /// with null metadata, so CreateDataRecord falls back to the column's ColumnAttribute.
        /// </summary>
        private static bool TryGetSqlMetaDataForWellKnownColumn(Enum column, out SqlMetaData sqlMetaData)
        {
            if (column.Equals(Session.Id))
            {
                sqlMetaData = new SqlMetaData("[Session].[Id]", SqlDbType.BigInt);
            }
            else if (column.Equals(Session.Zone))
            {
                sqlMetaData = new SqlMetaData("[Session].[Zone]", SqlDbType.UniqueIdentifier);
            }
            else if (column.Equals(Session.MachineName))
            {
                sqlMetaData = new SqlMetaData("[Session].[MachineName]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(Session.MachineAddress))
            {
                sqlMetaData = new SqlMetaData("[Session].[MachineAddress]", SqlDbType.BigInt);
            }
            else if (column.Equals(Session.MachinePrincipal))
            {
                sqlMetaData = new SqlMetaData("[Session].[MachinePrincipal]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(Session.SessionId))
            {
                sqlMetaData = new SqlMetaData("[Session].[SessionId]", SqlDbType.UniqueIdentifier);
            }
            else if (column.Equals(Session.IsHeadRecord))
            {
                sqlMetaData = new SqlMetaData("[Session].[IsHeadRecord]", SqlDbType.Bit);
            }
            else if (column.Equals(Session.AgentSid))
            {
                sqlMetaData = new SqlMetaData("[Session].[AgentSid]", SqlDbType.VarBinary, 85);
            }
            else if (column.Equals(Session.TimeZone))
            {
                sqlMetaData = new SqlMetaData("[Session].[TimeZone]", SqlDbType.NVarChar, 64);
            }
            else if (column.Equals(Session.StartTime))
            {
                sqlMetaData = new SqlMetaData("[Session].[StartTime]", SqlDbType.DateTime);
            }
            else if (column.Equals(Session.TimeStampOffset))
            {
                sqlMetaData = new SqlMetaData("[Session].[TimeStampOffset]", SqlDbType.BigInt);
            }
            else if (column.Equals(Session.UserName))
            {
                sqlMetaData = new SqlMetaData("[Session].[UserName]", SqlDbType.NVarChar, 511);
            }
            else if (column.Equals(Session.UnixName))
            {
                sqlMetaData = new SqlMetaData("[Session].[UnixName]", SqlDbType.NVarChar, 50);
            }
            else if (column.Equals(Session.DisplayName))
            {
                sqlMetaData = new SqlMetaData("[Session].[DisplayName]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(Session.IsAdUser))
            {
                sqlMetaData = new SqlMetaData("[Session].[IsAdUser]", SqlDbType.Bit);
            }
            else if (column.Equals(Session.AdUserSid))
            {
                sqlMetaData = new SqlMetaData("[Session].[AdUserSid]", SqlDbType.VarBinary, 85);
            }
            else if (column.Equals(Session.Tty))
            { 
                sqlMetaData = new SqlMetaData("[Session].[Tty]", SqlDbType.NVarChar, 128);
            }
            else if (column.Equals(Session.ClientName))
            { 
                sqlMetaData = new SqlMetaData("[Session].[ClientName]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(Session.ClientAddress))
            {
                sqlMetaData = new SqlMetaData("[Session].[ClientAddress]", SqlDbType.BigInt);
            }
            else if (column.Equals(Session.State))
            {
                sqlMetaData = new SqlMetaData("[Session].[State]", SqlDbType.Int);
            }
            else if (column.Equals(Session.EndTime))
            {
                sqlMetaData = new SqlMetaData("[Session].[EndTime]", SqlDbType.DateTime);
            }
            else if (column.Equals(Session.AuditStoreId))
            {
                sqlMetaData = new SqlMetaData("[Session].[AuditStoreId]", SqlDbType.Int);
            }
            else if (column.Equals(Session.AuditStoreName))
            {
                sqlMetaData = new SqlMetaData("[Session].[AuditStoreName]", SqlDbType.NVarChar, 64);
            }
            else if (column.Equals(Session.AuditDatabaseId))
            {
                sqlMetaData = new SqlMetaData("[Session].[AuditDatabaseId]", SqlDbType.Int);
            }
            else if (column.Equals(Session.AgentConnected))
            {
                sqlMetaData = new SqlMetaData("[Session].[AgentConnected]", SqlDbType.Bit);
            }
            else if (column.Equals(Session.SessionType))
            {
                sqlMetaData = new SqlMetaData("[Session].[SessionType]", SqlDbType.TinyInt);
            }
            else if (column.Equals(Session.RowVersion))
            {
                sqlMetaData = new SqlMetaData("[Session].[RowVersion]", SqlDbType.Timestamp);
            }
            else if (column.Equals(Session.VideoAvailable))
            {
                sqlMetaData = new SqlMetaData("[Session].[VideoAvailable]", SqlDbType.Bit);
            }
            else if (column.Equals(Session.DiscardMode))
            {
                sqlMetaData = new SqlMetaData("[Session].[DiscardMode]", SqlDbType.Bit);
            }
            else if (column.Equals(Session.Size))
            {
                sqlMetaData = new SqlMetaData("[Session].[Size]", SqlDbType.BigInt);
            }
            else if (column.Equals(Session.Thumbprint))
            {
                sqlMetaData = new SqlMetaData("[Session].[Thumbprint]", SqlDbType.NVarChar, 40);
            }
            else if (column.Equals(Session.Signature))
            {
                sqlMetaData = new SqlMetaData("[Session].[Signature]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(WashSession.Id))
            {
                sqlMetaData = new SqlMetaData("[WashSession].[Id]", SqlDbType.BigInt);
            }
            else if (column.Equals(WashSession.SessionId))
            {
                sqlMetaData = new SqlMetaData("[WashSession].[SessionId]", SqlDbType.UniqueIdentifier);
            }
            else if (column.Equals(WashSession.PixelFormat))
            { 
                sqlMetaData = new SqlMetaData("[WashSession].[PixelFormat]", SqlDbType.SmallInt);
            }
            else if (column.Equals(WashSession.ColorMap))
            {
                // 256 * 4 * 2 gives a varbinary length of 2048 bytes.
                sqlMetaData = new SqlMetaData("[WashSession].[ColorMap]", SqlDbType.VarBinary, 256 * 4 * 2);
            }
            else if (column.Equals(SessionDetail.Comment))
            {
                // A length of -1 is SqlMetaData.Max, so this column is nvarchar(max).
                sqlMetaData = new SqlMetaData("[SessionDetail].[Comment]", SqlDbType.NVarChar, -1);
            }
            else if (column.Equals(Status.SessionId))
            {
                sqlMetaData = new SqlMetaData("[Status].[SessionId]", SqlDbType.UniqueIdentifier);
            }
            else if (column.Equals(Status.State))
            {
                sqlMetaData = new SqlMetaData("[Status].[State]", SqlDbType.TinyInt);
            }
            else if (column.Equals(Status.Auditor))
            {
                sqlMetaData = new SqlMetaData("[Status].[Auditor]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(Status.Time))
            {
                sqlMetaData = new SqlMetaData("[Status].[Time]", SqlDbType.DateTime);
            }
            else if (column.Equals(AuditStoreDatabase.Id))
            {
                sqlMetaData = new SqlMetaData("[AuditStoreDatabase].[Id]", SqlDbType.Int);
            }
            else
            {
                sqlMetaData = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the extra WHERE condition for audit-role queries from the role definition text.
        /// </summary>
        private static string GetGroupCriteriaWhereClause(string auditRoleAql)
        {
            // "1=1" keeps the clause valid when no group criteria are appended. For null or empty
            // input, text without "group =", or no groups found, the result is "(1=1)".
            string whereClause = "1=1";
            // Matches the literal text "group =" with that exact spacing; other spellings skip
            // group parsing.
            if (!string.IsNullOrEmpty(auditRoleAql) && auditRoleAql.Contains("group ="))
            {
                List<string> groupNames = new List<string>();
                // Fills groupNames in place from the role definition.
                AccessRight.GetGroupsFromAuditRoleDefinition(auditRoleAql, groupNames);
                if (groupNames.Count > 0)
                {
                    //include only the sessions for the groups in the audit role
                    whereClause += AccessRight.ApplyGroupCriteria(groupNames, false);
                }
            }

            // The result is always wrapped in parentheses, so the caller can combine it with other
            // conditions without precedence surprises.
            return string.Format(CultureInfo.InvariantCulture, "({0})", new object[]{whereClause});
        }

        // Save a row from data reader into data record according column mapping
        private static void PublishDataRecord(Dictionary<int, int> record2ReaderOrdinal, int targetTypeKey, SqlDataReader reader, SqlDataRecord record)
        {
            // Fills every record column, not only the mapped ones. A record column with no reader
            // ordinal gets DBNull, because one record shape serves all target types and each type
            // selects only some of the columns. Example: three record columns with map {0:0, 2:1}
            // give [reader[0], DBNull, reader[1]].
            int columnCount = record.FieldCount;
            object[] values = new object[columnCount];
            for (int i = 0; i < columnCount; i++)
            {
                int readerOrdinal = 0;
                if (record2ReaderOrdinal.TryGetValue(i, out readerOrdinal))
                {
                    values[i] = reader[readerOrdinal];
                }
                else
                {
                    values[i] = DBNull.Value;
                }
            }
            // SetValues writes all columns at once, so values from the previous row are never left
            // behind in the reused record.
            record.SetValues(values);
        }

        /// <summary>
        /// Map record ordinals to data reader ordinals
        /// </summary>
        /// <param name="ordinals">Ordinals of record columns</param>
        /// <param name="type">Target type</param>
        /// <returns>Map from record ordinals to data reader ordinals</returns>
        private static Dictionary<int, int> GetRecordToReaderOrdinalMap(Dictionary<Enum, int> ordinals, TargetType type)
        {
            // Reader ordinal j is taken to be the position of the column in type.SelectedColumns,
            // so the target's SQL must select columns in that order. Selected columns absent from
            // the record are left out. Example: SelectedColumns [State, Id] with ordinals {Id:0,
            // State:1} gives {1:0, 0:1}.
            Dictionary<int, int> record2ReaderOrdinal = new Dictionary<int, int>();
            Enum[] selectCols = type.SelectedColumns;
            for (int j = 0; j < selectCols.Length; j++)
            {
                int recordOrdinal = 0;
                if (ordinals.TryGetValue(selectCols[j], out recordOrdinal))
                {
                    // Keyed by record ordinal, because PublishDataRecord walks record columns and
                    // looks up where each one sits in the reader.
                    record2ReaderOrdinal[recordOrdinal] = j; //map from record ordinals to data reader ordinals
                }
            }
            return record2ReaderOrdinal;
        }

        /// <summary>
        /// Map data reader ordinal to column
        /// </summary>
        /// <param name="aqlQuery">AQL statement pares result</param>
        /// <returns>Map data reader ordinal to column</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(AqlCommand aqlQuery)
        {
            // Maps each position in the query's output column list to its column.
            Dictionary<int, Enum> ordinal2Col = new Dictionary<int, Enum>();
            Enum[] dataReaderColumns = aqlQuery.GetOutputColumns();
            for (int i = 0; i < dataReaderColumns.Length; i++)
            {
                ordinal2Col[i] = dataReaderColumns[i];
            }
            return ordinal2Col;
        }

        /// <summary>
        /// Map column to column-name
        /// </summary>
        /// <param name="aqlQuery">AQL statement pares result</param>
        /// <returns>Map from column to column name</returns>
        private static Dictionary<Enum, string> GetEnumToColumnNameMap(AqlCommand aqlQuery)
        {
            // Keys are the output columns and values their trimmed SqlHelper.Build names. If a
            // column appears twice, the later entry overwrites the earlier one with the same name.
            Dictionary<Enum, string> col2ColName = new Dictionary<Enum, string>();
            Enum[] dataReaderColumns = aqlQuery.GetOutputColumns();
            foreach (Enum col in dataReaderColumns)
            {
                col2ColName[col] = SqlHelper.Build(col).Trim();
            }
            return col2ColName;
        }

        /// <summary>
        /// Map data reader ordinal to target type column
        /// </summary>
        /// <param name="type">Target type</param>        
        /// <returns>Map from data reader ordinal to column</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(TargetType type)
        {
            // Maps each reader ordinal to the selected column at that position.
            // QueryRun.Output.CreateInstance uses this map to read each row by column.
            Dictionary<int, Enum> colOrdinal2Col = new Dictionary<int, Enum>();
            Enum[] selectedCols = type.SelectedColumns;
            for (int j = 0; j < selectedCols.Length; j++)
            {
                colOrdinal2Col[j] = selectedCols[j]; //map from data reader ordinals to aql ordinals
            }

            return colOrdinal2Col;
        }

        /// <summary>
        /// Raises a severity 16 error through the pipe so it reaches the calling client. The
        /// ErrorState value is cast to byte and used as the RAISERROR state.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int errorstate = (byte)error;
            string lstrErrorstate = errorstate.ToString();
            // Single quotes are doubled so the message can sit inside a T-SQL string literal; for
            // example it's becomes 'it''s'.
            string msgNoSQuote = "'" + msg.Replace("'", "''") + "'";

            string sqlCommand = " RAISERROR (  " + msgNoSQuote + "  ,16,  " + lstrErrorstate + "  ) ";
            using (SqlCommand cmd = SqlHelper.CreateCommand(sqlCommand))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "QueryRunV2")]
        public static void StoredProcedure(string clientVersion, string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery, bool displayTotalLogonTime)
        {
            // The version check runs before any rights check or lookup.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // Rights are evaluated over the context connection, that is, for the session that
            // called the procedure.
            AccessRight codeAccessRight = new AccessRight("context connection=true");

            string noAuthorizationMsg = string.Empty;
            // Audit-role queries require CanManageAuditRole; all other queries require
            // CanPerformAudit.
            if (isAuditRoleQuery)
            {
                if (!codeAccessRight.CanManageAuditRole)
                {
                    noAuthorizationMsg = "You cannot execute QueryRunV2 stored procedure because you have no permission to run Audit Role query.";
                }
            }
            else
            {
                if (!codeAccessRight.CanPerformAudit)
                {
                    noAuthorizationMsg = "You cannot execute QueryRunV2 stored procedure because you have no permission to run query.";
                }
            }

            if (!string.IsNullOrEmpty(noAuthorizationMsg))
            {
                // Uses a fixed state of 127 for the permission error. The message is sent through
                // the pipe like RaiseError's, but its quotes are not escaped.
                byte errorstate = 127;
                string lstrErrorstate = errorstate.ToString();
                string msgNoSQuote = "'" + noAuthorizationMsg + "'";

                string sqlCommand = "RAISERROR(" + msgNoSQuote + ",16," + lstrErrorstate + ")";
                using (SqlCommand cmd = SqlHelper.CreateCommand(sqlCommand))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // Resolves the audit store database by id. A Count of zero or less means it was not
            // found, which is traced and then thrown.
            var auditStoreDatabaseGetById = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery("context connection=true",
                new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (auditStoreDatabaseGetById.Count <= 0)
            {
                string noAuditStoreDatabase = "Failed to get Audit Store Database information from Audit Server.";
                using (SqlConnection ssConnection = new SqlConnection("context connection=true"))
                {
                    ssConnection.Open();
                    // Each trace opens its own short-lived context connection that is closed right
                    // after the trace.
                    SqlTrace.Trace(ssConnection, "AuditStoreDatabaseGetByIdV1 error : {0}", new object[] { noAuditStoreDatabase });
                }
                throw new Exception(noAuditStoreDatabase);
            }

            int auditStoreId = auditStoreDatabaseGetById.AuditStoreId;

            //Log AuditStoreId
            using (SqlConnection ssConnection = new SqlConnection("context connection=true"))
            {
                ssConnection.Open();
                SqlTrace.Trace(ssConnection, "Audit Store ID = {0}", new object[] { auditStoreId });
            }

            // The audit store name is fetched because AqlCommand.Parse needs both the store id and
            // its name.
            var auditStoreGetById = AuditStoreGetByIdV3.ExecuteNonQuery("context connection=true",
                new AuditStoreGetByIdV3.Input(auditStoreId));
            if (auditStoreGetById.Count <= 0)
            {
                string noAuditStore = "Failed to get Audit Store information from Audit Server.";
                using (SqlConnection ssConnection = new SqlConnection("context connection=true"))
                {
                    ssConnection.Open();
                    SqlTrace.Trace(ssConnection, "AuditStoreGetById error : {0}", new object[] { noAuditStore });
                }
                throw new Exception(noAuditStore);
            }

            string auditStoreName = auditStoreGetById.Name;

            //log AuditStoreName
            using (SqlConnection ssConnection = new SqlConnection("context connection=true"))
            {
                ssConnection.Open();
                SqlTrace.Trace(ssConnection, "Audit Store name = {0}", new object[] { auditStoreName });
            }

            // Parsing happens only after both lookups succeed, since it needs the store id, store
            // name and database id.
            AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, auditStoreId, auditStoreName, auditDatabaseId);

            // Log who executes the query.
            using (SqlConnection sqlclientConn = new SqlConnection("context connection=true"))
            {
                sqlclientConn.Open();

                // ORIGINAL_LOGIN() returns the login that first connected, so the trace names the
                // real caller rather than the identity the procedure runs as.
                using (SqlCommand userNameCmd = SqlHelper.CreateCommand(sqlclientConn, "SELECT ORIGINAL_LOGIN()"))
                {
                    string originalLogin = userNameCmd.ExecuteScalar() as string;
                    SqlTrace.Trace(sqlclientConn, "Executed by = {0}", new object[] { originalLogin });
                    SqlTrace.Trace(sqlclientConn, "AQL query = {0}", new object[] { aqlStatement });
                }
            }

            // A null clause is passed for ordinary queries. For audit-role queries the AQL text
            // itself is read as the role definition.
            string groupCriteriaWhereClause = null;
            if (isAuditRoleQuery)
            {
                //get the sessions for the groups in the audit role
                groupCriteriaWhereClause = GetGroupCriteriaWhereClause(aqlStatement);
            }

            // Statements are built and traced before results start, then looked up by TargetType
            // in the sending loop below.
            var targetType2SqlStatement = new Dictionary<TargetType, string>();
            foreach (TargetType target in aqlQuery.TargetTypes)
            {
                string sqlStatement = target.GetSqlStatement(displayTotalLogonTime, groupCriteriaWhereClause);
                targetType2SqlStatement[target] = sqlStatement;

                using (SqlConnection sqlclientConn = new SqlConnection("context connection=true"))
                {
                    sqlclientConn.Open();
                    SqlTrace.Trace(sqlclientConn, "=== " + target.Name + " ===");
                    SqlTrace.Trace(sqlclientConn, sqlStatement);
                }
            }

            Dictionary<Enum, int> ordinals;
            SqlDataRecord record = CreateDataRecord(aqlQuery, out ordinals);
            // Shared across all target types, so a key sent for one type is not sent again for
            // another. 1024 is only the initial capacity.
            Dictionary<string, object> sessionIdContainer = new Dictionary<string, object>(1024);
            SqlConnection sdsConnection = null;
            // Set when an exception is rethrown, so the finally block does not call SendResultsEnd
            // while an error is propagating.
            bool sendingComplete = false;
            try
            {
                // Builds the connection string to the audit store database from the server,
                // database and extra parameters of the lookup result.
                string connectionStr = codeAccessRight.GetAuditStoreDatabaseConnectionString(auditStoreDatabaseGetById.Server, 
                    auditStoreDatabaseGetById.Database, auditStoreDatabaseGetById.AdditionalConnectionParameters, true);
                sdsConnection = new SqlConnection(connectionStr);
                sdsConnection.Open();

                // Every target type streams into this one result set. From here on
                // IsSendingResults is true until SendResultsEnd.
                SqlContext.Pipe.SendResultsStart(record);
                foreach (TargetType type in aqlQuery.TargetTypes)
                {
                    Dictionary<int, int> record2ReaderOrdinal = GetRecordToReaderOrdinalMap(ordinals, type);
                    Dictionary<int, Enum> ordinal2Col = GetOrdinalToColumnMap(type);
                    // When a target type has group factories, the first one parses its rows;
                    // otherwise the type parses them itself.
                    OutputFactory target = (type.GroupFactories.Count > 0) ? type.GroupFactories[0] : type;
                    // Group rows skip the key-based duplicate check.
                    bool noNeedDeduplication = target is GroupFactory;
                    using (SqlCommand cmd = SqlHelper.CreateCommand(sdsConnection, targetType2SqlStatement[type]))
                    {
                        SqlDataReader sdsReader = cmd.ExecuteReader();
                        try
                        {
                            while (sdsReader.Read())
                            {
                                // Builds the parsed output from the current reader row. The parsed
                                // record only provides the deduplication key.
                                QueryRun.Output outPut = QueryRun.Output.CreateInstance(ordinal2Col, sdsReader);

                                var rec = target.Parse(outPut);
                                bool sendRec = false;
                                if (noNeedDeduplication)
                                {
                                    sendRec = true; //group record no need to dedupe
                                }
                                else if (!sessionIdContainer.ContainsKey(rec.Key))
                                {
                                    //add it to dictionary for deduplication
                                    sessionIdContainer.Add(rec.Key, null);
                                    sendRec = true;
                                }

                                if (sendRec)
                                {
                                    // The row sent is copied straight from the reader through the
                                    // ordinal map, not from the parsed record.
                                    PublishDataRecord(record2ReaderOrdinal, type.Key, sdsReader, record);
                                    SqlContext.Pipe.SendResultsRow(record);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Cancelling before the reader is closed in finally means the close
                            // does not first read through the remaining rows.
                            cmd.Cancel();
                            throw ;
                        }
                        finally
                        {
                            sdsReader.Close();
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                //shouldn't call RaiseError to raise already sent data, otherwise, will get error "Write after SendResultsEnd"
                if (SqlContext.Pipe.IsSendingResults)
                { 
                    sendingComplete = true; //to avoid dead loop, will send the error and return
                    throw;
                }

                // Before streaming starts, the error becomes a RAISERROR with EmbeddedError state
                // and text "number - message". For example, error 208 with message M gives "208 -
                // M". The method then returns normally after the finally block.
                RaiseError(ErrorState.EmbeddedError, string.Format(CultureInfo.InvariantCulture, "{0} - {1}", new object[]{sqlEx.Number, sqlEx.Message}));
            }
            catch (Exception)
            {
                // Any other exception is rethrown, and the flag keeps the finally block from
                // calling SendResultsEnd.
                sendingComplete = true; //to avoid dead loop, will send the error and return
                throw;
            }
            finally
            {
                // The connection is null if the failure came before it was created, for example
                // while building the connection string.
                if (sdsConnection != null)
                {
                    sdsConnection.Close();
                }

                // The result set is closed only if it was started and no exception is on its way
                // out.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    if (!sendingComplete)
                    { 
                        SqlContext.Pipe.SendResultsEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Carries the procedure's arguments, apart from the client version, for Execute.
        /// </summary>
        public struct Input
        {
            public string AqlStatement;
            public int AuditDatabaseId;
            public bool IsAuditRoleQuery;
            public bool DisplayTotalLogonTime;

            public Input(string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery, bool displayTotalLogonTime)
            {
                this.AqlStatement = aqlStatement;
                this.AuditDatabaseId = auditDatabaseId;
                this.IsAuditRoleQuery = isAuditRoleQuery;
                this.DisplayTotalLogonTime = displayTotalLogonTime;
            }
        }

        /// <summary>
        /// This is an iterator, so nothing here runs, including the lookups and their exceptions,
        /// until the caller starts enumerating. The connection and reader stay open while the
        /// caller enumerates and are disposed when enumeration finishes or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, QueryRunV2.Input input)
        {
            string aqlStatement = input.AqlStatement;
            int auditDatabaseId = input.AuditDatabaseId;
            AccessRight codeAccessRight = new AccessRight(connectionString);

            // Uses the same two lookups as the procedure, but through the given connection string.
            // Their error messages include the id that was not found.
            var auditStoreDatabaseGetById = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (auditStoreDatabaseGetById.Count <= 0)
            {
                string noAuditStoreDatabase = string.Format(CultureInfo.InvariantCulture, "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(noAuditStoreDatabase);
            }

            int auditStoreId = auditStoreDatabaseGetById.AuditStoreId;

            var auditStoreGetById = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString,
                new AuditStoreGetByIdV3.Input(auditStoreId));
            if (auditStoreGetById.Count <= 0)
            {
                string noAuditStore = string.Format(CultureInfo.InvariantCulture, "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreId);
                throw new Exception(noAuditStore);
            }

            string auditStoreName = auditStoreGetById.Name;

            // The AQL is parsed here only to learn the output columns, so the returned rows can be
            // read by column name.
            AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, auditStoreId, auditStoreName, auditDatabaseId);
            // The names come from SqlHelper.Build for each output column. CreateFromQueryRunResult
            // uses them to locate values in each returned row.
            Dictionary<Enum, string> ordinal2ColName = GetEnumToColumnNameMap(aqlQuery);

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                //log the security details of executing this stored procedure.
                SqlTrace.Trace(conn, "QueryRunV2");
                SqlTrace.Trace(conn, "@aqlStatement = {0}", aqlStatement);
                SqlTrace.Trace(conn, "@auditDatabaseId = {0}", auditDatabaseId);
                SqlTrace.Trace(conn, "@isAuditRoleQuery = {0}", input.IsAuditRoleQuery);
                SqlTrace.Trace(conn, "@displayTotalLogonTime = {0}", input.DisplayTotalLogonTime);

                using (SqlCommand ssCommand = SqlHelper.CreateCommand(conn, "QueryRunV2", true))
                {
                    // The parameter names must match those of the QueryRunV2 procedure.
                    ssCommand.Parameters.Add(new SqlParameter("@aqlStatement", aqlStatement));
                    ssCommand.Parameters.Add(new SqlParameter("@auditDatabaseId", auditDatabaseId));
                    ssCommand.Parameters.Add(new SqlParameter("@isAuditRoleQuery", input.IsAuditRoleQuery));
                    ssCommand.Parameters.Add(new SqlParameter("@displayTotalLogonTime", input.DisplayTotalLogonTime));

                    using (SqlDataReader sdsReader = ssCommand.ExecuteReader())
                    {
                        try
                        {
                            while (sdsReader.Read())
                            {
                                // Each row is yielded as soon as it is read, so the caller sees
                                // results while the procedure is still streaming.
                                yield return QueryRun.Output.CreateFromQueryRunResult(ordinal2ColName, sdsReader);
                            }
                        }
                        finally
                        {
                            // The reader is closed in finally even if the caller stops enumerating
                            // early, because disposing the iterator runs this block.
                            sdsReader.Close();
                        }
                    }
                }
            }
        }
    }
}
