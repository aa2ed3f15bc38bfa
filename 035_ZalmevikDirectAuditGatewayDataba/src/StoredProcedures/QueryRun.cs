/*
 * Runs AQL audit queries as a SQL CLR stored procedure named QueryRun, and offers a client-side
 * Execute that calls a database procedure of that name and reads its rows back. The procedure
 * checks the caller's version and permission, then resolves the audit store database and audit
 * store by id and parses the AQL statement. It then builds one SQL select per target type and runs
 * them in turn on a connection to the audit store database, streaming every row into one result
 * set through SqlContext.Pipe. That result set uses a single reused SqlDataRecord whose shape
 * comes from the query's output columns. Rows from targets without a group factory are sent once
 * per key across all targets, and group rows are always sent. Output holds one row's non-null
 * values keyed by column enum, plus a type key read from a SessionType column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using TableSession=Zalmevik.DirectAudit.GatewayDatabase.Tables.Session;
using TableWashSession=Zalmevik.DirectAudit.GatewayDatabase.Tables.WashSession;
using TableUSession=Zalmevik.DirectAudit.GatewayDatabase.Tables.USession;
using TableSessionDetail=Zalmevik.DirectAudit.GatewayDatabase.Tables.SessionDetail;
using TableStatus=Zalmevik.DirectAudit.GatewayDatabase.Tables.Status;
using TableAuditStoreDatabase=Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Marked obsolete, so any code that references this class gets a compiler warning.
    /// </summary>
    [System.Obsolete]
    [ContainsStoredProcedure()]
    public static class QueryRun
    {
        /// <summary>
        /// Builds the result-set shape from the query's output columns, in order. Well-known
        /// columns get fixed metadata; any other column needs a ColumnAttribute, and a column with
        /// neither is left out. Ordinals therefore count record fields, not positions in
        /// GetOutputColumns. Example: columns [Session.Id, an enum with no attribute, Session.Zone]
        /// give a two-field record with ordinals Id→0 and Zone→1.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(AqlCommand aqlQuery, out Dictionary<Enum, int> ordinals)
        {
            List<SqlMetaData> items = new List<SqlMetaData>();
            ordinals = new Dictionary<Enum, int>();
            int ord = 0;
            Enum[] columns = aqlQuery.GetOutputColumns();
            foreach (Enum column in columns)
            {
                SqlMetaData smd = null;

                // Fixed metadata for well-known columns takes precedence over any ColumnAttribute
                // on the same enum member.
                if (TryGetSqlMetaDataForWellKnownColumn(column, out smd) && smd != null)
                {
                    items.Add(smd);

                    ordinals[column] = ord++;
                }
                else
                {
                    // Finds the enum member's declaring field by its name so that the
                    // ColumnAttribute placed on that field can be read.
                    System.Reflection.FieldInfo fi = column.GetType().GetField(column.ToString());
                    ColumnAttribute attribute = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;
                    if (attribute != null)
                    {
                        // A MaxLength selects the length-taking SqlMetaData constructor, which
                        // variable-length types need. Without one, only the type is given.
                        if (attribute.MaxLength != null)
                        {
                            // The field name comes from SqlHelper.Build, trimmed, which is the
                            // same text GetEnumToColumnNameMap produces for the column.
                            items.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (long)attribute.MaxLength));
                        }
                        else
                        {
                            items.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type));
                        }

                        // An ordinal is given only when a metadata item was added, so each ordinal
                        // stays equal to that column's index in items.
                        ordinals[column] = ord++;
                    }
                }
            }

            // This one record is reused for every row sent, so PublishDataRecord must overwrite
            // all of its fields each time.
            return new SqlDataRecord(items.ToArray());
        }

        /// <summary>
        /// Maps known Session, WashSession, SessionDetail, Status and AuditStoreDatabase column
        /// enums to metadata with bracketed Table.Column names. It returns false with null for any
        /// other enum, including USession columns, which then take the attribute path. The first
        /// matching branch wins.
        /// </summary>
        private static bool TryGetSqlMetaDataForWellKnownColumn(Enum column, out SqlMetaData sqlMetaData)
        {
            if (column.Equals(TableSession.Id))
            {
                sqlMetaData = new SqlMetaData("[Session].[Id]", SqlDbType.BigInt);
            }
            else if (column.Equals(TableSession.Zone))
            {
                sqlMetaData = new SqlMetaData("[Session].[Zone]", SqlDbType.UniqueIdentifier);
            }
            else if (column.Equals(TableSession.MachineName))
            {
                sqlMetaData = new SqlMetaData("[Session].[MachineName]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(TableSession.MachineAddress))
            {
                sqlMetaData = new SqlMetaData("[Session].[MachineAddress]", SqlDbType.BigInt);
            }
            else if (column.Equals(TableSession.MachinePrincipal))
            {
                sqlMetaData = new SqlMetaData("[Session].[MachinePrincipal]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(TableSession.SessionId))
            {
                sqlMetaData = new SqlMetaData("[Session].[SessionId]", SqlDbType.UniqueIdentifier);
            }
            else if (column.Equals(TableSession.IsHeadRecord))
            {
                sqlMetaData = new SqlMetaData("[Session].[IsHeadRecord]", SqlDbType.Bit);
            }
            else if (column.Equals(TableSession.AgentSid))
            {
                sqlMetaData = new SqlMetaData("[Session].[AgentSid]", SqlDbType.VarBinary, 85);
            }
            else if (column.Equals(TableSession.TimeZone))
            {
                sqlMetaData = new SqlMetaData("[Session].[TimeZone]", SqlDbType.NVarChar, 64);
            }
            else if (column.Equals(TableSession.StartTime))
            {
                sqlMetaData = new SqlMetaData("[Session].[StartTime]", SqlDbType.DateTime);
            }
            else if (column.Equals(TableSession.TimeStampOffset))
            {
                sqlMetaData = new SqlMetaData("[Session].[TimeStampOffset]", SqlDbType.BigInt);
            }
            else if (column.Equals(TableSession.UserName))
            {
                // Length 255 * 2 + 1, which is 511 characters.
                sqlMetaData = new SqlMetaData("[Session].[UserName]", SqlDbType.NVarChar, 255 * 2 + 1);
            }
            else if (column.Equals(TableSession.UnixName))
            {
                sqlMetaData = new SqlMetaData("[Session].[UnixName]", SqlDbType.NVarChar, 50);
            }
            else if (column.Equals(TableSession.DisplayName))
            {
                sqlMetaData = new SqlMetaData("[Session].[DisplayName]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(TableSession.IsAdUser))
            {
                sqlMetaData = new SqlMetaData("[Session].[IsAdUser]", SqlDbType.Bit);
            }
            else if (column.Equals(TableSession.AdUserSid))
            {
                sqlMetaData = new SqlMetaData("[Session].[AdUserSid]", SqlDbType.VarBinary, 85);
            }
            else if (column.Equals(TableSession.Tty))
            {
                sqlMetaData = new SqlMetaData("[Session].[Tty]", SqlDbType.NVarChar, 128);
            }
            else if (column.Equals(TableSession.ClientName))
            {
                sqlMetaData = new SqlMetaData("[Session].[ClientName]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(TableSession.ClientAddress))
            {
                sqlMetaData = new SqlMetaData("[Session].[ClientAddress]", SqlDbType.BigInt);
            }
            else if (column.Equals(TableSession.State))
            {
                sqlMetaData = new SqlMetaData("[Session].[State]", SqlDbType.Int);
            }
            else if (column.Equals(TableSession.EndTime))
            {
                sqlMetaData = new SqlMetaData("[Session].[EndTime]", SqlDbType.DateTime);
            }
            else if (column.Equals(TableSession.AuditStoreId))
            {
                sqlMetaData = new SqlMetaData("[Session].[AuditStoreId]", SqlDbType.Int);
            }
            else if (column.Equals(TableSession.AuditStoreName))
            {
                sqlMetaData = new SqlMetaData("[Session].[AuditStoreName]", SqlDbType.NVarChar, 64);
            }
            else if (column.Equals(TableSession.AuditDatabaseId))
            {
                sqlMetaData = new SqlMetaData("[Session].[AuditDatabaseId]", SqlDbType.Int);
            }
            else if (column.Equals(TableSession.AgentConnected))
            {
                sqlMetaData = new SqlMetaData("[Session].[AgentConnected]", SqlDbType.Bit);
            }
            else if (column.Equals(TableSession.SessionType))
            {
                sqlMetaData = new SqlMetaData("[Session].[SessionType]", SqlDbType.TinyInt);
            }
            else if (column.Equals(TableSession.RowVersion))
            {
                // SqlDbType.Timestamp is SQL Server's rowversion type, an 8-byte binary value.
                sqlMetaData = new SqlMetaData("[Session].[RowVersion]", SqlDbType.Timestamp);
            }
            else if (column.Equals(TableSession.VideoAvailable))
            {
                sqlMetaData = new SqlMetaData("[Session].[VideoAvailable]", SqlDbType.Bit);
            }
            else if (column.Equals(TableSession.DiscardMode))
            {
                sqlMetaData = new SqlMetaData("[Session].[DiscardMode]", SqlDbType.Bit);
            }
            else if (column.Equals(TableSession.Size))
            {
                sqlMetaData = new SqlMetaData("[Session].[Size]", SqlDbType.BigInt);
            }
            else if (column.Equals(TableSession.Thumbprint))
            {
                sqlMetaData = new SqlMetaData("[Session].[Thumbprint]", SqlDbType.NVarChar, 40);
            }
            else if (column.Equals(TableSession.Signature))
            {
                sqlMetaData = new SqlMetaData("[Session].[Signature]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(TableWashSession.Id))
            {
                sqlMetaData = new SqlMetaData("[WashSession].[Id]", SqlDbType.BigInt);
            }
            else if (column.Equals(TableWashSession.SessionId))
            {
                sqlMetaData = new SqlMetaData("[WashSession].[SessionId]", SqlDbType.UniqueIdentifier);
            }
            else if (column.Equals(TableWashSession.PixelFormat))
            {
                sqlMetaData = new SqlMetaData("[WashSession].[PixelFormat]", SqlDbType.SmallInt);
            }
            else if (column.Equals(TableWashSession.ColorMap))
            {
                // 256 * 8 gives a 2048-byte varbinary.
                sqlMetaData = new SqlMetaData("[WashSession].[ColorMap]", SqlDbType.VarBinary, 256 * 8);
            }
            else if (column.Equals(TableSessionDetail.Comment))
            {
                // A length of -1 is SqlMetaData.Max, so the column is nvarchar(max).
                sqlMetaData = new SqlMetaData("[SessionDetail].[Comment]", SqlDbType.NVarChar, -1);
            }
            else if (column.Equals(TableStatus.SessionId))
            {
                sqlMetaData = new SqlMetaData("[Status].[SessionId]", SqlDbType.UniqueIdentifier);
            }
            else if (column.Equals(TableStatus.State))
            {
                sqlMetaData = new SqlMetaData("[Status].[State]", SqlDbType.TinyInt);
            }
            else if (column.Equals(TableStatus.Auditor))
            {
                sqlMetaData = new SqlMetaData("[Status].[Auditor]", SqlDbType.NVarChar, 255);
            }
            else if (column.Equals(TableStatus.Time))
            {
                sqlMetaData = new SqlMetaData("[Status].[Time]", SqlDbType.DateTime);
            }
            else if (column.Equals(TableAuditStoreDatabase.Id))
            {
                sqlMetaData = new SqlMetaData("[AuditStoreDatabase].[Id]", SqlDbType.Int);
            }
            else
            {
                // The out parameter must be assigned on every path, even when the lookup fails.
                sqlMetaData = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a parenthesized filter for audit role queries. It starts from "1=1" and appends
        /// whatever AccessRight.ApplyGroupCriteria returns directly after it, with no separator
        /// added here. Null or empty input, input without the exact text "group =", or a definition
        /// yielding no groups all give "(1=1)", which filters nothing.
        /// </summary>
        private static string GetGroupCriteriaWhereClause(string auditRoleAql)
        {
            string whereClause = "1=1";

            // Contains is an exact, case-sensitive match, so "group=" without the space or "Group
            // =" skips group parsing.
            if (!string.IsNullOrEmpty(auditRoleAql) && auditRoleAql.Contains("group ="))
            {
                List<string> groups = new List<string>();

                AccessRight.GetGroupsFromAuditRoleDefinition(auditRoleAql, groups);

                if (groups.Count > 0)
                {
                    whereClause += AccessRight.ApplyGroupCriteria(groups, false);
                }
            }

            // Parentheses keep the combined criteria together when a target's SQL joins the clause
            // with other conditions.
            whereClause = string.Format("({0})", whereClause);

            return whereClause;
        }
        
        /// <summary>
        /// Arguments for Execute. They mirror the stored procedure's parameters, without
        /// clientVersion.
        /// </summary>
        public struct Input
        {
            public string AqlStatement;
            public int AuditDatabaseId;
            public bool IsAuditRoleQuery;

            public Input(string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery)
            {
                this.AqlStatement = aqlStatement;
                this.AuditDatabaseId = auditDatabaseId;
                this.IsAuditRoleQuery = isAuditRoleQuery;
            }
        }

        /// <summary>
        /// An iterator method, so none of its body runs until the caller first enumerates. The
        /// lookups, the parse and their exceptions happen then, not when Execute is called. It
        /// checks that both ids resolve, then reads each returned row by column name.
        /// </summary>
        static public IEnumerable<Output> Execute(string connectionString, Input input)
        {
            string aqlStatement = input.AqlStatement;

            int auditDatabaseId = input.AuditDatabaseId;

            //
            //  Create access right object.
            //
            AccessRight accessRight = new AccessRight(connectionString);

            //
            // Get the Audit Store Database information
            //
            var auditStoreDatabaseGetById = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(
                connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            // A count of zero or less means the audit store database id was not found. The
            // exception message includes the id.
            if (auditStoreDatabaseGetById.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);

                throw new Exception(message);
            }

            // 
            // Get the Audit Store information
            //
            var auditStoreGetById = AuditStoreGetByIdV3.ExecuteNonQuery(
                connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetById.AuditStoreId));

            // Same not-found rule for the audit store, whose id comes from the database record
            // found above.
            if (auditStoreGetById.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseGetById.AuditStoreId);

                throw new Exception(message);
            }
            
            // Parse query
            AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, auditStoreDatabaseGetById.AuditStoreId, auditStoreGetById.Name, auditDatabaseId);

            // Rows are read by these names, so each output column must appear in the called
            // procedure's result set under exactly the name SqlHelper.Build gives it.
            Dictionary<Enum, string> enum2ColumnName = GetEnumToColumnNameMap(aqlQuery);

            // Open connection to the database machine.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                SqlTrace.Trace(connection, "QueryRun");
                SqlTrace.Trace(connection, "@aqlStatement = {0}", aqlStatement);
                SqlTrace.Trace(connection, "@auditDatabaseId = {0}", auditDatabaseId);
                SqlTrace.Trace(connection, "@isAuditRoleQuery = {0}", input.IsAuditRoleQuery);

                // Invokes the database object named QueryRun with three of its four arguments;
                // clientVersion is not passed.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "QueryRun", true))
                {
                    command.Parameters.Add(new SqlParameter("@aqlStatement", aqlStatement));
                    command.Parameters.Add(new SqlParameter("@auditDatabaseId", auditDatabaseId));
                    command.Parameters.Add(new SqlParameter("@isAuditRoleQuery", input.IsAuditRoleQuery));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Because of yield, the connection, command and reader stay open until
                        // enumeration ends or the enumerator is disposed, so callers should
                        // enumerate inside foreach or using.
                        while (reader.Read())
                        {
                            // Each row must have a SessionType column, or CreateFromQueryRunResult
                            // throws and ends the enumeration.
                            yield return Output.CreateFromQueryRunResult(enum2ColumnName, reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One row's values keyed by column enum. The factory methods skip DBNull values, so
        /// TryGetValue returns false for columns that were NULL or absent.
        /// </summary>
        public class Output
        {
            /// <summary>
            /// Set only by the two CreateFromQueryRunResult overloads. CreateInstance and
            /// CreateFromQueryRunResult2 leave it at 0.
            /// </summary>
            private int m_typeKey;

            Dictionary<Enum, object> m_values = new Dictionary<Enum, object>();

            /// <summary>
            /// Copies a reader row by position. Positions missing from ordinal2Column and NULL
            /// values are dropped. The stored procedure uses this for each row before
            /// factory.Parse.
            /// </summary>
            internal static Output CreateInstance(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
            {
                Output output = new Output();

                int fieldCount = reader.FieldCount;
                object[] rowValues = new object[fieldCount];

                // GetValues fills the whole array in one call, and the loop below then picks the
                // positions it needs from it.
                reader.GetValues(rowValues);

                for (int i = 0; i < fieldCount; i++)
                {
                    Enum column;
                    if (ordinal2Column.TryGetValue(i, out column))
                    {
                        if (!(rowValues[i] is System.DBNull))
                        {
                            output.m_values[column] = rowValues[i];
                        }
                    }
                }

                return output;
            }

            /// <summary>
            /// Reads each mapped column by name. The indexer throws IndexOutOfRangeException if the
            /// reader has no column of that name. The first Session or USession SessionType entry
            /// in the map sets the type key, even when its value is DBNull, and Convert.ToInt32
            /// throws on a DBNull value.
            /// </summary>
            internal static Output CreateFromQueryRunResult(Dictionary<Enum, string> enum2ColumnName, SqlDataReader reader)
            {
                Output output = new Output();
                bool needSessionType = true;

                foreach (var item in enum2ColumnName)
                {
                    object value = reader[item.Value];
                    if (!(value is System.DBNull))
                    {
                        output.m_values[item.Key] = value;
                    }

                    if (needSessionType)
                    {
                        if (item.Key.Equals(TableSession.SessionType) ||
                            item.Key.Equals(TableUSession.SessionType))
                        {
                            output.m_typeKey = Convert.ToInt32(value);
                            needSessionType = false;
                        }
                    }
                }

                // No SessionType entry was in the map at all, so the row cannot be typed.
                if (needSessionType)
                {
                    throw (new Exception("Missing SessionType column in data reader."));
                }

                return output;
            }

            /// <summary>
            /// Position-based variant. Here SessionType is taken only from a non-null value, so a
            /// NULL SessionType ends in the missing-column exception rather than a conversion
            /// error.
            /// </summary>
            internal static Output CreateFromQueryRunResult(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
            {
                Output output = new Output();

                int fieldCount = reader.FieldCount;
                object[] rowValues = new object[fieldCount];

                reader.GetValues(rowValues);

                bool needSessionType = true;

                for (int i = 0; i < fieldCount; i++)
                {
                    Enum column;
                    if (ordinal2Column.TryGetValue(i, out column))
                    {
                        if (!(rowValues[i] is System.DBNull))
                        {
                            output.m_values[column] = rowValues[i];

                            if (needSessionType)
                            {
                                if (column.Equals(TableSession.SessionType) ||
                                    column.Equals(TableUSession.SessionType))
                                {
                                    output.m_typeKey = Convert.ToInt32(rowValues[i]);
                                    needSessionType = false;
                                }
                            }
                        }
                    }
                }

                if (needSessionType)
                {
                    throw (new Exception("Missing SessionType column in data reader."));
                }

                return output;
            }

            /// <summary>
            /// Position-based copy that reads no type key. Its behaviour matches CreateInstance.
            /// </summary>
            internal static Output CreateFromQueryRunResult2(Dictionary<int, Enum> ordinal2Column, SqlDataReader reader)
            {
                Output output = new Output();

                int fieldCount = reader.FieldCount;
                object[] rowValues = new object[fieldCount];

                reader.GetValues(rowValues);

                for (int i = 0; i < fieldCount; i++)
                {
                    Enum column;
                    if (ordinal2Column.TryGetValue(i, out column))
                    {
                        if (!(rowValues[i] is System.DBNull))
                        {
                            output.m_values[column] = rowValues[i];
                        }
                    }
                }

                return output;
            }

            /// <summary>
            /// Internal, so code outside the assembly gets instances only from the factory methods.
            /// </summary>
            internal Output()
            {
            }

            public int TargetTypeKey
            {
                get
                {
                    return m_typeKey;
                }
            }

            /// <summary>
            /// Returns the dictionary's live key collection. Later SetValue calls show through it,
            /// and adding a column while enumerating it throws.
            /// </summary>
            public ICollection<Enum> GetColumns()
            {
                return m_values.Keys;
            }

            /// <summary>
            /// Adds or replaces a value. Unlike the factory methods, it stores whatever it is
            /// given, including null or DBNull.
            /// </summary>
            public void SetValue(Enum column, object value)
            {
                if (m_values.ContainsKey(column))
                {
                    m_values[column] = value;
                }
                else
                {
                    m_values.Add(column, value);
                }
            }

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate")]
            public bool TryGetValue(Enum column, out object value)
            {
                return m_values.TryGetValue(column, out value);
            }
        }

        /// <summary>
        /// Maps each record ordinal to the index of that column in the target's SelectedColumns.
        /// PublishDataRecord uses that index as the reader ordinal. Example: ordinals {Id→0,
        /// Zone→1} with SelectedColumns [Zone, State, Id] gives {1→0, 0→2}. State has no record
        /// field, so it is skipped.
        /// </summary>
        private static Dictionary<int, int> GetRecordToReaderOrdinalMap(Dictionary<Enum, int> ordinals, TargetType type)
        {
            Dictionary<int, int> map = new Dictionary<int, int>();

            Enum[] columns = type.SelectedColumns;
            for (int i = 0, n = columns.Length; i < n; ++i)
            {
                int ord;
                // Record fields for columns this target does not select get no entry, and
                // PublishDataRecord fills them with DBNull.
                if (ordinals.TryGetValue(columns[i], out ord))
                {
                    map[ord] = i;
                }
            }

            return map;
        }

        /// <summary>
        /// Maps each position in the query's output columns to its column. Unlike the
        /// CreateDataRecord ordinals, it keeps columns that have no metadata.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(AqlCommand aqlQuery)
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            Enum[] columns = aqlQuery.GetOutputColumns();
            for (int i = 0, n = columns.Length; i < n; ++i)
            {
                map[i] = columns[i];
            }

            return map;
        }

        /// <summary>
        /// If a column repeats in the output list, it collapses to one entry because the indexer
        /// overwrites.
        /// </summary>
        private static Dictionary<Enum, string> GetEnumToColumnNameMap(AqlCommand aqlQuery)
        {
            // column enum -> [Session].[Id]
            Dictionary<Enum, string> map = new Dictionary<Enum, string>();

            Enum[] columns = aqlQuery.GetOutputColumns();
            foreach (Enum column in columns)
            {
                map[column] = SqlHelper.Build(column).Trim();
            }

            return map;
        }

        /// <summary>
        /// Lets each target's reader rows be read by position, in SelectedColumns order.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(TargetType type)
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            Enum[] columns = type.SelectedColumns;
            for (int i = 0, n = columns.Length; i < n; ++i)
            {
                map[i] = columns[i];
            }

            return map;
        }

        /// <summary>
        /// Fills every record field on each call: mapped fields take the reader value at the mapped
        /// ordinal, and the rest take DBNull. Values from an earlier row therefore never carry over
        /// in the shared record.
        /// </summary>
        private static void PublishDataRecord(Dictionary<int, int> record2ReaderOrdinal, int targetTypeKey,
                                              SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;

            object[] values = new object[fieldCount];

            for (int i = 0; i < fieldCount; ++i)
            {
                int readerOrdinal;
                if (record2ReaderOrdinal.TryGetValue(i, out readerOrdinal))
                {
                    // The reader returns DBNull for SQL NULL, and the record accepts it as-is.
                    values[i] = reader[readerOrdinal];
                }
                else
                {
                    values[i] = DBNull.Value;
                }
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Sends a severity-16 RAISERROR to the client with the ErrorState value as its state.
        /// Single quotes are doubled to form a valid T-SQL literal, so it's becomes 'it''s'. The
        /// byte cast keeps the state within RAISERROR's 0 to 255 range.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int stateAsInt = (byte)error;
            string strState = stateAsInt.ToString();

            string strMessage = "'" + msg.Replace("'", "''") + "'";

            string query = " RAISERROR (  " + strMessage + "  ,16," + "  " + strState + "  ) " ;

            using (SqlCommand command = SqlHelper.CreateCommand(query))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Steps run in a fixed order: version check, permission check, store lookups, parse,
        /// traces, statement building, then streaming. Every failure before streaming either raises
        /// an error or throws before any result set starts.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "QueryRun")]
        public static void StoredProcedure(string clientVersion, string aqlStatement, int auditDatabaseId, bool isAuditRoleQuery)
        {
            // Check client version...
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Does the user have permission to execute this command?
            AccessRight accessRight = new AccessRight("context connection=true");

            // An empty errText means the permission check passed.
            string errText = string.Empty;

            // Audit role queries need CanManageAuditRole, and all other queries need
            // CanPerformAudit.
            if (isAuditRoleQuery)
            {
                if (!accessRight.CanManageAuditRole)
                {
                    errText = "You cannot execute QueryRun stored procedure because you have no permission to run Audit Role query.";
                }
            }
            else
            {
                if (!accessRight.CanPerformAudit)
                {
                    errText = "You cannot execute QueryRun stored procedure because you have no permission to run query.";
                }
            }

            if (!string.IsNullOrEmpty(errText))
            {
                // State 127 marks a permission failure. The procedure returns normally after
                // sending the error, and errText goes into the literal without quote escaping, so
                // a message used here must not contain a single quote.
                byte resultCode = 127;

                string raiseError = String.Format("RAISERROR('{0}',16,{1})", errText, resultCode);
                using (SqlCommand command = SqlHelper.CreateCommand(raiseError))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }

                return;
            }

            //
            // Get the Audit Store Database information
            //
            var auditStoreDatabaseGetById = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(
                "context connection=true", new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            // Unlike Execute, the message here omits the id. The failure is written to the trace
            // before the exception is thrown.
            if (auditStoreDatabaseGetById.Count <= 0)
            {
                string message = "Failed to get Audit Store Database information from Audit Server.";

                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    SqlTrace.Trace(connection, "AuditStoreDatabaseGetByIdV1 error : {0}", message);
                }

                throw new Exception(message);
            }

            // Each trace opens its own short-lived context connection, which closes before the
            // next step runs.
            int auditStoreId = auditStoreDatabaseGetById.AuditStoreId;
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                SqlTrace.Trace(connection, "Audit Store ID = {0}", auditStoreId);
            }

            // 
            // Get the Audit Store information
            //
            var auditStoreGetById = AuditStoreGetByIdV3.ExecuteNonQuery(
                "context connection=true", new AuditStoreGetByIdV3.Input(auditStoreId));

            if (auditStoreGetById.Count <= 0)
            {
                // not found?
                string message = "Failed to get Audit Store information from Audit Server.";

                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    SqlTrace.Trace(connection, "AuditStoreGetById error : {0}", message);
                }

                throw new Exception(message);
            }

            string auditStoreName = auditStoreGetById.Name;
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                SqlTrace.Trace(connection, "Audit Store name = {0}", auditStoreName);
            }
            
            // Parse query
            AqlCommand aqlQuery = AqlCommand.Parse(aqlStatement, auditStoreId, auditStoreName, auditDatabaseId);

            // ORIGINAL_LOGIN() returns the login that first opened the session, even under
            // impersonation, so the trace names the real caller.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection,
                                                                    "SELECT ORIGINAL_LOGIN()"))
                {
                    string userName = command.ExecuteScalar() as string;

                    SqlTrace.Trace(connection, "Executed by = {0}", userName);

                    SqlTrace.Trace(connection, "AQL query = {0}", aqlStatement);
                }
            }

            // Stays null for ordinary queries. Only audit role queries pass a group filter to the
            // targets' GetSqlStatement.
            string groupCriteriaWhereClause = null;

            if (isAuditRoleQuery)
            {
                groupCriteriaWhereClause = GetGroupCriteriaWhereClause(aqlStatement);
            }

            // Cache select statement
            Dictionary<TargetType, string> selectStatements = new Dictionary<TargetType, string>();
            // Every target's SQL is built and traced before any results are sent, so a failure
            // here happens before the result set starts.
            foreach (TargetType target in aqlQuery.TargetTypes)
            {
                string stat = target.GetSqlStatement(groupCriteriaWhereClause);

                // Cache sql statement.
                selectStatements[target] = stat;

                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    SqlTrace.Trace(connection, "=== " + target.Name + " ===");
                    SqlTrace.Trace(connection, stat);
                }
            }

            // Create data record stream
            Dictionary<Enum, int> ordinals;
            // One record serves all targets, and its ordinals feed GetRecordToReaderOrdinalMap for
            // each target.
            SqlDataRecord record = CreateDataRecord(aqlQuery, out ordinals);

            // Holds the keys of published non-group rows. It is shared across all targets, so a
            // key returned by two targets is sent only once, by the first. 1024 is only the
            // starting capacity.
            Dictionary<string, object> ticketMap = new Dictionary<string, object>(1024);

            // Tells the finally block whether an exception is leaving the method, so it does not
            // end a result set while an error is propagating.
            bool rethrown = false;

            // Open connection to the database machine.
            using (SqlConnection connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionString(
                auditStoreDatabaseGetById.Server,
                auditStoreDatabaseGetById.Database,
                auditStoreDatabaseGetById.AdditionalConnectionParameters,
                true)))  // create new always
            {
                try
                {
                    connection.Open();

                    // Setup context pipe for output stream
                    SqlContext.Pipe.SendResultsStart(record);

                    // Targets run one after another on the same connection, each reader closing
                    // before the next command starts. Their rows all land in the single result set
                    // started above.
                    foreach (TargetType target in aqlQuery.TargetTypes)
                    {
                        Dictionary<int, int> record2ReaderOrdinal = GetRecordToReaderOrdinalMap(ordinals, target);

                        Dictionary<int, Enum> ordinal2ColumnMap = GetOrdinalToColumnMap(target);

                        // Check whether we need to perform aggregation or grouping.
                        // As there is only one grouping query currently, we only need special handling for it.
                        OutputFactory factory = (target.GroupFactories.Count > 0 ? target.GroupFactories[0] : target);

                        // Decides below whether rows skip de-duplication.
                        bool hasGroupFactory = factory is GroupFactory;

                        using (SqlCommand command = SqlHelper.CreateCommand(connection, selectStatements[target]))
                        {
                            // get data from database
                            SqlDataReader reader = command.ExecuteReader();

                            try
                            {
                                // Each row is parsed only to get its key. The values actually sent
                                // come straight from the reader.
                                while (reader.Read())
                                {
                                    // Columns are read by SelectedColumns position, and NULLs are
                                    // left out before the factory sees the row.
                                    Output read = Output.CreateInstance(ordinal2ColumnMap, reader);
                                    Zalmevik.DirectAudit.GatewayDatabase.Query.Output map = factory.Parse(read);

                                    bool shouldPublishToOutput = false;

                                    if (hasGroupFactory)
                                    {  // we always publish data records for group-by query.
                                        // Group-by rows are sent even when keys repeat, and they
                                        // are never added to ticketMap.
                                        shouldPublishToOutput = true;
                                    }
                                    else if (!ticketMap.ContainsKey(map.Key))
                                    {
                                        // Only key presence matters here, so the stored value is
                                        // null.
                                        ticketMap.Add(map.Key, null);

                                        shouldPublishToOutput = true;
                                    }

                                    if (shouldPublishToOutput)
                                    {
                                        // Copies from the live reader rather than from read or
                                        // map, so factory parsing does not change what is sent.
                                        PublishDataRecord(record2ReaderOrdinal, target.Key, reader, record);

                                        SqlContext.Pipe.SendResultsRow(record);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Cancels the command before the finally block closes the reader,
                                // so Close does not first read through the remaining rows of the
                                // failed query.
                                command.Cancel();

                                throw;
                            }
                            finally
                            {
                                reader.Close();
                            }
                        }
                    }  // foreach (TargetType target in aqlQuery.TargetTypes)
                }
                catch (SqlException sqlException)
                {
                    // Check whether we are sending the result now...
                    if (SqlContext.Pipe.IsSendingResults)
                    {
                        // Once the pipe is sending a result set, ExecuteAndSend cannot be used, so
                        // the error is rethrown instead of raised as a message.
                        rethrown = true;
                        throw;
                    }
                    else
                    {
                        // Return error as text messages, if the operation is not canceled.
                        RaiseError(ErrorState.EmbeddedError,
                                   string.Format("{0} - {1}", sqlException.Number, sqlException.Message));
                    }
                }
                catch (Exception)
                {
                    // Any non-SQL exception propagates unchanged, and the flag keeps
                    // SendResultsEnd from running.
                    rethrown = true;
                    throw;
                }
                finally
                {
                    // Close connection.
                    if (connection != null)
                    {
                        // Closes before the result set is ended. The using block disposes it again
                        // afterwards, which is harmless.
                        connection.Close();
                    }

                    // End result output.
                    if (SqlContext.Pipe.IsSendingResults && !rethrown)
                    {
                        // Runs only after every target finished without an exception, because
                        // every other path either never started results or is rethrowing.
                        SqlContext.Pipe.SendResultsEnd();
                    }
                }
            }
        }
    }
}
