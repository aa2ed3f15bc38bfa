using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Retrieves a list of direct authorize roles for currently saved audit data.
    /// </summary>
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class GetDirectAuthorizeRole
    {
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        #region Stored procedure

        /// <summary>
        /// Stored procecdure to get direct authorize role given an audit store database.
        /// </summary>
        /// <param name="clientVersion">The version number of the client that is calling this stored procedure.</param>
        /// <param name="auditStoreId">The audit store id.</param>
        /// <param name="auditDatabaseId">The audit store database id.</param>
        [SqlProcedure(Name = "GetDirectAuthorizeRole")]
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, int auditStoreId, int auditDatabaseId)
        {
            var accessRight = new AccessRight("context connection=true");

            // Create sql statement.
            var sql = SqlHelper.Build("SELECT", "DISTINCT", AuditTrailEventParameterValues.TextValue, "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                "INNER JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE", AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND", AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY),
                "AND", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter,
                "AND", AuditParameter.Name, "=", "N'Role'");

            // If any exception is thrown, shut down the connection.
            SqlConnection connection = null;
            // Set to true on paths that rethrow, telling the finally block not to end the result
            // set.
            var success = false;

            // The record layout is built once and reused for every row; SetValues overwrites it
            // before each send.
            var record = CreateDataRecord();
            try
            {
                // The query runs against the audit store database picked by auditDatabaseId, not
                // against the context connection; auditStoreId is never used here.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                // The result set is announced only after the store database connection opens, so a
                // failed open still reaches the RAISERROR path with the pipe idle.
                SqlContext.Pipe.SendResultsStart(record);

                using (var cmd = SqlHelper.CreateCommand(connection, sql))
                {
                    var reader = cmd.ExecuteReader();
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
                        // Cancelling before the reader is closed stops the server from draining
                        // the remaining rows, which Close would otherwise wait for.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException e)
            {
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // if it is tds error, don't modify the error state
                    success = true;
                    // While rows are being streamed the client already holds the real TDS error,
                    // so the pipe is left open as is and the exception is rethrown unchanged.
                    throw;
                }

                // Reached only when the failure came before SendResultsStart, so a RAISERROR with
                // severity 16 carries the SQL error number and message back to the caller instead.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
            }
            catch (Exception)
            {
                // Non-SQL exceptions also skip SendResultsEnd and propagate as they are.
                success = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
                // success is set on every rethrow path, so SendResultsEnd runs only after a normal
                // finish or after the RAISERROR path; a result set that is still open would
                // otherwise leave the pipe in sending mode.
                if (SqlContext.Pipe.IsSendingResults && !success)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// This is the error handle function. It uses "RAISEERROR" to raise error.
        /// </summary>
        /// <param name="error">The error type.</param>
        /// <param name="msg">The error description.</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The error state goes through byte first, so only the low eight bits of the enum
            // value reach RAISERROR's state argument.
            var errorString = ((int)(byte)error).ToString();
            // Single quotes are doubled so that the message stays one T-SQL string literal, e.g.
            // it's becomes 'it''s'.
            var msgString = string.Format("'{0}'", msg.Replace("'", "''"));
            var sql = SqlHelper.Build("RAISERROR (", msgString, ",16,", errorString, ")");

            using (var cmd = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Create a new data record.
        /// </summary>
        /// <returns>Return a new data record.</returns>
        private static SqlDataRecord CreateDataRecord()
        {
            var metaDatas = new List<SqlMetaData>();
            var columns = GetColumns();
            foreach (var column in columns)
            {
                // Each column is an enum member; its ColumnAttribute sits on the matching static
                // field, looked up by the member name.
                var field = column.GetType().GetField(column.ToString());
                var attribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;

                // Columns without a ColumnAttribute add no field to the record, so the record can
                // have fewer fields than GetColumns returns.
                if (attribute == null)
                {
                    continue;
                }

                // For decimals MaxLength is used as the precision with scale 0, and a decimal
                // column without MaxLength is left out of the record entirely.
                if (attribute.Type == SqlDbType.Decimal)
                {
                    // Decimal data type needs precision value as input.
                    if (attribute.MaxLength.HasValue)
                    {
                        metaDatas.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type,
                            (byte)attribute.MaxLength.Value, 0));
                    }
                }
                else
                {
                    metaDatas.Add(
                        attribute.MaxLength.HasValue
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type,
                                attribute.MaxLength.Value)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type));
                }
            }

            var record = new SqlDataRecord(metaDatas.ToArray());

            return record;
        }

        /// <summary>
        /// Call this funciton to publish data record to hosting basic service.
        /// </summary>
        /// <param name="reader">The reader which contains the data describing the audit data.</param>
        /// <param name="record">The record which is used to describe results.</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Values are copied by ordinal, which relies on the SELECT list having the same order
            // as the record fields and at least as many columns.
            var fieldCount = record.FieldCount;
            var objs = new object[fieldCount];
            for (var i = 0; i < fieldCount; i++)
            {
                objs[i] = reader[i];
            }
            record.SetValues(objs);
        }

        #endregion

        /// <summary>
        /// Gets a list of columns that should be returned from the stored procedure.
        /// </summary>
        private static Enum[] GetColumns()
        {
            return new Enum[] { AuditTrailEventParameterValues.TextValue };
        }

        /// <summary>
        /// Parses the results from a reader.
        /// </summary>
        private static QueryRun.Output GetOutputFromResult(SqlDataReader reader)
        {
            var output = new QueryRun.Output();

            // Get columns
            var fieldCount = reader.FieldCount;
            var values = new object[fieldCount];
            reader.GetValues(values);

            // Set values
            for (var i = 0; i < fieldCount; i++)
            {
                // NULL values are skipped, so a NULL role gives an output with TextValue never
                // set.
                if (values[i] is DBNull)
                {
                    continue;
                }
                // Every non-null field is written to the same TextValue key, so with several
                // fields only the last one would remain.
                output.SetValue(AuditTrailEventParameterValues.TextValue, values[i]);
            }

            return output;
        }

        /// <summary>
        /// SQL CLR command that can be used for database-to-database operations directly.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="input">Contains the inputs for this command.</param>
        /// <returns>The set of outputs.</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Check the audit store database id in the store.
            var auditStoreDatabaseId = input.AuditDatabaseId;

            // The database id is checked first because the store id used next comes from this
            // lookup rather than from the input.
            var outputAuditStoreDatabase = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>
                .ExecuteNonQuery(connectionString,
                    new AuditStoreDatabaseGetByIdV1.Input(auditStoreDatabaseId));

            // A count of zero means the id is unknown to the audit server; the error is thrown
            // before any role query runs.
            if (outputAuditStoreDatabase.Count <= 0)
            {
                var errorString =
                    string.Format(
                        "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                        auditStoreDatabaseId);
                throw new Exception(errorString);
            }

            // Check the audit store id in the store.
            var outputAuditStore = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
                .ExecuteNonQuery(connectionString,
                    new AuditStoreGetByIdV3.Input(outputAuditStoreDatabase.AuditStoreId));

            // The store row also has to exist, even though only its count is checked.
            if (outputAuditStore.Count <= 0)
            {
                var errorString =
                    string.Format(
                        "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                        outputAuditStoreDatabase.AuditStoreId);
                throw new Exception(errorString);
            }

            var auditStoreId = outputAuditStoreDatabase.AuditStoreId;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = SqlHelper.CreateCommand(connection, "GetDirectAuthorizeRole", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // AddWithValue infers the SQL type from the int value; the parameter names
                    // have to match the procedure's parameters, which are matched
                    // case-insensitively under the usual collations.
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    // Because this method is an iterator, the checks and the connection only run
                    // once enumeration starts, and the connection stays open until the caller
                    // finishes or disposes the enumerator.
                    var reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            var result = GetOutputFromResult(reader);
                            yield return result;
                        }
                    }
                    finally
                    {
                        // Closing in finally means an enumerator disposed early still releases the
                        // reader before the command and connection are disposed.
                        reader.Close();
                    }
                }
            }
        }

        #region Public
        /// <summary>
        /// Defines the inputs.
        /// </summary>
        public struct Input
        {
            public int AuditDatabaseId;

            public Input(int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        #endregion
    }
}
