using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Reflection;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    ///     This SP is used for query all "Login" report.
    /// 
    /// Parameter:
    ///     @user NVARCHAR(256) user name to filter result. Can be empty.
    ///     @machine NVARCHAR(256) Machine name to filter result. Can be empty.
    ///     @timeSql NVARCHAR(MAX)User specified time to filter result. Can be empty.
    ///     @eventIds_DZWin Dictionary&lt;string, string&gt; contains key-value pair for Category and Event Ids, keyName is Category name, value is Event ids separated by ";".
    ///     @category_DAWin bool flag that enables filtering on the DA-Win Category
    ///     @eventIds_DAWin Dictionary&lt;string, string&gt; contains key-value pair for Category and Event Ids, keyName is Category name, value is Event ids separated by ";".
    ///     @AuditStoreId INT The id of the audit store where the events are logged into
    ///     @auditDatabaseId Audit Store database id that contains the events to be queried
    /// 
    /// There are 4 columns return, for the first two are username and machinename
    /// 
    /// The last two are based on the four filter conditions:
    /// 
    /// 1) Dictionary&lt;string, string&gt; eventIds_DZWin   (DZ Win key-value pair for those logged-in events we want to filter), 
    /// 2) category_DAWin flag for DA-Win 
    /// 3) Dictionary&lt;string, string&gt; eventIds_DAWin (DA Win Key-Value pair for two logged-in events), 
    /// 4) timeSql.
    /// 
    /// Return Column: 
    ///     Username
    ///         | Column Name   | Type      |    Nullable    |
    ///         | --------------| --------- | ---------------|
    ///         | Username      | NVARCHAR  |    NOT NULL    |
    /// 
    ///     Machine
    ///         | Column Name   | Type      |    Nullable    |
    ///         | --------------| --------- | ---------------|
    ///         | Machine       | NVARCHAR  |    NOT NULL    |
    /// 
    ///     EventTime
    ///         | Column Name   | Type      |    Nullable    |
    ///         | --------------| --------- | ---------------|
    ///         | EventTime     | DATETIME  |    NOT NULL    |
    /// 
    ///     EventId
    ///         | Column Name   | Type      |    Nullable    |
    ///         | --------------| --------- | ---------------|
    ///         | EventId       | INT       |    NOT NULL    |
    /// 
    /// Result Column Alias Name:
    ///     N/A
    /// 
    /// Obsolete since V19.73, replaced by LoginReportAuditTrailEventGetV2.
    /// </summary>
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class LoginReportAuditTrailEventGet
    {
        /// <summary>
        /// These names are spliced into the query as quoted literals without escaping. They must
        /// equal the stored names exactly and must not contain quotes.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        private const string DAWIN_CATEGORY = "DirectAudit - Windows";

        /// <summary>
        /// Arguments for Execute. The event id fields are passed unchanged to the procedure, which
        /// parses them with BuildEventIdList.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            // Key-Value pair, Key=Category and Value=EventIds separated by ;
            public string EventIds_DZWin;
            public bool Category_DAWin;
            public string EventIds_DAWin;
            // Audit Store database id that contains the events to be queried
            public int AuditDatabaseId;

            /// <summary>
            /// The parameter order differs from the field order: timeSql comes after
            /// eventIds_DAWin. Callers must follow the constructor's order.
            /// </summary>
            public Input(string user, string machine, string eventIds_DZWin, bool category_DAWin, string eventIds_DAWin, string timeSql, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.TimeSql = timeSql;
                // Key-Value pair, Key=Category and Value=EventIds separated by ;
                this.EventIds_DZWin = eventIds_DZWin;
                this.Category_DAWin = category_DAWin;
                this.EventIds_DAWin = eventIds_DAWin;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        ///     Use SqlProcedure attribute to define the Stored Procedure name(in Sql Server) and
        ///     use StoredProcedure attribute to define the Stored Procedure during CLR execution.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "LoginReportAuditTrailEventGet")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
          string clientVersion,
          string user,
          string machine,
          // key-value pair, key=category, value=eventIds;
          string eventIds_DZWin,
          // key = category_DAWin (only single value as "DirectAudit - Windows"), this will help to filter out category = DAWin
          bool category_DAWin,
          string eventIds_DAWin,
          string timeSql,
          int auditStoreId,
          int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight accessRight = new AccessRight("context connection=true");
            // The column order here sets the result ordinals. CreateDataRecord, PublishDataRecord
            // and GetOrdinalToColumnMap all depend on it.
            Enum[] enumColumns = GetColumns();
            bool isFirst = true;
            StringBuilder columns = new StringBuilder();
            foreach (Enum enumColumn in enumColumns)
            {
                // In AR/ARC common audit-store database, select the AuditStoreId column but not the value retrieved from the table
                // The value should be the audit store id that is retrieved from AR/ARC Server 
                // In old version (via Gateway DAS), select the AuditStoreId column and value retrieved from table. 
                string columnItem = (enumColumn.ToString() == Session.AuditStoreId.ToString()) ? (SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString()))) :
                    ((enumColumn.ToString() == Session.SessionType.ToString()) ? (SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", string.Format("[{0}]", Session.SessionType.ToString()))) :
                    SqlHelper.Build(enumColumn));
                // isFirst places commas only between items. For example, with four columns this
                // builds a,b,c,d.
                if (isFirst)
                {
                    columns.Append(columnItem);
                    isFirst = false;
                }
                else
                {
                    columns.AppendFormat(",{0}", columnItem);
                }
            }

            string strSqlBuilder = SqlHelper.Build(
                "SELECT", columns.ToString(),
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory),
                "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct),
                "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE", AuditTrailProduct.Name, "=", String.Format("\'{0}\'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND", "(",
                "(", AuditTrailCategory.Category, "=", String.Format("\'{0}\'", DZWIN_CATEGORY), "AND", BaseAuditTrailEvent.EventID, "IN", "(", BuildEventIdList(eventIds_DZWin), ")", ")",
                (!category_DAWin) ? SqlHelper.Build(String.Empty) : SqlHelper.Build("OR", "(", AuditTrailCategory.Category, "=", String.Format("\'{0}\'", DAWIN_CATEGORY), "AND", BaseAuditTrailEvent.EventID, "IN", "(", BuildEventIdList(eventIds_DAWin), ")", ")"),
                ")",
                String.IsNullOrEmpty(user) ? SqlHelper.Build(String.Empty) : SqlHelper.Build("AND", AuditTrailEvent.Username, "=", "N\'" + GatewayDatabase.Query.Predicates.StringPredicate.EscapeNormalString(user) + "\'"),
                String.IsNullOrEmpty(machine) ? SqlHelper.Build(String.Empty) : SqlHelper.Build("AND", AuditTrailEvent.Machine, "=", "N\'" + GatewayDatabase.Query.Predicates.StringPredicate.EscapeNormalString(machine) + "\'"),
                String.IsNullOrEmpty(timeSql) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", GatewayDatabase.Query.Predicates.StringPredicate.GetFirstSQLString(timeSql)),
                "ORDER BY", AuditTrailEvent.EventTime, "DESC"
                );

            SqlConnection connection = null;
            bool exceptionRaised = false;
            // The record declares all four columns in GetColumns order, matching the SELECT list
            // built above.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                SqlTrace.Trace(connection, "strSql = {0}", strSqlBuilder);

                // Once the result set is started, errors must propagate instead of going through
                // RAISERROR; see the SqlException handler.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, strSqlBuilder))
                {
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
                        // Cancelling first keeps Close from reading through the remaining rows of
                        // a failed stream.
                        command.Cancel();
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
                // The pipe cannot run RAISERROR while results are streaming, so the exception is
                // rethrown. Before streaming starts, it becomes an embedded error with number and
                // message.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    exceptionRaised = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
            }
            catch (Exception)
            {
                exceptionRaised = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }

                // exceptionRaised stops SendResultsEnd from closing a failed result set as if it
                // were complete.
                if (SqlContext.Pipe.IsSendingResults && !exceptionRaised)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Each comma-separated item must be a plain integer with an optional sign. Re-emitting the
        /// parsed value puts only digits into the IN list. For example, " 4624, +7" becomes
        /// "4624,7". An empty item such as in "1,,2" throws FormatException.
        /// </summary>
        private static string BuildEventIdList(string eventIds)
        {
            // A null or whitespace-only input yields an empty list rather than an exception.
            if (String.IsNullOrWhiteSpace(eventIds))
            {
                return String.Empty;
            }

            string[] items = eventIds.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = int.Parse(items[i].Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            return String.Join(",", items);
        }

        private static void RaiseError(ErrorState error, string msg)
        {

            string state = ((byte)error).ToString();
            // Doubling quotes keeps the message a single literal. For example, O'Neil becomes
            // 'O''Neil'.
            string txt = string.Format("\'{0}\'", msg.Replace("\'", "\'\'"));
            string command = SqlHelper.Build("RAISERROR (", txt, ",16,", state, ")");
            using (SqlCommand com = SqlHelper.CreateCommand(command))
            {
                SqlContext.Pipe.ExecuteAndSend(com);
            }
        }

        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> metaData = new List<SqlMetaData>();

            Enum[] enums = GetColumns();

            foreach (Enum enumValue in enums)
            {
                Type enumType = enumValue.GetType();
                FieldInfo enumField = enumType.GetField(enumValue.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(enumField, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        // Decimal columns use MaxLength as the precision with scale 0. It must be
                        // set and at most 255.
                        metaData.Add(new SqlMetaData(SqlHelper.Build(enumValue).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength.Value, 0));
                    }
                    else
                    {
                        metaData.Add(columnAttribute.MaxLength.HasValue ?
                             new SqlMetaData(SqlHelper.Build(enumValue).Trim(), columnAttribute.Type, columnAttribute.MaxLength.Value) :
                             new SqlMetaData(SqlHelper.Build(enumValue).Trim(), columnAttribute.Type));
                    }
                }
            }

            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Copies the current row by ordinal into the shared record before it is sent. The reader's
        /// column order must match the record's field order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] valueList = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                valueList[i] = reader[i];
            }
            record.SetValues(valueList);
        }

        private static Enum[] GetColumns()
        {
            // The order here is the result column order for the whole class. Reordering it changes
            // both the SELECT list and the ordinal map.
            Enum[] enumColumns = new Enum[]
            {
                AuditTrailEvent.Username,
                AuditTrailEvent.Machine,
                AuditTrailEvent.EventTime,
                // Needn't AuditTrailEvent.EventId since it's included in head of BaseAuditTrailEvent.EventId later
                BaseAuditTrailEvent.EventID,
            };
            return enumColumns;
        }

        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> ordinalToColumn = new Dictionary<int, Enum>();
            Enum[] enums = GetColumns();
            int noEnums = enums.Length;
            for (int index = 0; index < noEnums; ++index)
            {
                ordinalToColumn[index] = enums[index];
            }

            return ordinalToColumn;
        }

        /// <summary>
        /// This is a deferred iterator: the lookups, the connection and any exceptions happen only
        /// when enumeration begins. Disposing the enumerator closes the reader and the connection.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            var ordinal2Column = GetOrdinalToColumnMap();
            var output_auditStoreDatabaseGetById = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(auditDatabaseId));
            // An unknown database id stops the method before any connection to the procedure is
            // opened.
            if (output_auditStoreDatabaseGetById.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }
            var output_auditStoreGetById = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(output_auditStoreDatabaseGetById.AuditStoreId));
            if (output_auditStoreGetById.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", output_auditStoreDatabaseGetById.AuditStoreId);
                throw new Exception(msg);
            }
            // The id passed on comes from the database lookup. The store lookup above only
            // verifies that the store exists.
            auditStoreId = output_auditStoreDatabaseGetById.AuditStoreId;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "LoginReportAuditTrailEventGet", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
                    command.Parameters.AddWithValue("@category_DAWin", input.Category_DAWin);
                    command.Parameters.AddWithValue("@eventIds_DAWin", input.EventIds_DAWin);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            var result = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            // The dup data will be skipped if the query run result is not complete which means the additional data "AuditStoreId"
                            // is empty when CLR select data from audit store database in ARAudit or ARCAudit level
                            if (result != null)
                            {
                                yield return result;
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


    }
}
