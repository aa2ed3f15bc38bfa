/*
 * Copies the event definition tables (products, categories, events, parameters, event strings and
 * event groups) between the database the procedure runs in and audit store databases, with source
 * and destination chosen by a direction code. The entry point first checks the caller's rights,
 * then resolves connection strings and passes both ends to copyEventDefinitions. That method reads
 * all six source tables as FOR XML RAW fragments through retrieveTableData. It then either
 * rewrites the local tables whose names end in Copy one by one with updateTableData inside a
 * single transaction, or passes the six fragments to the destination's
 * AuditTrailEventDefCopyToAuditStoreV2 procedure. Failures surface as exceptions, with the status
 * codes below set along the way.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Data;
using System.Collections.Generic;
using System.Security;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Copies product, category, event, and other event definition information between the management database and audit store databases.
    /// </summary>
    public class AuditTrailEventDefCopyV2 : GatewayStoredProcedure<AuditTrailEventDefCopyV2, AuditTrailEventDefCopyV2.Input, AuditTrailEventDefCopyV2.Output, AuditTrailEventDefCopyV2.Variables>
    {
        /// <summary>
        /// Status codes written to the status output; zero is success and every failure code is
        /// negative.
        /// </summary>
        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_NoAuditStringID = -6;
        private const int status_ParameterError = -7;
        private const int status_NoAuditStore = -8;
        private const int status_DatabaseNotAvailable = -9;
        private const int status_NoPermission = -10;
        private const int status_NoConnectionString = -11;

        /// <summary>
        /// Accepted values of copyDirection; any other value ends in status_ParameterError.
        /// </summary>
        public const short Copy_FromAuditStoreToMaster = 1;
        public const short Copy_FromMasterToAuditStore = 2;
        public const short Copy_FromExistingAuditStoreToNew = 3;

        #region Public members

        /// <summary>
        /// Stored procedure AuditTrailEventDefCopyV2
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="copyDirection">A short number to indicate the copying direction</param>
        /// <param name="nextActiveStoreDatabaseId">Database Id of the next audit-store to be created</param>
        /// <param name="status">Output status value</param>
        [SqlProcedure(Name = "AuditTrailEventDefCopyV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, short copyDirection, int nextActiveStoreDatabaseId, out int status)
        {
            // Starts at success and is overwritten by each branch; any non-zero value that reaches
            // the end of the method makes it throw.
            status = status_Success;

            CheckVersion(clientVersion);

            //Verify permission
            try
            {
                // Direction 1 writes into this database's Copy tables, so it needs the right to
                // manage the management database list. Every other code, including unknown ones,
                // first resolves the audit store that owns nextActiveStoreDatabaseId and needs
                // rights on that store. An invalid direction can therefore fail here before the
                // parameter-error branch is reached.
                if (copyDirection == Copy_FromAuditStoreToMaster)
                {
                    AccessRight access = new AccessRight();
                    if (!access.CanManageManagementDatabaseList)
                    {
                        status = status_NoPermission;
                        RaiseUnauthorizedException("AuditTrailEventDefCopyV2: Not a management database admin.");
                    }
                }
                else
                {
                    int auditstoreid = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery("context connection=true", new AuditStoreDatabaseGetByIdV1.Input(nextActiveStoreDatabaseId)).AuditStoreId;
                    // An audit store id of 0 from the lookup is treated as not found.
                    if (auditstoreid != 0)
                    {
                        AccessRight access = new AccessRight();

                        if (!access.CanManageAuditStore(auditstoreid))
                        {
                            status = status_NoPermission;
                            RaiseUnauthorizedException("AuditTrailEventDefCopyV2: Not allowed to manage audit store databases.");
                        }
                    }
                    else
                    {
                        status = status_NoAuditStore;
                        throw new Exception("AuditTrailEventDefCopyV2: Audit Store not found.");
                    }
                }
            }
            catch (SqlException)
            {
                // Any SQL error during the permission checks, including the lookup itself, is
                // reported as a missing audit store and rethrown.
                status = status_NoAuditStore;
                throw;
            }

            int auditstoredatabaseid = 0;
            //Target audit store database and connection string
            if (copyDirection == Copy_FromAuditStoreToMaster)
            {
                try
                {
                    // The source is the audit store database associated with the current context;
                    // 0 means there is none.
                    auditstoredatabaseid = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    if (auditstoredatabaseid == 0)
                    {
                        status = status_NoAuditStore;
                        throw new Exception("AuditTrailEventDefCopyV2: Audit Store not found.");
                    }

                    String sqlConn = GetAuditStoreDatabaseConnectionString(auditstoredatabaseid);
                    if (sqlConn == null)
                    {
                        status = status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopyV2: Connection string is empty for AuditDatabaseId:" + auditstoredatabaseid);
                    }

                    // The source is the audit store's plain tables and the destination is this
                    // database's Copy tables, which selects the transactional delete-and-insert
                    // path in copyEventDefinitions.
                    status = copyEventDefinitions(sqlConn, "", "context connection=true", "Copy");
                }
                catch (SqlException)
                {
                    status = status_SqlExceptionStatus;
                    throw;
                }
            }
            else if (copyDirection == Copy_FromMasterToAuditStore)
            {
                try
                {
                    String sqlConn = GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);
                    if (sqlConn == null)
                    {
                        status = status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopyV2: Connection string is empty for AuditDatabaseId:" + nextActiveStoreDatabaseId);
                    }

                    // This is the reverse of direction 1: this database's Copy tables are read
                    // and, because the destination suffix is empty, handed to the audit store's
                    // import procedure.
                    status = copyEventDefinitions("context connection=true", "Copy", sqlConn, "");
                }
                catch (SqlException)
                {
                    status = status_SqlExceptionStatus;
                    throw;
                }
            }
            else if (copyDirection == Copy_FromExistingAuditStoreToNew)
            {
                // Fetched before the try so that the fallback copy in the catch can use it as
                // well.
                String sqlConnNew = GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);

                try
                {
                    auditstoredatabaseid = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    if (auditstoredatabaseid == 0)
                    {
                        status = status_NoAuditStore;
                        throw new Exception("The existing audit store is not available.");
                    }

                    //copy from existing audit store to the new alias database
                    String sqlConnOld = GetAuditStoreDatabaseConnectionString(auditstoredatabaseid);
                    // Both suffixes are empty, so the old store's plain tables are read and the
                    // new database receives them through its own import procedure.
                    status = copyEventDefinitions(sqlConnOld, "", sqlConnNew, "");
                }
                catch (Exception)
                {
                    //copy from master db to the new alias database
                    try
                    {
                        // Any exception from the existing-store attempt, including a missing
                        // associated store, falls back to copying this database's Copy tables into
                        // the new store. SQL errors from this fallback set
                        // status_SqlExceptionStatus before being rethrown.
                        status = copyEventDefinitions("context connection=true", "Copy", sqlConnNew, "");
                    }
                    catch (SqlException)
                    {
                        status = status_SqlExceptionStatus;
                        throw;
                    }
                }
            }
            else
            {
                status = status_ParameterError;
                throw new Exception("AuditTrailEventDefCopyV2: Parameter error.");
            }
            // Catches non-zero results that did not throw, such as the status_NoProductID that
            // copyEventDefinitions returns when any argument is null.
            if (status != status_Success)
            {
                throw new Exception("Failed to copy event definitions. Status: " + status);
            }

        }
        #endregion Public members

        #region Utilities
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static string retrieveTableData(SqlConnection connection, string tableName, string copy)
        {
            string sqlCommand = string.Empty;
            StringBuilder buildCommand = new StringBuilder();
            // tableName plus copy names the table that is read, but the RAW element name is the
            // bare tableName, so rows from AuditTrailProductCopy still come out as
            // AuditTrailProduct elements. updateTableData relies on this when it shreds
            // @xml.nodes(tableName). FOR XML RAW writes each non-null column as an attribute and
            // leaves NULL columns out.
            sqlCommand = string.Format(@"SELECT * FROM {0}{1} WITH (NOLOCK) FOR XML RAW ('{0}')", tableName, copy);
            using (SqlCommand command = new SqlCommand(sqlCommand, connection))
            {
                using (XmlReader reader = command.ExecuteXmlReader())
                {
                    // Read positions the reader on the first row element, and each ReadOuterXml
                    // returns one element and moves past it until end of file. The result is a
                    // newline-separated fragment with no single root, which the xml data type
                    // accepts.
                    reader.Read();
                    while (reader.ReadState != ReadState.EndOfFile)
                    {
                        buildCommand.AppendLine(reader.ReadOuterXml());
                    }

                    sqlCommand = buildCommand.ToString();
                }
            }
            return sqlCommand;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static int updateTableData(SqlConnection connection, string tableName, string copy, bool bIdentity, string tblData)
        {
            // This initial value is never returned: the method either reaches status_Success or
            // lets an exception propagate.
            int status = status_SqlExceptionStatus;

            string sqlTableName = string.Format("{0}{1}", tableName, copy);

            // Every existing row of the destination table is removed first, so the table ends as
            // an exact replacement of the source data.
            string sqlCommand = @"DELETE FROM " + sqlTableName;
            using (SqlCommand command = new SqlCommand(sqlCommand, connection))
            {
                command.ExecuteNonQuery();
            }
            if (bIdentity)
            {
                // Identity tables keep the source's identity values. IDENTITY_INSERT needs the
                // explicit column list built below, and SQL Server allows only one table per
                // session to have it ON, so it is switched OFF again before the next table.
                sqlCommand = @"SET IDENTITY_INSERT  " + sqlTableName + " ON";
                using (SqlCommand command = new SqlCommand(sqlCommand, connection))
                {
                    command.ExecuteNonQuery();
                }
            }

            {
                string tablePath = string.Format("Zalmevik.DirectAudit.GatewayDatabase.Tables.{0}", sqlTableName);
                // Maps each column name to the SQL type used in its value() call. Both loops below
                // walk the same dictionary, so the column list and the SELECT list stay in the
                // same order.
                Dictionary<String, String> colNames = GetTableColumns(tablePath);
                {
                    StringBuilder buildCommand = new StringBuilder();
                    buildCommand.Append("INSERT INTO ");
                    buildCommand.Append(sqlTableName);
                    buildCommand.Append("(");
                    // bFirst becomes true after the first column, so a comma precedes every later
                    // column.
                    bool bFirst = false;
                    foreach (string k in colNames.Keys)
                    {
                        if (bFirst)
                            buildCommand.Append(",");
                        if (!bFirst)
                            bFirst = true;

                        buildCommand.Append(k);
                    }

                    buildCommand.Append(") SELECT ");
                    bFirst = false;
                    foreach (KeyValuePair<string, string> d in colNames)
                    {
                        if (bFirst)
                            buildCommand.Append(",");
                        if (!bFirst)
                            bFirst = true;

                        // For columns {Id: int, Name: nvarchar(64)} and table
                        // AuditTrailProductCopy, the statement becomes INSERT INTO
                        // AuditTrailProductCopy(Id,Name) SELECT r.value('@Id[1]',
                        // 'int'),r.value('@Name[1]', 'nvarchar(64)') FROM
                        // @xml.nodes('AuditTrailProduct') t(r). A missing attribute, which comes
                        // from a NULL source column, yields NULL.
                        buildCommand.AppendFormat("r.value('@{0}[1]', '{1}')", d.Key, d.Value);
                    }

                    //copy table rows
                    buildCommand.AppendFormat(" FROM @xml.nodes('{0}') t(r)", tableName);
                    using (SqlCommand command = new SqlCommand(buildCommand.ToString(), connection))
                    {
                        // The row data is sent as a typed xml parameter rather than being spliced
                        // into the command text.
                        SqlParameter Parameter = new SqlParameter("xml", SqlDbType.Xml);
                        Parameter.Value = tblData;
                        command.Parameters.Add(Parameter);
                        command.ExecuteNonQuery();
                    }

                    if (bIdentity)
                    {
                        sqlCommand = @"SET IDENTITY_INSERT  " + sqlTableName + " OFF";
                        using (SqlCommand command = new SqlCommand(sqlCommand, connection))
                        {
                            command.ExecuteNonQuery();
                        }

                    }
                    status = status_Success;

                    return status;
                }
            }
        }

        private static int copyEventDefinitions(String srcConnectionString, String srcCopy, String dstConnectionString, String dstCopy)
        {
            int status = status_NoProductID;

            // A null argument returns status_NoProductID without touching either database.
            if (srcCopy == null || dstCopy == null || srcConnectionString == null || dstConnectionString == null)
            {
                return status;
            }

            string productData = string.Empty;
            string categoryData = string.Empty;
            string eventData = string.Empty;
            string parameterData = string.Empty;
            string stringData = string.Empty;

            string eventgroupData = string.Empty;

            // All six tables are read and the source connection is closed before the destination
            // is opened, so at most one connection is open at a time.
            using (SqlConnection srcConnection = new SqlConnection(srcConnectionString))
            {
                srcConnection.Open();

                productData = retrieveTableData(srcConnection, "AuditTrailProduct", srcCopy);
                categoryData = retrieveTableData(srcConnection, "AuditTrailCategory", srcCopy);
                eventData = retrieveTableData(srcConnection, "BaseAuditTrailEvent", srcCopy);
                parameterData = retrieveTableData(srcConnection, "AuditParameter", srcCopy);
                stringData = retrieveTableData(srcConnection, "AuditEventStrings", srcCopy);

                eventgroupData = retrieveTableData(srcConnection, "BaseAuditEventGroup", srcCopy);
            }

            // Each clause holds exactly when dstCopy equals "Copy" ignoring case, so this branch
            // handles only the local Copy tables. Any other suffix, including an empty one, goes
            // to the remote import procedure.
            if (string.Equals("AuditTrailProduct" + dstCopy, "AuditTrailProductCopy", StringComparison.OrdinalIgnoreCase)
                || string.Equals("AuditTrailCategory" + dstCopy, "AuditTrailCategoryCopy", StringComparison.OrdinalIgnoreCase)
                || string.Equals("BaseAuditTrailEvent" + dstCopy, "BaseAuditTrailEventCopy", StringComparison.OrdinalIgnoreCase)
                || string.Equals("AuditParameter" + dstCopy, "AuditParameterCopy", StringComparison.OrdinalIgnoreCase)
                || string.Equals("AuditEventStrings" + dstCopy, "AuditEventStringsCopy", StringComparison.OrdinalIgnoreCase)
                || string.Equals("BaseAuditEventGroup" + dstCopy, "BaseAuditEventGroupCopy", StringComparison.OrdinalIgnoreCase))
            {
                using (SqlConnection dstConnection = new SqlConnection(dstConnectionString))
                {
                    dstConnection.Open();

                    // The explicit transaction makes the six delete-and-insert steps
                    // all-or-nothing on this connection.
                    using (SqlCommand command = new SqlCommand("BEGIN TRANSACTION", dstConnection))
                    {
                        command.ExecuteNonQuery();
                    }
                    try
                    {
                        // Tables are replaced in this fixed order, and AuditParameter and
                        // AuditEventStrings are written without IDENTITY_INSERT. Each intermediate
                        // status is overwritten, and the method reports success at the end.
                        status = updateTableData(dstConnection, "AuditTrailProduct", dstCopy, true, productData);
                        status = updateTableData(dstConnection, "AuditTrailCategory", dstCopy, true, categoryData);
                        status = updateTableData(dstConnection, "BaseAuditTrailEvent", dstCopy, true, eventData);
                        status = updateTableData(dstConnection, "AuditParameter", dstCopy, false, parameterData);
                        status = updateTableData(dstConnection, "AuditEventStrings", dstCopy, false, stringData);
                        status = updateTableData(dstConnection, "BaseAuditEventGroup", dstCopy, true, eventgroupData);

                        using (SqlCommand command = new SqlCommand("COMMIT TRANSACTION", dstConnection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        try
                        {
                            // On any failure, the transaction is rolled back if it is still open
                            // and IDENTITY_INSERT is switched off for the four identity tables,
                            // because a failed insert can leave it ON for the session. SQL errors
                            // from this cleanup are swallowed so that the original exception is
                            // the one rethrown.
                            string resetCommand = "IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION; "
                                + "SET IDENTITY_INSERT AuditTrailProduct" + dstCopy + " OFF; "
                                + "SET IDENTITY_INSERT AuditTrailCategory" + dstCopy + " OFF; "
                                + "SET IDENTITY_INSERT BaseAuditTrailEvent" + dstCopy + " OFF; "
                                + "SET IDENTITY_INSERT BaseAuditEventGroup" + dstCopy + " OFF;";
                            using (SqlCommand command = new SqlCommand(resetCommand, dstConnection))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException)
                        {
                        }
                        throw;
                    }
                }
            }
            else
            {
                using (SqlConnection dstConnection = new SqlConnection(dstConnectionString))
                {
                    dstConnection.Open();
                    // The destination procedure parses the six XML fragments itself; the parameter
                    // names below are the contract with it.
                    String cmdText = "AuditTrailEventDefCopyToAuditStoreV2";
                    using (SqlCommand sqlCommand = CreateCommand(dstConnection, cmdText, true))
                    {

                        sqlCommand.Parameters.Add(new SqlParameter("@AuditTrailProductData", productData));
                        sqlCommand.Parameters.Add(new SqlParameter("@AuditTrailCategoryData", categoryData));
                        sqlCommand.Parameters.Add(new SqlParameter("@AuditTrailBaseEventData", eventData));
                        sqlCommand.Parameters.Add(new SqlParameter("@AuditTrailParameterData", parameterData));
                        sqlCommand.Parameters.Add(new SqlParameter("@AuditTrailEventStringsData", stringData));

                        sqlCommand.Parameters.Add(new SqlParameter("@AuditTrailLookupEventGroupData", eventgroupData));
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }

            status = status_Success;
            return status;
        }
        
        #endregion Utilities

        #region Structures and enums

        /// <summary>
        /// Positional inputs of the procedure: position 0 is the copy direction and position 1 the
        /// target audit store database id, matching Variables.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public short CopyDirection;
            [InputMapping(1)]
            public int NextActiveStoreDatabaseId;

            public Input(short copyDirection, int nextActiveStoreDatabaseId)
            {
                CopyDirection = copyDirection;
                NextActiveStoreDatabaseId = nextActiveStoreDatabaseId;
            }
        }

        /// <summary>
        /// Maps the status output to position 2 as a smallint.
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, SqlDbType.SmallInt)]
            public Int16 Status;
        }

        /// <summary>
        /// The ordinals match the InputMapping and OutputMapping positions above.
        /// </summary>
        public enum Variables
        {
            // Input variables
            [Variable(Direction.Input)]
            CopyDirection = 0,
            [Variable(Direction.Input)]
            NextActiveStoreDatabaseId = 1,

            // Output variables
            [Variable(Direction.Output)]
            Status = 2
        }
        #endregion Structures
    }
}
