/*
 * Returns one representative DirectAuthorize Windows audit event per distinct username or machine,
 * limited to audit trails the caller may read. The server-side entry point checks the caller's
 * audit rights and assembles a SELECT from the column enums and permission clauses. It runs that
 * SELECT on the audit store database and streams each row back through the SqlContext pipe. The
 * client-side Execute confirms that the audit store database and its audit store exist, then calls
 * the stored procedure and maps each returned row to QueryRun.Output using the same column list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    [Obsolete("19.73.0.0")]
    public class GroupByDirectAuthorizeEvents
    {
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        [SqlProcedure(Name = "GroupByDirectAuthorizeEvents")]
        [StoredProcedure(ExecuteAs = global::System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // Rights are read over the in-process context connection, so the caller's own session
            // determines what is allowed.
            var permissions = new AccessRight("context connection=true");
            if (!permissions.CanPerformAudit && !permissions.CanManageAuditRole)
            {
                // A caller with neither audit nor audit-role-management rights gets a severity 16
                // error with state 127 sent through the pipe.
                const byte state = 127;
                var script = String.Format("RAISERROR('{0}',16,{1})", "Access denied.", state);
                using (var command = SqlHelper.CreateCommand(script))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }

            // The column order set here drives the SELECT list, the result metadata and the
            // ordinal map, so all three line up by position.
            var columns = GetColumns();

            var first = true;
            var columnsBuilder = new System.Text.StringBuilder();
            foreach (var column in columns)
            {
                // SessionType is not read from a table: it is emitted as a TinyInt conversion of
                // SessionType.Windows aliased [SessionType], so each row reports the Windows
                // session type.
                var statement = column.ToString() == Session.SessionType.ToString() ?
                    SqlHelper.Build(SqlHelper.Convert(System.Data.SqlDbType.TinyInt, SessionType.Windows), "AS", String.Format("[{0}]", Session.SessionType.ToString())) :
                    SqlHelper.Build(column);
                // The first column is appended bare and later ones get a leading comma, giving
                // "a,b,c" with no trailing separator.
                if (first)
                {
                    columnsBuilder.Append(statement);
                    first = false;
                }
                else
                {
                    columnsBuilder.AppendFormat(",{0}", statement);
                }
            }

            // Both Windows and Unix audit trail clauses are built for read access, and a row
            // passes if either one matches.
            var whereClause1 = permissions.GetAuditTrailsWhereClause(
                auditDatabaseId,
                AuditTrailRight.Read,
                typeof(WindowsAudit),
                true);
            var whereClause2 = permissions.GetAuditTrailsWhereClause(
                auditDatabaseId,
                AuditTrailRight.Read,
                typeof(UnixAudit),
                true);
            var whereClause = string.Format(@"({0}OR{1})", whereClause1, whereClause2);


            // For example, "Machine" or "machine" groups by machine, while null, empty or any
            // other text groups by username.
            var sourceValue = string.IsNullOrEmpty(groupBy) || !groupBy.Equals(AuditTrailEvent.Machine.ToString(), StringComparison.OrdinalIgnoreCase)
                                  ? SqlHelper.Build(AuditTrailEvent.Username)
                                  : SqlHelper.Build(AuditTrailEvent.Machine);

            // The subquery keeps the lowest UniqueId per group among Zalmevik Suite events in the
            // DirectAuthorize - Windows category that pass the permission filter. The outer SELECT
            // then returns only those events, one row per distinct group value.
            var script2 = SqlHelper.Build("SELECT", columnsBuilder.ToString(), "FROM", typeof(AuditTrailEvent), "WHERE", AuditTrailEvent.UniqueId, 
                "IN", "(SELECT MIN(", AuditTrailEvent.UniqueId, ")", 
                "FROM", typeof(AuditTrailEvent), 
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id, 
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID, 
                "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID, 
                "WHERE", whereClause, "AND", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), 
                "AND", AuditTrailCategory.Category, "=", String.Format("'{0}'", DZWIN_CATEGORY), 
                "GROUP BY", sourceValue, ")");

            SqlConnection connection = null;
            var error = false;
            // The record's metadata comes from the same column list as the SELECT, which
            // PublishDataRecord relies on when it copies values by ordinal.
            var record = CreateDataRecord();
            try
            {
                connection = new SqlConnection(permissions.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                // The result set must be started before any SendResultsRow call.
                SqlContext.Pipe.SendResultsStart(record);
                using (var command = SqlHelper.CreateCommand(connection, script2))
                {
                    var reader = command.ExecuteReader();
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
                        // Cancelling before rethrowing stops the server from producing further
                        // rows once sending has failed.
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
                // Once results have started, the error is rethrown and the error flag stops
                // SendResultsEnd from running in finally. Before that point, the SQL error number
                // and message are reported through RaiseError.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    error = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
            }
            catch (Exception)
            {
                error = true;
                throw;
            }
            finally
            {
                if (null != connection)
                    connection.Close();
                // A result set is ended only when it was started and no error interrupted it.
                if (SqlContext.Pipe.IsSendingResults && !error)
                    SqlContext.Pipe.SendResultsEnd();
            }
        }
        private static void RaiseError(ErrorState error, string msg)
        {
            var state = (byte)error;
            var stateStr = state.ToString();
            // Single quotes are doubled so the message stays a valid T-SQL literal, for example
            // "can't" becomes 'can''t'.
            var message = String.Format("'{0}'", msg.Replace("'", "''"));
            var script = SqlHelper.Build(
                "RAISERROR (", message, ",16,", stateStr, ")");
            using (var command = SqlHelper.CreateCommand(script))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Builds the column schema from each enum field's ColumnAttribute, using the same names
        /// SqlHelper.Build produces for the SELECT list.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            var metaData = new List<SqlMetaData>();
            var columns = GetColumns();

            foreach (var column in columns)
            {
                // The enum member is looked up as a field by its name so its ColumnAttribute can
                // be read, and members without the attribute add no column.
                var fieldInfo = column.GetType().GetField(column.ToString());
                var attribute = Attribute.GetCustomAttribute(
                    fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attribute == null)
                    continue;
                // For decimals, MaxLength serves as the precision with scale 0, and a decimal
                // without MaxLength is left out.
                if (attribute.Type == System.Data.SqlDbType.Decimal)
                {
                    if (attribute.MaxLength != null)
                        metaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (byte)attribute.MaxLength.Value, 0));
                }
                else
                    metaData.Add(attribute.MaxLength == null ? new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type) : new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, attribute.MaxLength.Value));
            }

            return new SqlDataRecord(metaData.ToArray());
        }

        private static void PublishDataRecord(global::System.Data.SqlClient.SqlDataReader reader, SqlDataRecord record)
        {
            // Only as many reader columns as the record defines are copied, taken by position.
            var count = record.FieldCount;
            var values = new object[count];
            for (var i = 0; i < count; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }


        /// <summary>
        /// The order Machine, Username, SessionType is the ordinal order used everywhere in this
        /// class.
        /// </summary>
        private static Enum[] GetColumns()
        {
            var columns = new Enum[]
                {
                    AuditTrailEvent.Machine, AuditTrailEvent.Username, Session.SessionType
                };
            return columns;
        }

        /// <summary>
        /// Maps each ordinal to its column, for example 0 to Machine, 1 to Username and 2 to
        /// SessionType, so QueryRun.Output can interpret the reader's columns.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var result = new Dictionary<int, Enum>();

            var columns = GetColumns();
            for (var i = 0; i < columns.Length; i++)
            {
                result[i] = columns[i];
            }
            return result;
        }

        /// <summary>
        /// Carries the grouping choice and audit store database id that Execute passes to the
        /// stored procedure.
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

        /// <summary>
        /// Because this is an iterator, the lookups, the connection and any exceptions are deferred
        /// until the result is first enumerated.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            var auditStoreId = -1;
            var auditDatabaseId = input.AuditDatabaseId;
            var mapping = GetOrdinalToColumnMap();
            // An empty lookup result means the audit store database id is unknown to the audit
            // server, so enumeration stops with an exception.
            var auditStoreDatabase = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (auditStoreDatabase.Count <= 0)
            {
                var message = String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(message);
            }

            var auditStore = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabase.AuditStoreId));
            if (auditStore.Count <= 0)
            {
                var message = String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabase.AuditStoreId);
                throw new Exception(message);
            }
            // The store id comes from the database record and is used only after the audit store
            // lookup has confirmed that the store exists.
            auditStoreId = auditStoreDatabase.AuditStoreId;

            using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                connection.Open();

                // The command calls the registered procedure by name, so the parameters are bound
                // by name, not by position.
                using (var command = SqlHelper.CreateCommand(connection, "GroupByDirectAuthorizeEvents", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    // parameters
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            // Each row is mapped and yielded as it is read, so the reader and
                            // connection stay open until enumeration finishes or is disposed.
                            yield return QueryRun.Output.CreateFromQueryRunResult(mapping, reader);
                        }
                }
            }
        }
    }
}
