/*
 * Streams the distinct text values recorded for the Role parameter of audit events in one fixed
 * product and category, as a one-column result set. Inside SQL Server, StoredProcedure opens a
 * second connection to the audit store database picked by auditDatabaseId, runs the query built on
 * entry, and sends each row through one reused SqlDataRecord whose metadata CreateDataRecord
 * builds from the ColumnAttribute on the enum values listed by GetColumns. From a client, Execute
 * first checks that the audit store database and its audit store exist, then calls the procedure
 * by name and maps each row to a QueryRun.Output.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Principal;


#pragma warning disable 1591

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures 
{
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class GetDirectAuthorizeRole
    {
        /// <summary>
        /// Both names are pasted into the WHERE clause as quoted literals, so they must never
        /// contain a single quote.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        /// <summary>
        /// Rows go out through SqlContext.Pipe in the order SendResultsStart, SendResultsRow for
        /// each row, then SendResultsEnd, and the error handling below keeps that order.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name="GetDirectAuthorizeRole")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure
            (
                string clientVersion, 
                Int32 auditStoreId, 
                Int32 auditDatabaseId
            )
        {

            // The context connection is used only to look up the connection string for the audit
            // store database; the query itself runs on a separate connection.
            var connection = new AccessRight("context connection=true");
            var sql = string.Empty;

            // Each join links the event, its strings, category and product to the stored parameter
            // values, and the ParameterPosition = Parameter condition keeps only values sitting at
            // the position of the parameter named Role. DISTINCT folds repeated role names into
            // one row.
            sql = SqlHelper.Build("SELECT"
                    , "DISTINCT"
                    , AuditTrailEventParameterValues.TextValue
                , "FROM"
                    , typeof(AuditTrailEvent)
                , "INNER JOIN"
                    , typeof(BaseAuditTrailEvent)
                , "ON"
                    , AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id
                , "INNER JOIN"
                    , typeof(AuditEventStrings)
                , "ON"
                    , AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id
                , "INNER JOIN"
                    , typeof(AuditTrailEventParameterValues)
                , "ON"
                    , AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId
                , "INNER JOIN"
                    , typeof(AuditParameter)
                , "ON"
                    , AuditParameter.AuditEventID, "=", AuditTrailEvent.Id
                , "INNER JOIN"
                    , typeof(AuditTrailCategory)
                , "ON"
                    , AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID
                , "INNER JOIN"
                    , typeof(AuditTrailProduct)
                , "ON"
                    , AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID
                , "WHERE"
                    // Because OriginatorType, InstanceType, WhatId, WhatType are null for "Running as another user" event, do not use those columns as criteria.
                    , AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME)
                    , "AND", AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY)
                    , "AND", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter
                    , "AND"
                        , AuditParameter.Name, "=", "N'Role'");

            // hitError stays false unless an exception passes out of the inner try while results
            // are being sent, and the finally block reads it to decide whether to call
            // SendResultsEnd.
            SqlConnection conn = null;
            var hitError = false;

            // Setup result set's metadata
            var record = CreateDataRecord();

            try
            {
                try
                {
                    // This is a Read Only operation, no transaction is needed.
                    conn = new SqlConnection(connection.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));

                    conn.Open();

                    // Metadata is sent before any row, so a failure from here on leaves the pipe
                    // in sending mode.
                    SqlContext.Pipe.SendResultsStart(record);

                    using (var command = SqlHelper.CreateCommand(conn, sql)) 
                    {

                        var reader = command.ExecuteReader();
                        try
                        {
                            // The same record object is refilled and sent for each row rather than
                            // a new one being built.
                            while (reader.Read())
                            {
                                // Copies the reader's columns by position, so the SELECT list must
                                // match the order of the columns returned by GetColumns.
                                PublishDataRecord(reader, record);

                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // Cancelling stops the server from producing further rows before the
                            // reader is closed and the exception goes on.
                            command.Cancel();
                            throw;
                        }
                        finally
                        {
                            reader.Close();
                        }

                    }
                }
                catch (SqlException se)
                {
                    // This exception occur when calling SendResultsStart! The actual error is in server inbox.
                    if (SqlContext.Pipe.IsSendingResults)
                    {
                        // Once results have started, the error cannot be raised as a separate
                        // message, so the exception is rethrown and SendResultsEnd is skipped.
                        hitError = true;
                        throw;
                    }
                    else
                    {
                        // Before any result set is open, the SQL error number and message are
                        // passed back to the caller as a RAISERROR, and the procedure returns
                        // normally.
                        RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", se.Number, se.Message));
                    }
                }
                catch (Exception)
                {
                    hitError = true;
                    throw;
                }
            }
            finally
            {
                // Closing here covers both success and failure, including a failed Open.
                if (conn != null)
                {
                    conn.Close();
                }
                /*
                * <remarks>
                * Sending results always must terminate with SendResultsEnd
                * <see href = "http://msdn.microsoft.com/en-us/library/ms172802.aspx" />
                */
                if (SqlContext.Pipe.IsSendingResults && !hitError)
                {
                    // Called only after a clean run, because ending an open result set is required
                    // for the caller to get its rows.
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }
        private static void RaiseError(ErrorState error, string msg)
        {
            // Convert.ToByte throws an OverflowException if the enum value is above 255, and the
            // value becomes the RAISERROR state argument.
            var byteErrState = Convert.ToByte(error);
            var state = byteErrState.ToString();
            // Doubling single quotes keeps the message a single literal; for example can't becomes
            // 'can''t'.
            var errMsg = string.Format("'{0}'", msg.Replace("'", "''"));
            var sqlCommand = SqlHelper.Build(
                    "RAISERROR (", errMsg, ",16,", state, ")");

            // Severity 16 makes ExecuteAndSend raise an exception carrying the message, so
            // RaiseError does not return normally after this runs.
            using (var command = SqlHelper.CreateCommand(sqlCommand))
            {
                //throws an exception with the error details
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        #region SMART GENERATED CODE

        /// <summary>
        /// Builds one SqlMetaData for each column enum that carries a ColumnAttribute; enum values
        /// without the attribute add no column.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            // Create the metadata that describes our data records. All we need is the number of columns for array size.
            var sqlMetaData = new List<SqlMetaData>();
            // Get column definition
            Enum[] columns = GetColumns();

            foreach (Enum column in columns)
            {
                
                string columnName = column.ToString();

                // The attribute sits on the enum field itself, so it is looked up by the field
                // name taken from the enum value.
                FieldInfo fieldInfo = column.GetType().GetField(columnName);

                ColumnAttribute columnDefinition = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;

                if (columnDefinition != null)
                {
                    // For Decimal the MaxLength is used as precision with scale 0, so a MaxLength
                    // of 18 gives decimal(18,0); a Decimal column without MaxLength adds no
                    // metadata.
                    if (columnDefinition.Type == SqlDbType.Decimal)
                    {
                        if (columnDefinition.MaxLength.HasValue)
                        {
                            sqlMetaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim()
                                        , columnDefinition.Type
                                        , (byte)columnDefinition.MaxLength.Value
                                        , (byte)0
                            ));
                        }
                    }
                    else
                    {
                        // Without MaxLength the type's default size is used; with it the value is
                        // passed as the maximum length.
                        if (!columnDefinition.MaxLength.HasValue)
                        {
                            sqlMetaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnDefinition.Type));
                        }
                        else
                        {
                            var mdName = SqlHelper.Build(column).Trim();

                            sqlMetaData.Add(new SqlMetaData(mdName, columnDefinition.Type, (long)columnDefinition.MaxLength.Value));
                        }
                    }
                }
            }

            // Create the data record based upon the previously defined SqlMetaData[]
            var record = new SqlDataRecord(sqlMetaData.ToArray());

            return record;
        }
        /// <summary>
        /// Reads exactly as many columns as the record defines, taken by position from the current
        /// reader row.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Populate the SqlDataRecord with our data
            int fieldsNum = record.FieldCount;

            object[] fieldVals = new object[fieldsNum];
            
            for (int i = 0; i < fieldsNum; i++)
            {
                fieldVals[i] = reader[i];
            }

            record.SetValues(fieldVals);
        }
        
        /// <summary>
        /// The single entry here fixes the result set at one column, which both CreateDataRecord
        /// and PublishDataRecord depend on.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] list = { AuditTrailEventParameterValues.TextValue };

            return list;
        }
        /// <summary>
        /// Each non-null column is written to the TextValue slot, so a row holding DBNull returns
        /// an Output with no value set.
        /// </summary>
        private static QueryRun.Output GetOutputFromResult(SqlDataReader reader)
        {
            var record = new QueryRun.Output();

            int fieldsNum = reader.FieldCount;
            object[] fieldVals = new object[fieldsNum];

            reader.GetValues(fieldVals);

            for (var i = 0; i < fieldsNum; i++)
            {
                if (!(fieldVals[i] is DBNull))
                {
                    record.SetValue(AuditTrailEventParameterValues.TextValue, fieldVals[i]);
                }
            }

            return record;
        }

        /// <summary>
        /// As an iterator, none of the lookups or checks below run until the caller starts
        /// enumerating, and the connection stays open until enumeration ends or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString,Input input)
        {
            // find all auditstore's database
            int auditStoreId = -1;
            const string exceptionFmtString = "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}";
            const string auditStoreExceptionFmtString = "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}";
            int auditDatabaseId = input.AuditDatabaseId;
            // A Count of zero means no audit store database has this id, which takes the else
            // branch and throws.
            var auditDatabaseResult = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (auditDatabaseResult.Count > 0)
            {
                // The owning audit store is loaded by the id from the database record, to confirm
                // it still exists before the procedure is called.
                AuditStoreGetByIdV3.Output auditstoreResult = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditDatabaseResult.AuditStoreId));
                if (auditstoreResult.Count <= 0)
                {
                    string exceptionString = string.Format(auditStoreExceptionFmtString, auditDatabaseResult.AuditStoreId);
                    throw new Exception(exceptionString);
                }
                // Only reached when both lookups returned rows, so the -1 default never reaches
                // the procedure call.
                auditStoreId = auditDatabaseResult.AuditStoreId;
            }
            else
            {
                string exceptionString = string.Format(exceptionFmtString, auditDatabaseId);
                throw new Exception(exceptionString);
            }

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The command names the SQL CLR procedure declared above, and the rows it sends
                // back are read here.
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "GetDirectAuthorizeRole", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Parameters are bound by name to the procedure's arguments.
                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            QueryRun.Output output = GetOutputFromResult(reader);

                            yield return output;
                        }
                    }
                }
            }
            // Ends the sequence after the reader runs out; a query with no rows yields an empty
            // sequence.
            yield break;
        }
        #endregion
        
        
        /// <summary>
        /// Carries the audit store database id that Execute resolves to its audit store.
        /// </summary>
        public struct Input {
            
            public Int32 AuditDatabaseId;
            
            public Input(
            Int32 auditDatabaseId) {
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
    }
}

#pragma warning restore 1591
