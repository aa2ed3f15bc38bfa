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
    /// Return the distinct machines or user names of the audit events for this data base
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditEventGetGroupBy
    {
        /// <summary>
        /// This struct must match the input parameters exactly
        /// </summary>
        public struct Input
        {
            public string GroupBy;
            public Int32 AuditDatabaseId;

            public Input(string groupBy, Int32 auditDatabaseId)
            {
                this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// This function runs the stored proc and returns results directly
        /// </summary>
        [SqlProcedure(Name = "AuditEventGetGroupBy")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string groupBy,
            Int32 auditDatabaseId)
        {
            // Check to make sure version is valid (will throw if not valid)
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight accessRight = new AccessRight("context connection=true");
            // After the access-denied error is sent, the procedure returns without running the
            // query below.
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

            // groupBy is never placed into the SQL text; it only picks one of two known column
            // names, so any other input becomes Username.
            Enum[] columns = GetColumns(groupBy);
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
            // Both filters are ORed inside parentheses so the filter stays a single condition
            // within the WHERE clause.
            string whereClause = "(" + whereClauseWindows + "OR" + whereClauseUnix + ")";

            // Only columns[0] is selected, and the query groups by the same expression; GROUP BY
            // gives distinct values, and NOLOCK allows uncommitted rows to appear.
            string strSql = string.Format(
                " SELECT  {0}  FROM  [AuditTrailEvent]  WITH (NOLOCK)  INNER JOIN  [BaseAuditTrailEvent]  ON  [AuditTrailEvent].[Id]  =  [BaseAuditTrailEvent].[Id]  INNER JOIN  [AuditTrailCategory]  ON  [AuditTrailCategory].[UniqueID]  =  [BaseAuditTrailEvent].[CategoryID]  INNER JOIN  [BaseAuditEventGroup]  ON (  [BaseAuditEventGroup].[Category]  =  [AuditTrailCategory].[Category]  AND  [BaseAuditEventGroup].[EventID]  =  [BaseAuditTrailEvent].[EventID]  )  WHERE  {1}  GROUP BY  {0} ",
                SqlHelper.Build(columns[0]), //only return one column since it is group by 
                whereClause);

            SqlConnection cnn = null;
            bool errorSent = false;

            // prepare record to publish it one column at a time
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {

                //
                // execute the query as usual 
                //       
                cnn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                cnn.Open();
                SqlTrace.Trace(cnn, "AuditEventGetGroupBy sql = {0}", new object[] { strSql });
                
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
                        // Cancelling before Close keeps the reader from reading through the rows
                        // that are left.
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

                // The SQL error is reported through RAISERROR only when no result set has been
                // started yet.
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

                // The result set is ended only when no exception is being rethrown.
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
            Int32 state = (byte)error;
            string stateString = state.ToString();
            // Doubling single quotes keeps the message a valid T-SQL literal.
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

        #region Stored procedure implementaion generation

        /// <summary>
        /// Create a data record from the column attribute publication metadata
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaDataRecords = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);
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
                                (byte)0));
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
            Int32 cols = record.FieldCount;
            Object[] values = new Object[cols];
            for (Int32 i = 0; i < cols; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        /// <summary>
        /// This function returns the group by columns that are required for the stored procedure to return,
        /// based on the group by from the query
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            // We only can group by Machine or Username. If it is not Machine, then we think it is Username
            Enum[] columns;
            // The comparison is ordinal and case-sensitive, so "machine" in lower case falls
            // through to Username.
            if (AuditTrailEvent.Machine.ToString() == groupBy)
            {
                columns = new Enum[]
                {
                    AuditTrailEvent.Machine,
                };
            }
            else
            {
                columns = new Enum[]
                {
                    AuditTrailEvent.Username,
                };
            }

            return columns;
        }

        /// <summary>
        /// Create a mapping, given an ordinal, this mapping yields the appropriate table column that 
        /// corresponds to that ordinal
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            // Ordinal 0 maps to the one group-by column, which matches the single column the
            // procedure returns.
            Dictionary<int, Enum> ordinalMap = new Dictionary<int, Enum>();

            // group by query alwayss return one column.
            Enum[] columns = GetColumns(groupBy);

            Int32 cols = columns.Length;

            for (Int32 i = 0; i < cols; i++)
            {
                ordinalMap[i] = columns[i];
            }
            return ordinalMap;
        }

        /// <summary>
        /// This function runs the stored proc as an IEnumerable
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
            String connectionString,
            Input input)
        {
            Dictionary<int, Enum> Columns;

            Columns = GetOrdinalToColumnMap(input.GroupBy);
          
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(
                    connection,
                    "AuditEventGetGroupBy",
                    true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The parameter is named @groupby, while the server method's argument is
                    // groupBy; SQL Server parameter names are case-insensitive under the usual
                    // collations.
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows are yielded lazily, so the connection stays open until the
                            // enumeration completes or is disposed.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(
                                Columns,
                                reader);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
