/*
 * Returns each distinct text value of the Role and NetworkRoles parameters of audit events the
 * caller may read, through a SQL CLR stored procedure and a client-side iterator that calls it.
 * The procedure first checks the client version and rights, raising an access-denied error when
 * they fail. It then builds a WHERE clause from the Windows and Unix read conditions and queries a
 * separate audit store connection, relaying each row through a reused pipe record. Before calling
 * the procedure, the iterator runs two lookups to confirm that the audit store database and its
 * audit store are known.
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
    public class AuditEventGetRole
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "AuditEventGetRole")]
        public static void StoredProcedure(string clientVersion, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            //
            // Add current user's credential
            //
            AccessRight AccessRight = new AccessRight("context connection=true");
            //Access denied
            if (!AccessRight.CanPerformAudit && !AccessRight.CanManageAuditRole)
            {
                // A caller with neither the audit right nor the audit-role management right
                // receives a severity 16 RAISERROR with state 127 and no result set.
                byte errorNumber = 127;
                string sqlRaiseErrorAccessDenied = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorNumber);
                using (SqlCommand checkCommandforAccessDenied = SqlHelper.CreateCommand(sqlRaiseErrorAccessDenied))
                {
                    SqlContext.Pipe.ExecuteAndSend(checkCommandforAccessDenied);
                }
                return;
            }
            // Both trail conditions ask for the Read right on the same audit database id, one for
            // Windows trails and one for Unix trails.
            string whereOfTraitWindows = AccessRight.GetAuditTrailsWhereClause(auditDatabaseId,
                                                                               AuditTrailRight.Read,
                                                                               typeof(WindowsAudit),
                                                                               true);
            string whereOfTraitUnix = AccessRight.GetAuditTrailsWhereClause(auditDatabaseId,
                                                                            AuditTrailRight.Read, typeof(UnixAudit),
                                                                            true);

            // Either condition admitting an event is enough, since they are ORed inside one
            // parenthesized group.
            var traitClause = "(" + whereOfTraitWindows + "OR" + whereOfTraitUnix + ")";
            // DISTINCT removes repeats, so each role text appears once. Parameter values are tied
            // to their event through its UniqueId and to the parameter definitions through its Id.
            // The ParameterPosition = Parameter condition then keeps, for each event, only the
            // value at the position of a parameter named Role or NetworkRoles.
            string strSql = SqlHelper.Build(
                "SELECT", "DISTINCT",
                AuditTrailEventParameterValues.TextValue, "FROM",
                typeof(AuditTrailEvent), "WITH (NOLOCK)",
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON",
                AuditTrailEvent.Id, "=",
                BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON",
                AuditTrailCategory.UniqueID, "=",
                BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(BaseAuditEventGroup), "ON (",
                BaseAuditEventGroup.Category, "=",
                AuditTrailCategory.Category,
                "AND", BaseAuditEventGroup.EventID, "=",
                BaseAuditTrailEvent.EventID, ")",
                "INNER JOIN", typeof(AuditTrailEventParameterValues), "WITH (NOLOCK)", "ON",
                AuditTrailEventParameterValues.EventInstanceId, "=",
                AuditTrailEvent.UniqueId,
                "INNER JOIN", typeof(AuditParameter), "ON",
                AuditParameter.AuditEventID, "=",
                AuditTrailEvent.Id,
                "WHERE", traitClause,
                "AND", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter,
                "AND (", AuditParameter.Name, "=", "N'Role'", "OR ", AuditParameter.Name, "=", "N'NetworkRoles')");

            // don't use SqlContext.Pipe.ExecuteAndSend(cmd); it will send the error message to client even when we use try-catch block and BeginExecuteNonQuery/EndExecuteNonQuery api
            // use the indirect way instead.
            SqlConnection connRead = null;
            // Records that an exception was rethrown after results began, so the finally block
            // skips SendResultsEnd.
            bool bError = false;
            // The record holds the single TextValue column, matching the one column the SELECT
            // returns.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // if there was an error got thrown out, the outstanding data will be sent through to the client.
                connRead = new SqlConnection(AccessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                // The query runs against the audit store chosen by auditDatabaseId, on its own
                // connection rather than the context connection.
                connRead.Open();
                SqlTrace.Trace(connRead, "strSql = {0}", strSql);

                // Because results start before the query executes, a failure in the query or the
                // reads finds the pipe sending and is rethrown.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmdRead = SqlHelper.CreateCommand(connRead, strSql))
                {
                    SqlDataReader reader = cmdRead.ExecuteReader();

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
                        // Cancel tells the server to stop sending rows, so the reader can close
                        // without draining them before the exception continues.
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
                // An open result set blocks further pipe commands, so the SqlException is rethrown
                // rather than reported through RaiseError.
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
                // Any other exception is rethrown, and the flag keeps the finally block from
                // ending a broken result set.
                bError = true;
                throw;
            }
            finally
            {
                // connRead is still null if getting the connection string or creating the
                // connection threw.
                if (connRead != null)
                {
                    connRead.Close();
                }
                // The result set is closed here only after a run that finished without error.
                if (SqlContext.Pipe.IsSendingResults && !bError)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends msg as a severity 16 error with the ErrorState byte as its state. Single quotes
        /// are doubled so the message stays one literal; for example, it's becomes 'it''s'.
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
        /// Creates the result metadata from the ColumnAttribute of each column in GetColumns, here
        /// only TextValue, naming it with the trimmed SqlHelper.Build text. A Decimal column takes
        /// MaxLength as precision with scale 0 and is dropped if MaxLength is missing. Other types
        /// use MaxLength as the length when present.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> list = new List<SqlMetaData>();
            Enum[] enumColumns = GetColumns();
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
                            list.Add(new SqlMetaData(SqlHelper.Build(enumColumn).Trim(), attr.Type, (byte)attr.MaxLength.Value, 0));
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
        /// Copies the current row into the record by ordinal for as many fields as the record has,
        /// so the SELECT column order must match the metadata order.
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
        /// The single column list read by CreateDataRecord; it has to stay in step with the
        /// TextValue column the query selects.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] result = new Enum[]
                                {
                                    AuditTrailEventParameterValues.TextValue
                                };
            return result;
        }

        #region transfer helper

        /// <summary>
        /// Builds an Output from the current row, storing each non-null field value under
        /// TextValue. A NULL value leaves TextValue unset on the returned Output.
        /// </summary>
        private static QueryRun.Output GetOutputFromResult(
            SqlDataReader reader)
        {
            QueryRun.Output output = new QueryRun.Output();
            int length = reader.FieldCount;
            object[] buffer = new object[length];
            reader.GetValues(buffer);
            for (int i = 0; i < length; ++i)
            {
                if (!(buffer[i] is DBNull))
                {
                    output.SetValue(AuditTrailEventParameterValues.TextValue, buffer[i]);
                }
            }
            return output;
        }

        #endregion transfer helper

        #region iterator

        /// <summary>
        /// Looks up the audit store database by id and then its audit store, throwing with the id
        /// in the message if either lookup returns no rows. Only then does it call the
        /// AuditEventGetRole procedure and yield one Output per returned row. Rows are read lazily,
        /// so the connection is held until enumeration ends.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
            string connectionString,
            Input input)
        {
            int auditStoreDatabaseId = input.AuditDatabaseId;

            // Get audit store connect string.
            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseGetByIdV1Output =
                Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditStoreDatabaseId));

            // A Count of zero or less means the lookup found no audit store database for this id,
            // and the procedure is never called.
            if (auditStoreDatabaseGetByIdV1Output.Count <= 0)
            {
                string message = string.Format(
                    "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditStoreDatabaseId);
                throw new Exception(message);
            }

            AuditStoreGetByIdV3.Output auditStoreGetByIdV3Output =
                Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetByIdV1Output.AuditStoreId));

            // The audit store id taken from the first lookup is checked the same way; if no
            // matching audit store is found, the iterator stops with an exception.
            if (auditStoreGetByIdV3Output.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseGetByIdV1Output.AuditStoreId);
                throw new Exception(message);
            }

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "AuditEventGetRole", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Only the audit database id is passed, since this procedure has no grouping
                    // column to choose.
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return GetOutputFromResult(reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arguments for Execute: AuditDatabaseId is both the key for the two audit store lookups
        /// and the argument passed to the procedure.
        /// </summary>
        public struct Input
        {
            public Int32 AuditDatabaseId;

            public Input(int auditDatabaseId)
            {
                AuditDatabaseId = auditDatabaseId;
            }
        }

        #endregion iterator
    }
}
