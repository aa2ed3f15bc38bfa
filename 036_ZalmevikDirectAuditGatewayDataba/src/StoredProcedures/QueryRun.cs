using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Marks this class as holding a CLR stored procedure; StoredProcedure below is the entry point
    /// SQL Server calls as QueryRun.
    /// </summary>
    [ContainsStoredProcedure]
    public static class QueryRun
    {
        /// <summary>
        /// Client-side parameter set for Execute; the fields map one to one onto the QueryRun
        /// procedure parameters of the same names.
        /// </summary>
        public struct Input
        {
            public string AqlStatement;
            public int AuditDatabaseId;
            public bool IsAuditRoleQuery;

            public Input(string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery)
            {
                AqlStatement = aqlStatement;
                AuditDatabaseId = auditDatabaseId;
                IsAuditRoleQuery = isAuditRoleQuery;
            }
        }

        /// <summary>
        /// One result row keyed by column enum. Columns whose value was DBNull are never stored, so
        /// TryGetValue returns false for them rather than giving DBNull.
        /// </summary>
        public class Output
        {
            /// <summary>
            /// Set only by the CreateFromQueryRunResult overloads, from the SessionType column;
            /// stays 0 for rows built by CreateInstance or CreateFromQueryRunResult2.
            /// </summary>
            private int m_typeKey;

            /// <summary>
            /// Create OutputRecord instance using OrderedDictionary containing columns and values from reader.
            /// </summary>
            /// <param name="ordinal2Column">The map from row ordinal to column</param>
            /// <param name="reader">The data reader</param>
            /// <returns>OutputRecord instance</returns>
            internal static Output CreateInstance(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
            {
                Output value = new Output();

                // Every field of the current row is copied at once, and the map is then used to
                // keep only the ordinals it knows.
                int columnCount = reader.FieldCount;
                object[] values = new object[columnCount];
                reader.GetValues(values);

                for (int ordinal = 0; ordinal < columnCount; ordinal++)
                {
                    Enum column;
                    // Reader ordinals missing from the map are dropped, so extra reader columns do
                    // no harm.
                    if (ordinal2Column.TryGetValue(ordinal, out column))
                    {
                        // A DBNull value leaves the column absent from the record rather than
                        // storing DBNull.
                        if (!(values[ordinal] is DBNull))
                        {
                            value.m_values[column] = values[ordinal];
                        }
                    }
                }

                return value;
            }


            /// <summary>
            /// Create OutputRecord instance using Column Name from reader.
            /// </summary>
            /// <param name="enum2ColumnName">The map from enum TO column</param>
            /// <param name="reader">The data reader</param>
            /// <returns>OutputRecord instance</returns>
            internal static Output CreateFromQueryRunResult(Dictionary<Enum, string> enum2ColumnName, SqlDataReader reader)
            {
                Output value = new Output();
                bool bSessionTypeSet = false;

                // Looks each column up by name, so column order in the reader does not matter. If
                // a mapped name is not in the result set, the reader indexer throws.
                foreach (KeyValuePair<Enum, string> entry in enum2ColumnName)
                {
                    object revalue = reader[entry.Value];
                    if(!(revalue is DBNull))
                    {
                        value.m_values[entry.Key] = revalue;
                    }

                    // Only the first SessionType column found sets the type key. Either the
                    // Session or the USession variant counts.
                    if (!bSessionTypeSet)
                    {
                        if (entry.Key.Equals(Session.SessionType) || entry.Key.Equals(USession.SessionType))
                        {
                            // This runs even when the value is DBNull. Convert.ToInt32 on DBNull
                            // throws InvalidCastException, so a null SessionType fails here rather
                            // than reaching the missing-column error.
                            value.m_typeKey = Convert.ToInt32(revalue);
                            bSessionTypeSet = true;
                        }
                    }
                }

                // Every row must carry a session type. A row without the column is rejected
                // instead of getting type key 0.
                if (!bSessionTypeSet)
                {
                    throw new Exception("Missing SessionType column in data reader.");
                }

                return value;
            }


            /// <summary>
            /// Create OutputRecord instance using Ordinal from reader.
            /// </summary>
            /// <param name="ordinal2Column">The map from ordinal TO column</param>
            /// <param name="reader">The data reader</param>
            /// <returns>OutputRecord instance</returns>
            internal static Output CreateFromQueryRunResult(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
            {
                Output value = new Output();

                int columnCount = reader.FieldCount;
                object[] values = new object[columnCount];
                reader.GetValues(values);
                bool bSessionTypeSet = false;

                for (int ordinal = 0; ordinal < columnCount; ordinal++)
                {
                    Enum column;
                    // Ordinal-based twin of the name-based overload. It needs the reader columns
                    // in the same order as the map.
                    if (ordinal2Column.TryGetValue(ordinal, out column))
                    {
                        if (!(values[ordinal] is DBNull))
                        {
                            value.m_values[column] = values[ordinal];

                            // Unlike the name-based overload, a DBNull SessionType is skipped
                            // here, so such a row ends in the missing-column exception below.
                            if (!bSessionTypeSet)
                            {
                                if (column.Equals(Session.SessionType) || column.Equals(USession.SessionType))
                                {
                                    value.m_typeKey = Convert.ToInt32(values[ordinal]);
                                    bSessionTypeSet = true;
                                }
                            }
                        }
                    }
                }

                if (!bSessionTypeSet)
                {
                    throw new Exception("Missing SessionType column in data reader.");
                }

                return value;
            }

            /// <summary>
            /// Create OutputRecord instance using Ordinal from reader.
            /// </summary>
            /// <param name="ordinal2Column">The map from ordinal TO column</param>
            /// <param name="reader">The data reader</param>
            /// <returns>OutputRecord instance</returns>
            internal static Output CreateFromQueryRunResult2(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
            {
                // Same as CreateFromQueryRunResult but without the SessionType requirement;
                // TargetTypeKey stays 0.
                Output value = new Output();

                int columnCount = reader.FieldCount;
                object[] values = new object[columnCount];
                reader.GetValues(values);

                for (int ordinal = 0; ordinal < columnCount; ordinal++)
                {
                    Enum column;
                    if (ordinal2Column.TryGetValue(ordinal, out column))
                    {
                        if (!(values[ordinal] is DBNull))
                        {
                            value.m_values[column] = values[ordinal];
                        }
                    }
                }

                return value;
            }

            // A dictionary that keeps (column, value) association
            private Dictionary<Enum, object> m_values = new Dictionary<Enum, object>();

            internal Output()
            {
            }


            /// <summary>
            /// Target Type Key
            /// </summary>
            public int TargetTypeKey
            {
                get
                {
                    return m_typeKey;
                }
            }


            /// <summary>
            /// Gets a list of column identifiers
            /// </summary>
            /// <returns>List of column identifiers</returns>
            public ICollection<Enum> GetColumns()
            {
                // Returns the live key collection, so later SetValue calls show up in it. It lists
                // only columns that hold a value.
                return m_values.Keys;
            }


            /// <summary>
            /// Setting a value for a column on the record
            /// </summary>
            /// <param name="column">The column identifier</param>
            /// <param name="value">The new value</param>
            public void SetValue(Enum column, object value)
            {
                // Adds the column or replaces its value; a value set here may be null or DBNull,
                // unlike values loaded from a reader.
                if (m_values.ContainsKey(column))
                {
                    m_values[column] = value;
                }
                else
                {
                    m_values.Add(column, value);
                }
            }


            /// <summary>
            /// Retrieves a value associated with a column
            /// </summary>
            /// <param name="column">The column identifier</param>
            /// <param name="value">The returned value</param>
            /// <returns>True if the column has a value</returns>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate")]
            public bool TryGetValue(Enum column, out object value)
            {
                return m_values.TryGetValue(column, out value);
            }

        }


        /// <summary>
        /// Create a data record that is to be returned from the stored procedure
        /// </summary>
        /// <param name="aqlQuery">The query by which the record is to be outpu</param>
        /// <param name="ordinals">An out parameters to receive the dictionary which associate a column with the ordinal value</param>
        /// <returns>The record to be returned from the stored procedure</returns>
        private static SqlDataRecord CreateDataRecord(AqlCommand aqlQuery, out Dictionary<Enum, int> ordinals)
        {
            // Create a meta data for each column that appear in the result set
            List<SqlMetaData> metaDataList = new List<SqlMetaData>();
            // Maps each output column to its position in the record. Columns that get no metadata
            // get no entry, so record ordinals can be fewer than and shifted from the AQL output
            // column positions.
            ordinals = new Dictionary<Enum, int>();


            // Build meta data list for the columns and create column association
            // with ordinal that is the position in the record.
            int ordinal = 0;
            // Record columns follow the AQL output column order. The same order is used by
            // GetOrdinalToColumnMap(AqlCommand) and GetEnumToColumnNameMap.
            Enum[] outputColumns = aqlQuery.GetOutputColumns();
            foreach (Enum column in outputColumns)
            {
                // Target for a type fills all columns in the results set; so
                // the query must choose which column to return from what
                // target.
                // So we need to check all the target first. If the output column
                // cannot be found for any target, we need to query it from the
                // metadata of the column as the fallback.
                SqlMetaData metaData;
                // The fixed table takes precedence over any Column attribute on the enum member.
                if (TryGetSqlMetaDataForWellKnownColumn(column, out metaData) && metaData != null)
                {
                    metaDataList.Add(metaData);
                    ordinals[column] = ordinal++;
                }
                else 
                {
                    // Fallback: read the Column attribute on the enum member itself. A member with
                    // neither an entry in the table nor the attribute is left out of the result
                    // set.
                    FieldInfo field = column.GetType().GetField(column.ToString());

                    // If it has Column attribute, construct meta data from it
                    ColumnAttribute attr = (Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute);
                    if (attr != null)
                    {
                        // A MaxLength on the attribute is needed for variable-length types;
                        // without it the type-only SqlMetaData constructor is used.
                        metaDataList.Add(
                        attr.MaxLength.HasValue ?
                            new SqlMetaData(
                                SqlHelper.Build(column).Trim(),
                                attr.Type,
                                attr.MaxLength.Value) :
                            new SqlMetaData(
                                SqlHelper.Build(column).Trim(),
                                attr.Type));
                        
                        // Add it to dictionary for later use
                        ordinals[column] = ordinal++;
                    }
                }
            }

            // Build the SqlDataRecord
            return new SqlDataRecord(metaDataList.ToArray());
        }


        /// <summary>
        /// Fixed SQL types and sizes for columns shared by several target types. The bracketed
        /// table.column names become the result-set column names the client reads by.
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
                // Timestamp is SQL Server rowversion, an 8-byte binary value rather than a date.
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
                sqlMetaData = new SqlMetaData("[WashSession].[ColorMap]", SqlDbType.VarBinary, 2048);
            }
            else if (column.Equals(SessionDetail.Comment))
            {
                // A length of -1 declares NVARCHAR(MAX).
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
                // False with null metadata tells CreateDataRecord to try the Column attribute
                // instead.
                sqlMetaData = null;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Removes unnecessary permission roles and returns the parenthesized where clause for groups
        /// </summary>
        /// <param name="auditRoleAql">The AQL that defines the audit role</param>
        /// <returns>The parenthesized where clause for groups only</returns>
        private static string GetGroupCriteriaWhereClause(string auditRoleAql)
        {
            // "1=1" is always true, so the clause is valid with no groups and extra criteria can
            // be appended to it. With no group terms the result is "(1=1)".
            string groupCriteria = "1=1";
            // Plain, case-sensitive substring check for the exact text "group =". Other spellings
            // skip the group lookup and give "(1=1)".
            if (!string.IsNullOrEmpty(auditRoleAql) && auditRoleAql.Contains("group ="))
            {
                var permissionRoleList = new List<string>();
                AccessRight.GetGroupsFromAuditRoleDefinition(auditRoleAql, permissionRoleList);

                if (permissionRoleList.Count > 0)
                {
                    // Whatever ApplyGroupCriteria returns is appended to "1=1" unchanged, so the
                    // joining operator has to come from it.
                    groupCriteria += AccessRight.ApplyGroupCriteria(permissionRoleList, false/*not strict group search*/);
                }

            }

            // The parentheses keep the group terms together when the clause is combined with the
            // rest of the target statement.
            return string.Format(CultureInfo.InvariantCulture, "({0})", groupCriteria);
        }


        /// <summary>
        /// Read data from SqlDataReader, and fill the data record, then send the result to the client
        /// </summary>
        /// <param name="record2ReaderOrdinal">The dictionary which gives the column by ordinal in SqlDataReader</param>
        /// <param name="targetTypeKey">The target type key which indicates which target type is to be read</param>
        /// <param name="reader">The SqlDataReader might contain result of several target types; this is where we read the data from</param>
        /// <param name="record">The data record to receive the retrived value, when reads from reader</param>
        private static void PublishDataRecord(
            Dictionary<int, int> record2ReaderOrdinal,
            int targetTypeKey,
            SqlDataReader reader,
            SqlDataRecord record)
        {
            // Fill the data in result
            int fieldCount = record.FieldCount;
            // A new array per row; the record itself is reused for every row sent, so each call
            // overwrites all of its fields.
            object[] values = new object[fieldCount];

            // Copy data in row (which only contains values of columns in the group)
            // to record, and leave the other column as null.
            for (int ordinal = 0; ordinal < fieldCount; ordinal++)
            {
                int readerOrdinal;
                // Make sure we fill the column for expected type
                // as it is possible that only partial data has been collected
                if (record2ReaderOrdinal.TryGetValue(ordinal, out readerOrdinal))
                {
                    // Record columns that belong to the current target type are copied from the
                    // reader by position.
                    values[ordinal] = reader[readerOrdinal];
                }
                else
                {
                    // Columns of other target types are sent as NULL, so all target types share
                    // one result-set shape.
                    values[ordinal] = DBNull.Value;
                }
            }

            record.SetValues(values);
        }


        /// <summary>
        /// Create the map from ordinal in output record to ordinal in reader for a specific target type
        /// </summary>
        /// <param name="ordinals">The map from enum to ordinal in the output record (add record and we get the output record)</param>
        /// <param name="type">The target type</param>
        /// <returns>The map from ordinal in output record to ordinal in reader</returns>
        private static Dictionary<int, int> GetRecordToReaderOrdinalMap(Dictionary<Enum, int> ordinals, TargetType type)
        {
            // Reader ordinal is the index in SelectedColumns, because the target statement selects
            // those columns in that order.
            Dictionary<int, int> record2ReaderOrdinal = new Dictionary<int, int>();

            int ordinal = 0;
            Enum[] targetColumns = type.SelectedColumns;
            int targetColumnCount = targetColumns.Length;
            for (int index = 0; index < targetColumnCount; index++)
            {
                int recordOrdinal;
                if (ordinals.TryGetValue(targetColumns[index], out recordOrdinal))
                {
                    // The reader ordinal still counts columns that are not in the output record.
                    // Example: SelectedColumns [A, B, C] with A at record ordinal 0 and C at 1
                    // gives {0:0, 1:2}.
                    record2ReaderOrdinal[recordOrdinal] = ordinal;
                }

                ordinal++;
            }

            return record2ReaderOrdinal;
        }

        /// <summary>
        /// Create the map from ordinal in output record to column, to be used for read the
        /// data from the result set which has been sorted by target.
        /// </summary>
        /// <param name="aqlQuery">The aql</param>
        /// <returns>The dictionary from the ordinal in result set, to column</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(AqlCommand aqlQuery)
        {
            // Ordinal here is the position in the AQL output column list. It can differ from the
            // record ordinals when some output columns got no metadata.
            Dictionary<int, Enum> ordinal2Column = new Dictionary<int, Enum>();

            // Create mapping from ordinal to column
            int ordinal = 0;
            Enum[] outputColumns = aqlQuery.GetOutputColumns();
            foreach (Enum column in outputColumns)
            {
                ordinal2Column[ordinal] = column;
                ordinal++;
            }

            return ordinal2Column;
        }


        /// <summary>
        /// Create the map from Column Flag to Column Name, to be used for read the
        /// data from the result set which has been returned as the result of QueryRun.
        /// </summary>
        /// <param name="aqlQuery">The AuditQuery</param>
        /// <returns>The dictionary from Flag columns name</returns>
        private static Dictionary<Enum, string> GetEnumToColumnNameMap(AqlCommand aqlQuery)
        {
            Dictionary<Enum, string> column2ColumnName = new Dictionary<Enum, string>();

            // Create mapping from column to column name
            Enum[] outputColumns = aqlQuery.GetOutputColumns();
            foreach (Enum column in outputColumns)
            {
                // The name must match the column names the procedure sends, which CreateDataRecord
                // builds the same way with SqlHelper.Build(...).Trim().
                column2ColumnName[column] = SqlHelper.Build(column).Trim();
            }

            return column2ColumnName;
        }

        /// <summary>
        /// Create the map from ordinal in output record to column
        /// </summary>
        /// <param name="type">The target type</param>
        /// <returns>The map from ordinal in output record to column</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(TargetType type)
        {
            // Reader ordinal to column for one target type, in SelectedColumns order; it is used
            // to build an Output from the target's own query rows.
            Dictionary<int, Enum> ordinal2Column = new Dictionary<int, Enum>();

            int ordinal = 0;
            Enum[] targetColumns = type.SelectedColumns;
            int targetColumnCount = targetColumns.Length;
            for (int index = 0; index < targetColumnCount; index++)
            {
                ordinal2Column[ordinal] = targetColumns[index];
                ordinal++;
            }

            return ordinal2Column;
        }

        /// <summary>
        /// Throw local error
        /// </summary>
        /// <param name="error">The error code where error occurs</param>
        /// <param name="msg">The message to be thrown</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The error code becomes the RAISERROR state, which has to fit in a byte.
            int state = (byte) error;
            string stateValue = state.ToString();

            // Single quotes are doubled so the message stays one T-SQL string literal.
            string messageArg = string.Format(CultureInfo.InvariantCulture, "'{0}'", msg.Replace("'", "''"));
            // Severity 16 is a user-correctable error, so the caller gets a SqlException while the
            // procedure itself returns normally.
            string queryStatement = string.Format(CultureInfo.InvariantCulture, " RAISERROR (  {0}  ,16,  {1}  ) ",
                messageArg,
                stateValue);
            using (SqlCommand command = SqlHelper.CreateCommand(queryStatement))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Entry point for QueryRun. Order: version check, permission check, store lookup, AQL
        /// parse, per-target SQL, then results streamed from the audit store database.
        /// </summary>
        [SqlProcedure(Name = "QueryRun")]
        [StoredProcedure(
            ExecuteBy = "user",
            ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(
            string clientVersion,
            string aqlStatement,
            int auditDatabaseId,
            bool isAuditRoleQuery)
        {
            // Runs before anything else, so a mismatched client version is rejected before any
            // permission or store lookup.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Get the Audit Store name by using Audit Store Database id. If the id is invalid,
            // we will get an empty name.
            string auditStoreName;
            int auditStoreId;

            AccessRight accessRight = new AccessRight("context connection=true");
            string errMsg = string.Empty;

            // For the query from AuditRole, only a query from an audit role with permission to 
            // Manage Audit Roles is allowed. If not, a message box pops up to tell user the 
            // cause and return.
            if (isAuditRoleQuery && !accessRight.CanManageAuditRole)
            {
                errMsg = "You cannot execute QueryRun stored procedure because you have no permission to run Audit Role query.";
            }
            // Otherwise for query from attestation we just check the permission to perform audit.
            else if (!isAuditRoleQuery && !accessRight.CanPerformAudit)
            {
                errMsg = "You cannot execute QueryRun stored procedure because you have no permission to run query.";
            }

            if (!string.IsNullOrEmpty(errMsg))
            {
                // State 127 sets a permission refusal apart from the states RaiseError derives
                // from ErrorState.
                byte state = 127;
                string queryStatement = string.Format(CultureInfo.InvariantCulture,
                    "RAISERROR('{0}',16,{1})",
                    errMsg, state);
                using (SqlCommand command = SqlHelper.CreateCommand(queryStatement))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                // Returns after raising the error without opening a result set, so the caller gets
                // the error and no rows.
                return;
            }

            AuditStoreDatabaseGetByIdV1.Output outputAuditStoreDatabase 
                = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                "context connection=true",
                new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // An unknown audit database id gives an empty output; the procedure traces the failure
            // and throws instead of running with no store.
            if (outputAuditStoreDatabase.Count > 0)
            {
                auditStoreId = outputAuditStoreDatabase.AuditStoreId;
                // Each trace opens its own short-lived context connection, so tracing does not
                // depend on any other open connection.
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    SqlTrace.Trace(connection, "Audit Store ID = {0}", new object[] { auditStoreId });
                }
            }
            else
            {
                string msg = "Failed to get Audit Store Database information from Audit Server.";
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    SqlTrace.Trace(connection, "AuditStoreDatabaseGetByIdV1 error : {0}", new object[] { msg });
                }
                throw new Exception(msg);
            }

            AuditStoreGetByIdV3.Output outputAuditStore
                = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                "context connection=true",
                new AuditStoreGetByIdV3.Input(auditStoreId));

            // The store name is needed by AqlCommand.Parse below, so a missing store stops the
            // procedure here as well.
            if (outputAuditStore.Count > 0)
            {
                auditStoreName = outputAuditStore.Name;
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    SqlTrace.Trace(connection, "Audit Store name = {0}", new object[] { auditStoreName });
                }
            }
            else
            {
                string msg = "Failed to get Audit Store information from Audit Server.";
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    SqlTrace.Trace(connection, "AuditStoreGetById error : {0}", new object[] { msg });
                }
                throw new Exception(msg);
            }

            // Parse the aqlStatement
            AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, auditStoreId, auditStoreName, auditDatabaseId);

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                // ORIGINAL_LOGIN() returns the login that opened the session, even while execution
                // runs under another context.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "SELECT ORIGINAL_LOGIN()"))
                {
                    string executedBy = command.ExecuteScalar() as string;
                    SqlTrace.Trace(connection, "Executed by = {0}", new object[] { executedBy });
                    SqlTrace.Trace(connection, "AQL query = {0}", new object[] { aqlStatement });
                }
            }

            string groupCriteriaWhereClause = null;
            // Group limits apply only to role queries. For other queries the clause stays null and
            // is passed to GetSqlStatement that way.
            if (isAuditRoleQuery)
            {
                // Get where clause based on group criteria
                groupCriteriaWhereClause = GetGroupCriteriaWhereClause(aqlStatement);
            }

            // Generate statement for each target type
            Dictionary<TargetType, string> type2Statement = new Dictionary<TargetType, string>();
            // All statements are built and traced before any result is sent, so the trace shows
            // the full SQL even if streaming fails later.
            foreach (TargetType targetType in aqlQuery.TargetTypes)
            {
                // Generate the query statemtn
                string queryStatement = targetType.GetSqlStatement(groupCriteriaWhereClause);
                type2Statement[targetType] = queryStatement;
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    SqlTrace.Trace(connection, "=== " + targetType.Name + " ===");
                    SqlTrace.Trace(connection, queryStatement);
                }
            }

            // Create data record for the result to be sent
            Dictionary<Enum, int> ordinals;
            // One record shape is built for the whole query and shared by every target type.
            SqlDataRecord record = CreateDataRecord(aqlQuery, out ordinals);

            // Fill the data using Grouping
            Dictionary<string, object> groups = new Dictionary<string, object>(1024);

            // Sessions
            // Database transaction is controlled by ADO.NET SQL/CLR client layer,
            // we don't need to create a Transaction here.
            SqlConnection connSession = null;

            // I want to close the connection even in 
            // normal case. In such case exception captured
            // in finally block is from SendResultsEnd, which
            // should be handled as normal result instead of
            // error. But if error occurs inside using
            // causing stack unwind, we log the error to have better
            // diagnostics; otherwise, we log SendResultsEnd
            // failure instead.
            // I don't want to do the flag unless the code follows
            // this pattern, so I decide not to use Finally feature
            // here. It might not be clearest solution, but
            // readability is not a concern here.
            bool hasInSurround = false;

            try
            {
                // Rows come from the audit store database server, not from the context connection.
                connSession = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionString(
                    outputAuditStoreDatabase.Server,
                    outputAuditStoreDatabase.Database,
                    outputAuditStoreDatabase.AdditionalConnectionParameters,
                    true));
                connSession.Open();
                // Starts the result set only after the store connection opened, so a connection
                // failure happens before any results are being sent.
                SqlContext.Pipe.SendResultsStart(record);

                // Process result for each target type
                foreach (TargetType targetType in aqlQuery.TargetTypes)
                {
                    // Map from ordinal in output record to ordinal in reader for 
                    // current target type
                    Dictionary<int, int> record2ReaderOrdinal = GetRecordToReaderOrdinalMap(ordinals, targetType);

                    // Map from ordinal in reader to column (The query is sorted by target:
                    // means only fields for one type are non-null)
                    Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap(targetType);

                    // To apply the grouping we need to tell whether the record by the current row
                    // is a group or not.
                    OutputFactory outputFactory = (targetType.GroupFactories.Count > 0) ?
                                targetType.GroupFactories[0] : targetType;

                    // A record (row) might be a group record (that all the record in sessions with
                    // values are consisted; or a non-group record (used in AttestationLogV1 where
                    // each record is independent because the combination of attester, start and end
                    // time is unique in the table, so no grouping is necessary
                    bool recordIsGroupRecord = (outputFactory is GroupFactory);

                    using (SqlCommand command = SqlHelper.CreateCommand(connSession, type2Statement[targetType]))
                    {
                        // The reader is not in a using block; the finally below closes it, and the
                        // catch cancels the command first.
                        SqlDataReader reader = command.ExecuteReader();
                        try
                        {
                            // Read a row: either a (session, activity (a view name which might be distinct from target type 
                            //   name), a group, or a node
                            while (reader.Read())
                            {
                                // Create OutputRecord from reader
                                Output output = Output.CreateInstance(ordinal2Column, reader);

                                // Parse output record to get key and other attributes
                                Zalmevik.DirectAudit.GatewayDatabase.Query.Output outputRecord = outputFactory.Parse(output);

                                // Determine whether the data could be added to the result record or not
                                // Add the record to the result set
                                // We don't group the records of Node target below: because we set {Node} as
                                // the group key for the query, unless user explicitly requests {Node}
                                // should not appear in result (so we protect the data...)
                                bool publishRecord = false;
                                // Group records are always sent. Non-group records are sent only
                                // for a key not seen before.
                                if (recordIsGroupRecord)
                                {
                                    // For group record always publish it
                                    publishRecord = true;
                                }
                                else if (!groups.ContainsKey(outputRecord.Key))
                                // For non group record, it could not conflict with
                                // the key of the previous result
                                {
                                    // Put the key in the groups dictionary to keep track the key
                                    groups.Add(outputRecord.Key, null);
                                    publishRecord = true;
                                }

                                // The values come from the reader row; the parsed output only
                                // decides whether the row is sent.
                                if (publishRecord)
                                {
                                    // Copy the (type value, session) to the record
                                    PublishDataRecord(record2ReaderOrdinal, targetType.Key, reader, record);

                                    // Send the result to client
                                    SqlContext.Pipe.SendResultsRow(record);
                                }
                            } // while (reader.Read())
                        }
                        catch (Exception)
                        {
                            // WI11540 reader cannot be set to null because SendResultsRow might throw exception and 
                            // enter the cleanup which requires the reader is not null. If we set it to null in normal case, 
                            // the instance data is never released. In result, the instances could pile up until out of memory.
                            // For the reason we maintain this statement.
                            command.Cancel();
                            throw;
                        }
                        finally
                        {
                            // Close the reader because of query cancel
                            reader.Close();
                        }
                    }
                } // foreach (TargetType targetType in aqlQuery.TargetTypes)
            }
            catch (SqlException sex)
            {
                // Once results are being sent, the SqlException is rethrown, and the flag keeps
                // the finally block from ending the result set.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    hasInSurround = true;
                    throw;
                }
                // Before any result set is started, a SqlException becomes a RAISERROR with the
                // server error number in the message, and the procedure returns without
                // rethrowing.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", sex.Number, sex.Message));
            }
            catch (Exception)
            {
                // Any other exception is rethrown, and the finally block must not call
                // SendResultsEnd.
                hasInSurround = true;
                throw;
            }
            finally
            {
                // If exception is thrown in outer scope, depends on 'using' block to do correct release
                if (connSession != null)
                {
                    // Closed on every path, whether or not the store connection ever opened.
                    connSession.Close();
                }

                // If error happens before or inside SendResultsStart, SendResultsEnd() will throw
                // exception, and that must be avoided.
                if (SqlContext.Pipe.IsSendingResults && !hasInSurround)
                {
                    // Only call SendRowsEnd when no error occurs; otherwise
                    // inner/outer catch block will do the exception handling.
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }



        /// <summary>
        /// Iterator: nothing runs until the result is enumerated, and lookup failures throw at the
        /// first MoveNext. The connection and reader stay open until enumeration ends or the
        /// enumerator is disposed.
        /// </summary>
        public static IEnumerable<Output> Execute(string connectionString, Input input)
        {
            string aqlStatement = input.AqlStatement;
                int auditDatabaseId = input.AuditDatabaseId;
                
                // Get the Audit Store name by using Audit Store Database id. If the id is invalid,
                // we will get an empty name.
                string auditStoreName;
                int auditStoreId;

                AccessRight accessRight = new AccessRight(connectionString);

                AuditStoreDatabaseGetByIdV1.Output outputAuditStoreDatabase
                        = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                        connectionString,
                        new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
                // The same lookups as the procedure, done on the client, so a bad id fails with
                // its value in the message before QueryRun is called.
                if (outputAuditStoreDatabase.Count > 0)
                {
                    auditStoreId = outputAuditStoreDatabase.AuditStoreId;
                }
                else
                {
                    string msg = string.Format(CultureInfo.CurrentCulture,
                        "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    auditDatabaseId);
                    throw new Exception(msg);
                }

                AuditStoreGetByIdV3.Output outputAuditStore
                    = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                    connectionString,
                    new AuditStoreGetByIdV3.Input(auditStoreId));

                if (outputAuditStore.Count > 0)
                {
                    auditStoreName = outputAuditStore.Name;
                }
                else
                {
                    string msg = string.Format(CultureInfo.CurrentCulture,
                        "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                        auditStoreId);
                    throw new Exception(msg);
                }

                // Parse the aqlStatement
                AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, auditStoreId, auditStoreName, auditDatabaseId);
                Dictionary<Enum, string> ordinals = GetEnumToColumnNameMap(aqlQuery);

                // Database transaction is controlled by ADO.NET SQL/CLR client layer,
                // we don't need to create a Transaction here.
                using (SqlConnection connSession = new SqlConnection(connectionString))
                {
                    connSession.Open();
                    SqlTrace.Trace(connSession, "QueryRun");
                    SqlTrace.Trace(connSession, "@aqlStatement = {0}", new object[] { aqlStatement });
                    SqlTrace.Trace(connSession, "@auditDatabaseId = {0}", new object[] { auditDatabaseId });
                    SqlTrace.Trace(connSession, "@isAuditRoleQuery = {0}", new object[] { input.IsAuditRoleQuery });

                    // Calls QueryRun by name with the values from the input. The procedure then
                    // repeats the permission and store checks on the server.
                    using (SqlCommand command = SqlHelper.CreateCommand(connSession, "QueryRun", true))
                    {
                        command.Parameters.Add(new SqlParameter("@aqlStatement", aqlStatement));
                        command.Parameters.Add(new SqlParameter("@auditDatabaseId", auditDatabaseId));
                        command.Parameters.Add(new SqlParameter("@isAuditRoleQuery", input.IsAuditRoleQuery));

                        using(SqlDataReader reader = command.ExecuteReader())
                        {
                            while(reader.Read())
                            {
                                // Rows are read by column name, so each row must include a
                                // SessionType column or CreateFromQueryRunResult throws.
                                yield return Output.CreateFromQueryRunResult(ordinals, reader);
                            }
                        }
                    }
                } // using (SqlConnection connSession = new SqlConnection(connectionString))
        }
    }
}
