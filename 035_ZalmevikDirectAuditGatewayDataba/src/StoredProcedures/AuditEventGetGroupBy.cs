/*
 * Streams each distinct value of one audit-event column, machine name or user name, from the
 * events the caller may read in an audit store database, back through the SQL CLR pipe, and offers
 * a client-side iterator that calls the same procedure. The procedure checks the client version
 * and access rights, picks the grouping column from the groupBy text, and joins the Windows and
 * Unix trail conditions into one WHERE clause. It then opens its own connection to the store and
 * relays each row into a reused record. GetColumns is the single source for the selected column,
 * the result-set metadata and the ordinal map, so the three stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class AuditEventGetGroupBy
    {
        [SqlProcedure(Name = "AuditEventGetGroupBy")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string groupBy, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);
            //
            // Add current user's credential
            //
            AccessRight AccessRight = new AccessRight("context connection=true");
            //Access denied
            if (!AccessRight.CanPerformAudit && !AccessRight.CanManageAuditRole)
            {
                // Callers with neither the audit right nor the audit-role management right get a
                // severity 16 RAISERROR with state 127, sent through the context pipe, and the
                // procedure returns without a result set.
                byte errorNumber = 127;
                string sqlRaiseErrorAccessDenied = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorNumber);
                using (SqlCommand checkCommandforAccessDenied = SqlHelper.CreateCommand(sqlRaiseErrorAccessDenied))
                {
                    SqlContext.Pipe.ExecuteAndSend(checkCommandforAccessDenied);
                }
                return;
            }
            //get groupby clause
            Enum[] enumColumns = GetColumns(groupBy);

            //Get access right query condition
            string whereOfTraitWindows = AccessRight.GetAuditTrailsWhereClause(auditDatabaseId, 
                                                                               AuditTrailRight.Read, 
                                                                               typeof(WindowsAudit), 
                                                                               true);
            // Both conditions ask for the Read right on the same audit database id, one for
            // Windows trails and one for Unix trails.
            string whereOfTraitUnix = AccessRight.GetAuditTrailsWhereClause(auditDatabaseId, 
                                                                            AuditTrailRight.Read, 
                                                                            typeof (UnixAudit), 
                                                                            true);
            
            // The two conditions are joined by OR inside one pair of parentheses, so an event
            // matches if either trail condition admits it.
            var traitClause = "(" + whereOfTraitWindows + "OR" + whereOfTraitUnix + ")";

            // The same column text fills {0} twice, so the selected column and the GROUP BY column
            // are identical and each distinct value comes back once; groupBy "Machine" gives one
            // row per machine name.
            string strSql = string.Format(" SELECT  {0}  FROM  [AuditTrailEvent]  WITH (NOLOCK) " +
                                          " INNER JOIN  [BaseAuditTrailEvent] " +
                                          " ON  [AuditTrailEvent].[Id]  =  [BaseAuditTrailEvent].[Id] " +
                                          " INNER JOIN  [AuditTrailCategory] " +
                                          " ON  [AuditTrailCategory].[UniqueID]  =  [BaseAuditTrailEvent].[CategoryID] " +
                                          " INNER JOIN  [BaseAuditEventGroup] " +
                                          " ON (  [BaseAuditEventGroup].[Category]  =  [AuditTrailCategory].[Category] " +
                                          " AND  [BaseAuditEventGroup].[EventID]  =  [BaseAuditTrailEvent].[EventID]  ) " +
                                          " WHERE  {1}  GROUP BY  {0} ", SqlHelper.Build(enumColumns[0]), traitClause);
            // don't use SqlContext.Pipe.ExecuteAndSend(cmd); it will send the error message to client even when we use try-catch block and BeginExecuteNonQuery/EndExecuteNonQuery api
            // use the indirect way instead.
            SqlConnection connRead = null;
            // Set when an exception is rethrown after results have started, so the finally block
            // does not call SendResultsEnd on a broken result set.
            bool bError = false;
            // Built before the try from the same groupBy, so its one column matches the query's
            // column and the record can be reused for every row.
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // if there was an error got thrown out, the outstanding data will be sent through to the client.
                connRead = new SqlConnection(AccessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                // The query runs on a separate connection to the audit store chosen by
                // auditDatabaseId, not on the context connection used for the rights check.
                connRead.Open();
                SqlTrace.Trace(connRead, "AuditEventGetGroupBy sql = {0}", strSql);

                // Results are started before the query executes, so any later failure finds the
                // pipe sending and takes the rethrow branches below.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmdRead = SqlHelper.CreateCommand(connRead, strSql))
                {
                    SqlDataReader reader = cmdRead.ExecuteReader();
                    
                    try
                    {
                        while (reader.Read())
                        {
                            // The one record object is overwritten and sent for each row, with
                            // values copied by ordinal.
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancel tells the server to stop sending the remaining rows, so closing
                        // the reader does not drain them before the exception propagates.
                        cmdRead.Cancel();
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
                // While a result set is open the pipe cannot run another command, so RaiseError
                // cannot be used and the exception is rethrown instead.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    bError = true;
                    throw;
                }
                // raise error
                RaiseError(ErrorState.EmbeddedError, (string.Format("{0} - {1}", ex.Number, ex.Message)));

            }
            catch (Exception)
            {
                // Non-SQL failures are always rethrown, and the flag keeps the finally block from
                // ending an interrupted result set.
                bError = true;
                throw;
            }
            finally
            {
                // connRead stays null if the connection string lookup or the constructor throws,
                // so the close is guarded.
                if (connRead != null)
                {
                    connRead.Close();
                }
                // Results are ended only after a clean run; after an error that left them open,
                // the flag skips this step.
                if (SqlContext.Pipe.IsSendingResults && !bError)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends msg to the client as a severity 16 error whose state is the byte value of the
        /// ErrorState. Single quotes in msg are doubled so it stays one T-SQL literal; for example,
        /// can't open becomes 'can''t open'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int _state = (byte)error;
            string state = _state.ToString();

            string message = string.Format("'{0}'", msg.Replace("'", "''"));
            string strSql = SqlHelper.Build("RAISERROR (", message, ",16,", state, ")");
            using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Builds the result-set metadata from the ColumnAttribute on each enum field returned by
        /// GetColumns, naming each column with the trimmed SqlHelper.Build text of that enum. A
        /// Decimal column uses MaxLength as its precision with scale 0, so MaxLength 18 gives
        /// decimal(18,0); a Decimal without MaxLength is left out. Other types pass MaxLength as
        /// the length when it is set, and fields without the attribute add no column.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> list = new List<SqlMetaData>();
            Enum[] enumColumns = GetColumns(groupBy);
            foreach (Enum enumColumn in enumColumns)
            {
                FieldInfo field = enumColumn.GetType().GetField(enumColumn.ToString());
                ColumnAttribute attr = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    if (attr.Type == SqlDbType.Decimal)
                    {
                        if (null != attr.MaxLength)
                        {
                            #pragma warning disable 612,618
                            list.Add(new SqlMetaData(SqlHelper.Build(enumColumn).Trim(), attr.Type, (byte) attr.MaxLength.Value,0));
                            #pragma warning restore 612,618
                        }
                    }
                    else
                    {
                        list.Add(null == attr.MaxLength
                                     ? new SqlMetaData(SqlHelper.Build(enumColumn).Trim(), attr.Type)
                                     : new SqlMetaData(SqlHelper.Build(enumColumn).Trim(), attr.Type,
                                                       attr.MaxLength.Value));
                    }
                }
            }

            return new SqlDataRecord(list.ToArray());
        }

        /// <summary>
        /// Copies the current reader row into the record by ordinal for as many fields as the
        /// record declares, which relies on the SELECT listing its columns in the same order as
        /// CreateDataRecord.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int count = record.FieldCount;
            object[] values = new object[count];
            for (int i = 0; i < count; ++i)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        /// <summary>
        /// The match against the Machine member name is exact and case-sensitive; any other text,
        /// including "machine" or null, groups by Username.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            Enum[] result;

            if (AuditTrailEvent.Machine.ToString() == groupBy)
            {
                result = new Enum[]
                             {
                                 AuditTrailEvent.Machine
                             };
            }
            else
            {
                result = new Enum[]
                             {
                                 AuditTrailEvent.Username
                             };

            }
            return result;
        }

        #region transfer helper

        /// <summary>
        /// Maps each result ordinal to its column enum, so groupBy "Machine" gives {0: Machine} and
        /// the client can name the values it reads by position.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(
            string groupBy)
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();
            var enums = GetColumns(groupBy);
            var length = enums.Length;
            for (int i = 0; i < length; i++)
            {
                map[i] = enums[i];
            }
            return map;
        }

        #endregion transfer helper

        #region iterator

        /// <summary>
        /// Calls the AuditEventGetGroupBy procedure with the group column and audit database id,
        /// and turns each row into an Output through the ordinal map. Rows are read lazily, so the
        /// connection stays open until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
            string connectionString,
            Input input)
        {
            Dictionary<int, Enum> map = GetOrdinalToColumnMap(input.GroupBy);
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "AuditEventGetGroupBy", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return QueryRun.Output.CreateFromQueryRunResult2(
                                map, reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arguments for Execute: GroupBy picks the column the same way GetColumns does, and
        /// AuditDatabaseId selects the audit store whose events are read.
        /// </summary>
        public struct Input
        {
            public string GroupBy;
            public Int32 AuditDatabaseId;

            public Input(string groupBy, int auditDatabaseId)
            {
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        #endregion iterator
    }
}
