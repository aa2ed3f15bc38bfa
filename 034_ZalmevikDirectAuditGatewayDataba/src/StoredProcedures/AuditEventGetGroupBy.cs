/*
 * Returns one row per distinct machine name or username among the audit events the caller may
 * read, and offers a client-side call that runs it and yields the rows. The SQL CLR procedure
 * checks the client version and the caller's read right, builds a grouped join across the event
 * tables, runs it against the audit store database, and streams each row back through
 * SqlContext.Pipe. GetColumns picks the single grouped column from the groupBy string. The query,
 * the record shape and the ordinal map used by Execute all come from that choice, so they stay in
 * step.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Security.Principal;
    using Output = QueryRun.Output;
    using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;


    [
        ContainsStoredProcedure
    ]
    public class AuditEventGetGroupBy
    {
        [
            SqlProcedure(Name = "AuditEventGetGroupBy"),
            StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")
        ]
        public static void StoredProcedure(string clientVersion, string groupBy, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The context connection is the calling session's own connection, so the permission
            // lookups run inside the caller's gateway database session.
            AccessRight right = new AccessRight("context connection=true");
            if (!right.HasAuditEventPermission(auditDatabaseId, AuditTrailRight.Read))
            {
                // 127 goes into the RAISERROR state argument. Severity 16 reaches an ADO.NET
                // client as a SqlException, and no result set is started before the method
                // returns.
                const byte SEVERE_ERROR = 127;
                string sqlText = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", SEVERE_ERROR);
                using (SqlCommand command = SqlHelper.CreateCommand(sqlText))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                return;
            }

            // GetColumns always returns exactly one column, so element 0 is both the selected and
            // the grouped column.
            Enum[] columns = GetColumns(groupBy);
            string groupByColumn = columns[0].ToString();

            string whereWin = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string whereUnix = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The Windows and Unix trail filters are ORed so events from either kind of readable
            // trail qualify. The outer parentheses keep the OR self-contained in the WHERE.
            string whereClasuse = "(" + whereWin + "OR" + whereUnix + ")";
            // The joins go from event to base event by Id, then to category by CategoryID, then to
            // event group by category and event ID together. Selecting only the GROUP BY column
            // yields one row per distinct value.
            string selectSQL = SqlHelper.Build("SELECT", groupByColumn,
                "FROM", typeof(AuditTrailEvent), "WITH (NOLOCK)",
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(BaseAuditEventGroup),
                "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
                "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                "WHERE", whereClasuse, "GROUP BY", groupByColumn);

            SqlConnection auditConnection = null;
            bool exceptionHappend = false;
            // The record metadata is built from the same groupBy, so its single field matches the
            // selected column.
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                // The audit data lives in a separate database found by its ID, so a normal
                // connection is opened instead of the context connection.
                auditConnection = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                auditConnection.Open();

                SqlTrace.Trace(auditConnection, "AuditEventGetGroupBy sql = {0}", selectSQL);

                // From here IsSendingResults is true, which the catch blocks and finally rely on.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand selectCommand = SqlHelper.CreateCommand(auditConnection, selectSQL))
                {
                    SqlDataReader reader = selectCommand.ExecuteReader();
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
                        // Cancelling stops the server from producing rows, so closing the reader
                        // doesn't have to drain the rest of the result.
                        selectCommand.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException exc)
            {
                // The pipe can't execute a RAISERROR while a result set is open, so the error is
                // rethrown instead. The flag stops finally from ending the result set.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    exceptionHappend = true;
                    throw;
                }
                // The exception is turned into a RAISERROR for the caller and swallowed, so the
                // procedure returns normally.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", exc.Number, exc.Message));
            }
            catch (Exception)
            {
                exceptionHappend = true;
                throw;
            }
            finally
            {
                if (auditConnection != null)
                {
                    auditConnection.Close();
                }

                // The result set is closed only when no exception escaped after it was started.
                if (SqlContext.Pipe.IsSendingResults && !exceptionHappend)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Raise error
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The ErrorState value becomes the RAISERROR state argument, and severity is fixed at
            // 16.
            string errorNumber = ((byte)error).ToString();
            // Quotes are doubled to form a valid T-SQL literal, for example can't becomes
            // 'can''t'.
            string errorMsg = string.Format("'{0}'", msg.Replace("'", "''"));

            string sqlText = SqlHelper.Build("RAISERROR (", errorMsg, ",16,", errorNumber, ")");

            using (SqlCommand command = SqlHelper.CreateCommand(sqlText))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Each field's type and size come from the ColumnAttribute on the enum member. For
        /// Decimal, MaxLength is used as the precision with scale 0. A column without the attribute
        /// gets no field.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> list = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);
            foreach (Enum column in columns)
            {
                FieldInfo field = column.GetType().GetField(column.ToString());
                ColumnAttribute attribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attribute != null)
                {
                    if (attribute.Type == SqlDbType.Decimal)
                    {
                        list.Add(new SqlMetaData(SqlHelper.Build(column).Trim(),
                                                 attribute.Type, (byte)attribute.MaxLength.Value, 0));
                    }
                    else
                    {
                        if (attribute.MaxLength.HasValue)
                        {
                            list.Add(new SqlMetaData(SqlHelper.Build(column).Trim(),
                                                     attribute.Type, attribute.MaxLength.Value));
                        }
                        else
                        {
                            list.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type));
                        }
                    }
                }
            }

            var record = new SqlDataRecord(list.ToArray());

            return record;
        }

        /// <summary>
        /// Values are copied by ordinal for the record's FieldCount, so this relies on the SELECT
        /// listing columns in the same order as the metadata.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int rowCount = record.FieldCount;
            object[] newValues = new object[rowCount];
            for (int i = 0; i < rowCount; i++)
            {
                newValues[i] = reader[i];
            }
            record.SetValues(newValues);
        }

        private static Enum[] GetColumns(string groupBy)
        {
            Enum[] columns;
            // The comparison is exact and case-sensitive. "Machine" groups by machine, while
            // "machine", null or any other string falls back to Username.
            if (AuditTrailEvent.Machine.ToString() == groupBy)
            {
                columns = new Enum[] { AuditTrailEvent.Machine };
            }
            else
            {
                columns = new Enum[] { AuditTrailEvent.Username };
            }
            return columns;
        }

        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            var map = new Dictionary<int, Enum>();
            var columns = GetColumns(groupBy);
            // Ordinal i maps to the i-th grouped column. With the single column this is just 0
            // mapped to Machine or Username.
            for (int count = columns.Length, i = 0; i < count; i++)
            {
                map[i] = columns[i];
            }
            return map;
        }

        #endregion

        /// <summary>
        /// As an iterator, this opens the connection only when enumeration starts. The connection,
        /// command and reader are released when enumeration finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<Output> Execute(string connectionString, Input input)
        {
            int auditDatabaseId = input.AuditDatabaseId;
            var ordinal2Column = GetOrdinalToColumnMap(input.GroupBy);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(
                    connection, "AuditEventGetGroupBy", true))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    // input parameter(s)
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    // execute command
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Rows for which no output is created come back as null and are
                            // skipped, not yielded.
                            var outputParameters = Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            if (null != outputParameters)
                            {
                                yield return outputParameters;
                            }
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Carries the groupBy string and audit database ID that Execute passes as procedure
        /// parameters and uses to build the ordinal map.
        /// </summary>
        public struct Input
        {
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(string groupBy, int auditDatabaseId)
            {
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }
    }
}
