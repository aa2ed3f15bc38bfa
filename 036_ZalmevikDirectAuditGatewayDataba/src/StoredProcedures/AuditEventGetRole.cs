using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Return all different Role for this data base
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditEventGetRole
    {
        /// <summary>
        /// This struct must match the input parameters exactly
        /// </summary>
        public struct Input
        {
            public Int32 AuditDatabaseId;

            public Input(Int32 auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// This function runs the stored proc and returns results directly
        /// </summary>
        [SqlProcedure(Name = "AuditEventGetRole")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Int32 auditDatabaseId)
        {
            // Check to make sure version is valid (will throw if not valid)
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight accessRight = new AccessRight("context connection=true");
            // Raising the error through the pipe does not return, so the procedure returns right
            // after it; the client sees this severity 16 error and no rows.
            if (!accessRight.CanPerformAudit && !accessRight.CanManageAuditRole)
            {
                const byte c_accessDeniedErrorCode = 127;
                string sql = string.Format(
                    "RAISERROR('{0}',16,{1})",
                    "Access denied.",
                    c_accessDeniedErrorCode);
                using (var command = SqlHelper.CreateCommand(sql))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                return;
            }

            string whereClauseWindows = accessRight.GetAuditTrailsWhereClause(
                auditDatabaseId,
                AuditTrailRight.Read,
                typeof(WindowsAudit),
                true);
            string whereClauseUnix = accessRight.GetAuditTrailsWhereClause(
                auditDatabaseId,
                AuditTrailRight.Read,
                typeof(UnixAudit),
                true);
            // Both audit types' read filters are ORed and wrapped in parentheses so that the AND
            // conditions after WHERE apply to the whole access filter, not only to the Unix half.
            string whereClause = "(" + whereClauseWindows + "OR" + whereClauseUnix + ")";

            string strSql = SqlHelper.Build(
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
                whereClause,
                "AND",
                AuditTrailEventParameterValues.ParameterPosition,
                "=",
                AuditParameter.Parameter,
                "AND (",
                AuditParameter.Name,
                "=",
                "N'Role'",
                "OR ",
                AuditParameter.Name,
                "=",
                "N'NetworkRoles')");

            SqlConnection cnn = null;
            bool errorSent = false;
            //
            // prepare record to publish it one column at a time
            //
            SqlDataRecord record = CreateDataRecord();
            try
            {
                //
                // execute the query as usual 
                //
                cnn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                cnn.Open();
                SqlTrace.Trace(cnn, "strSql = {0}", new object[] { strSql });

                // The result set is started only after the connection opens, so a failure to
                // connect reaches the RaiseError path rather than the rethrow path.
                SqlContext.Pipe.SendResultsStart(record);
                using (var command = SqlHelper.CreateCommand(cnn, strSql))
                {
                    // Execute the reader and publish results one row at a time
                    //
                    SqlDataReader reader = command.ExecuteReader();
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
                        // Cancelling the command before the reader is closed stops the server from
                        // draining the remaining rows during Close.
                        command.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }

            }
            catch (SqlException sqlEx)
            {
                //
                // if the buffer is full, we must close this connection.
                //
                if (SqlContext.Pipe.IsSendingResults)
                {
                    errorSent = true;
                    throw;
                }

                // Before any results were started, the SQL error number and message are sent back
                // as a RAISERROR so the client gets the real cause instead of a dropped
                // connection.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}",
                    sqlEx.Number,
                    sqlEx.Message));
            }
            catch (Exception)
            {
                errorSent = true;
                throw;
            }
            finally
            {
                if (cnn != null)
                {
                    cnn.Close();
                }

                // SendResultsEnd runs only on the success path or after a handled SQL error,
                // because ending a result set after a rethrown exception would fail again.
                if (SqlContext.Pipe.IsSendingResults && !errorSent)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// This function will raise an error from an SQLCLR stored procedure.  We should only get
        /// here if we encounter some type of unrecoverable error where we want to report the error
        /// to the client.  Throwing an exception will simply close the connection and send back
        /// an error to the client about connectivity issues.
        /// </summary>
        /// <param name="error">raise error state</param>
        /// <param name="msg">message to show</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The enum is narrowed to a byte because RAISERROR state is limited to 0-255.
            Int32 state = (byte)error;
            string stateString = state.ToString();
            // Single quotes are doubled so the message stays one T-SQL string literal; for
            // example, it's becomes 'it''s'.
            string msgString = string.Format("'{0}'", msg.Replace("'", "''"));

            string errorSql = SqlHelper.Build(
                "RAISERROR (",
                msgString,
                ",16,",
                stateString,
                ")");

            using (SqlCommand command = SqlHelper.CreateCommand(errorSql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Create a data record from the column attribute publication metadata
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> metaDataRecords = new List<SqlMetaData>();
            Enum[] columns = GetColumns();
            foreach (var column in columns)
            {
                FieldInfo fi = column.GetType().GetField(column.ToString());
                ColumnAttribute colAttribute = System.Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;
                if (colAttribute != null)
                {
                    // some data types like decimal does need explicit precision. 
                    if (colAttribute.Type == SqlDbType.Decimal)
                    {
                        if (colAttribute.MaxLength != null)
                        {
                            metaDataRecords.Add(new SqlMetaData(SqlHelper.Build(column).Trim(),
                                colAttribute.Type,
                                (byte)colAttribute.MaxLength.Value,
                                0));
                        }
                        continue;
                    }

                    // remember that SQLClr needs the max length in characters instead of bytes. 
                    // like sysname needs 128
                    SqlMetaData metaData = colAttribute.MaxLength != null
                        ? new SqlMetaData(SqlHelper.Build(column).Trim(), colAttribute.Type, colAttribute.MaxLength.Value)
                        : new SqlMetaData(SqlHelper.Build(column).Trim(), colAttribute.Type);
                    metaDataRecords.Add(metaData);
                }
            }

            return new SqlDataRecord(metaDataRecords.ToArray());
        }

        /// <summary>
        /// Publish this current row to the client in a DataRecord
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Only the record's column count is copied, so the query's select list must begin with
            // the columns from GetColumns, in the same order.
            Int32 cols = record.FieldCount;
            Object[] values = new Object[cols];
            for (Int32 i = 0; i < cols; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        #region Stored Procedure Implementation Generation
        /// <summary>
        /// This function returns the columns that are required for the stored procedure to return,
        /// based on the sql query
        /// </summary>
        private static Enum[] GetColumns()
        {
            // This list must match the SELECT list in StoredProcedure exactly, because
            // CreateDataRecord builds the result metadata from it.
            Enum[] columns = new Enum[] 
            {
                AuditTrailEventParameterValues.TextValue,
            };

            return columns;
        }

        /// <summary>
        /// This mapping converts ordinals from the query output to the role text column
        /// </summary>
        private static QueryRun.Output GetOutputFromResult(
            SqlDataReader reader)
        {
            QueryRun.Output output = new QueryRun.Output();

            Int32 cols = reader.FieldCount;
            Object[] values = new Object[cols];
            reader.GetValues(values);

            // Every non-null column is written to the same TextValue key, so if there were several
            // columns the last non-null one would win; a NULL role leaves the output unset.
            for (Int32 i = 0; i < cols; i++)
            {
                // take care of NULL values
                if (!(values[i] is DBNull))
                {
                    output.SetValue(AuditTrailEventParameterValues.TextValue, values[i]);
                }
            }
            return output;
        }

        /// <summary>
        /// This function runs the stored proc as an IEnumerable
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
            String connectionString,
            Input input)
        {
            Int32 auditDatabaseId = input.AuditDatabaseId;
            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabase =
                Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                    connectionString,
                    new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // Before calling the procedure, check that both the audit store database and its audit
            // store exist, so an unknown id fails with a clear message.
            if (auditStoreDatabase.Count <= 0)
            {
                throw new Exception(string.Format(
                    "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    auditDatabaseId));
            }

            if (Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                    connectionString,
                    new AuditStoreGetByIdV3.Input(auditStoreDatabase.AuditStoreId)).Count <= 0)
            {
                throw new Exception(string.Format(
                    "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    auditStoreDatabase.AuditStoreId));
            }

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(
                    connection,
                    "AuditEventGetRole",
                    true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // clientVersion is not added, so this call depends on the server-side
                    // procedure's parameter definition to handle it.
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);


                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Because this is an iterator, the connection stays open until the
                            // caller finishes or disposes the enumeration, and nothing runs until
                            // the first MoveNext.
                            yield return GetOutputFromResult(reader);
                        }
                        reader.Close();
                    }
                }
            }
        }
        #endregion
    }
}
