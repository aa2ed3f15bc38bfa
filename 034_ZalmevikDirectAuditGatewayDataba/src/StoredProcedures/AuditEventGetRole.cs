/*
 * Returns the distinct role texts recorded in the audit events the caller may read, either as the
 * SQL CLR procedure or through a client-side wrapper. Inside the server, StoredProcedure checks
 * the client version and the caller's read right. It then builds one query limited to the readable
 * Windows and Unix audit trails and runs it against the audit store database. Each row is streamed
 * back through SqlContext.Pipe using a single reused SqlDataRecord whose metadata CreateDataRecord
 * derives from GetColumns. On the client side, Execute first confirms that the audit database and
 * its audit store exist, then calls the deployed procedure by name and turns each row into a
 * QueryRun.Output.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Tables;
    using Query;
    using Common;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;



    /// <summary>
    /// This stored procedure does the following:
    /// 1. Returns a recordset containing all audit trail roles that the user can see and match the filter.
    /// </summary>
    [ContainsStoredProcedureAttribute]
    public class AuditEventGetRole
    {
        /// <summary>
        /// Input struct.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Primary key to get Audit Database from Audit Server
            /// </summary>
            public int AuditDatabaseId;
            public Input(int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        #region The Audit Event Get Role stored procedure

        /// <summary>
        /// This stored procedure returns the audit trail roles found in the audit events the user can read.
        /// </summary>
        /// <param name="clientVersion">The version (in %.%.% style) of the calling client.</param>
        /// <param name="auditDatabaseId">Primary key to get Audit Database from Audit Server.</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventGetRole")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The context connection is the caller's own session, so the permission checks below
            // are made for the calling user.
            AccessRight accRight = new AccessRight("context connection=true");
            // Without read permission the procedure sends an "Access denied." error at severity 16
            // and returns before any query is built or sent.
            if (!accRight.HasAuditEventPermission(auditDatabaseId, Common.WindowsIdentity.AuditTrailRight.Read))
            {
                byte eMsg = 127; //Error_Kind
                string strSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", eMsg);
                using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }
            // Each call returns a condition limiting rows to the trails the user can read, one for
            // Windows audit trails and one for Unix audit trails.
            string whereClause =  accRight.GetAuditTrailsWhereClause(auditDatabaseId, Common.WindowsIdentity.AuditTrailRight.Read,typeof(WindowsAudit),true);
            string UnixWhereclause =  accRight.GetAuditTrailsWhereClause(auditDatabaseId, Common.WindowsIdentity.AuditTrailRight.Read,typeof(UnixAudit),true);
            // The parentheses keep the two trail conditions together, so the AND conditions
            // appended after the filter apply to both alternatives.
            string filter = "(" + whereClause + "OR" + UnixWhereclause + ")";
            // The joins link each event instance to its parameter values and to the event's
            // parameter definitions. Matching ParameterPosition to Parameter where the name is
            // 'Role' selects only the value in the Role slot. DISTINCT returns each role text
            // once, and WITH (NOLOCK) reads the large event tables without taking shared locks.
            string sqlQuery = SqlHelper.Build(
                "SELECT",
                "DISTINCT",
                AuditTrailEventParameterValues.TextValue,
                "FROM",
                typeof(AuditTrailEvent),
                "WITH (NOLOCK)",
                "INNER JOIN",
                typeof(BaseAuditTrailEvent),
                "ON",
                AuditTrailEvent.Id,
                "=",
                BaseAuditTrailEvent.Id,
                "INNER JOIN",
                typeof(AuditTrailCategory),
                "ON",
                AuditTrailCategory.UniqueID,
                "=",
                BaseAuditTrailEvent.CategoryID,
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
                "INNER JOIN",
                typeof(AuditTrailEventParameterValues),
                "WITH (NOLOCK)",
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
                "WHERE",
                filter,
                "AND",
                AuditTrailEventParameterValues.ParameterPosition,
                "=",
                AuditParameter.Parameter,
                "AND",
                AuditParameter.Name,
                "=",
                "N'Role'"
                );

            SqlConnection conn = null;

            // Set just before an exception is rethrown, so the finally block leaves an open result
            // set to the failure instead of closing it normally.
            bool executingBeforeAddInfoMessage = false;
            // Built once and reused: every row overwrites its values before it is sent.
            SqlDataRecord record = CreateDataRecord();

            try
            {
                // The query runs on a separate connection to the audit store database that is
                // registered for this id, not on the context connection.
                conn = new SqlConnection(accRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();
                SqlTrace.Trace(conn, "strSql = {0}", sqlQuery);
                // The column metadata goes out before the query runs, so from here on
                // IsSendingResults is true even if the query fails at once.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, sqlQuery))
                {
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch
                    {
                        // Cancelling first means closing the reader in the finally block does not
                        // have to read through the remaining rows.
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
                // If the result set is already open, the SqlException is rethrown. Otherwise it is
                // reported as a RAISERROR carrying the error number and message, for example "208
                // - Invalid object name ...", and is not rethrown.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    executingBeforeAddInfoMessage = true;
                    throw;
                }
                else
                {
                    RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch
            {
                executingBeforeAddInfoMessage = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
                // Closes the result set only on a normal finish or on a reported SqlException.
                if (SqlContext.Pipe.IsSendingResults && !executingBeforeAddInfoMessage)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }


        /// <summary>
        /// Raises a custom error.
        /// </summary>
        /// <param name="error">The error to raise.</param>
        /// <param name="msg">The custom error message.</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The ErrorState value, cast to byte, becomes the RAISERROR state argument. Severity
            // is fixed at 16.
            string errorMessageLine = ((byte)error).ToString();
            // Doubling each single quote keeps the message a valid T-SQL literal. For example,
            // it's becomes 'it''s'.
            string errorMessage = string.Format("'{0}'", msg.Replace("'", "''"));
            string strSql = SqlHelper.Build("RAISERROR (", errorMessage, ",16,", errorMessageLine, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Set metadata for a data record, used by SqlContext.Pipe.
        /// </summary>
        /// <returns>The built data record.</returns>
        private static SqlDataRecord CreateDataRecord()
        {
            // One SqlMetaData entry is made for each GetColumns entry that has a ColumnAttribute.
            // Columns without the attribute are skipped, so the record could have fewer fields
            // than GetColumns lists.
            List<SqlMetaData> meta = new List<SqlMetaData>();
            Enum[] columns = GetColumns();
            foreach (Enum col in columns)
            {
                System.Reflection.FieldInfo fi = col.GetType().GetField(col.ToString());
                ColumnAttribute attr =
                    Attribute.GetCustomAttribute(
                    fi, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    // There is a special case for decimal, as we have to pass in the precision with INT.MaxValue
                    if (attr.Type == System.Data.SqlDbType.Decimal)
                    {
                        // For decimals, MaxLength is passed as the precision, cast to byte, with a
                        // scale of 0. Values above 255 would wrap in the cast.
                        meta.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type, (byte)attr.MaxLength.Value, 0));
                    }
                    else 
                    {
                        // Other types use the three-argument constructor when a maximum length is
                        // declared, and the two-argument one otherwise.
                        meta.Add(attr.MaxLength.HasValue
                        ? new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type, attr.MaxLength.Value)
                        : new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type));
                    }
                }
            }

            return new SqlDataRecord(meta.ToArray());
        }

        /// <summary>
        /// Publish data from a data reader into a data record, used by SqlContext.Pipe.
        /// </summary>
        /// <param name="reader">The data reader containing data.</param>
        /// <param name="record">The data record to fill.</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Copies by ordinal for as many fields as the record has, so the SELECT list must keep
            // the same column order as GetColumns.
            int fieldCount = record.FieldCount;
            object[] items = new object[fieldCount];

            for (int i = 0; i < fieldCount; ++i)
            {
                items[i] = reader[i];
            }

            record.SetValues(items);
        }

        /// <summary>
        /// Gets the data record columns.
        /// </summary>
        /// <returns>The columns.</returns>
        private static Enum[] GetColumns()
        {
            // Only TextValue is listed, matching the single column the query selects.
            Enum[] columns = {
                                 AuditTrailEventParameterValues.TextValue
                             };

            return columns;
        }

        /// <summary>
        /// Gets a data record.
        /// </summary>
        /// <param name="reader">The data reader to build from.</param>
        /// <returns>The data record.</returns>
        private static QueryRun.Output GetOutputFromResult(SqlDataReader reader)
        {
            QueryRun.Output record = new QueryRun.Output();
            int fieldCount = reader.FieldCount;
            object[] items = new object[fieldCount];
            // Each non-DBNull value is stored under TextValue. Because the procedure returns one
            // column, the output holds that role text. A DBNull value leaves the output without a
            // value.
            reader.GetValues(items);
            for (int i = 0; i < fieldCount; ++i)
            {
                if (!(items[i] is DBNull))
                {
                    record.SetValue(AuditTrailEventParameterValues.TextValue, items[i]);
                }
            }

            return record;
        }
        #endregion

        #region Run stored procedure

        /// <summary>
        /// Run the Audit Event Get Role stored procedure and return the roles it finds.
        /// </summary>
        /// <param name="connectionString">The connection string to the database to query from</param>
        /// <param name="input">The input (audit database id) for querying from the database</param>
        /// <returns>The enumeration of data read from the query</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString,Input input)
        {
            // Because this is an iterator, none of the lookups or the query below run until
            // enumeration begins.
            int databaseId = input.AuditDatabaseId;

            AuditStoreDatabaseGetById.Output auditDatabase = AuditStoreDatabaseGetById.ExecuteNonQuery(
                connectionString, new AuditStoreDatabaseGetById.Input(databaseId));
            // A count of zero means no audit database is registered for the id, so enumeration
            // fails before the procedure is called.
            if (auditDatabase.Count <= 0)
            {
                string errorMsg = string.Format(
                    "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    databaseId);
                throw new Exception(errorMsg);
            }
            // The audit database record supplies the id of its audit store, and that store must
            // also exist before the query runs.
            AuditStoreGetByIdV3.Output auditStore = AuditStoreGetByIdV3.ExecuteNonQuery(
                connectionString, new AuditStoreGetByIdV3.Input(auditDatabase.AuditStoreId));
            if (auditStore.Count <= 0)
            {
                string errorMsg = string.Format(
                    "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditDatabase.AuditStoreId);
                throw new Exception(errorMsg);
            }

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The procedure is called by name on the audit server connection, where the
                // deployed CLR procedure then runs the checks above for that session.
                using (SqlCommand command = SqlHelper.CreateCommand(
                    connection,
                    "AuditEventGetRole",
                    true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            QueryRun.Output output = GetOutputFromResult(reader);
                            if (output != null)
                            {
                                // Rows are yielded one at a time while the connection and reader
                                // stay open. Stopping enumeration early still closes the reader
                                // through the finally block.
                                yield return output;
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
        #endregion
    }
}
