/*
 * Copies the six event-definition tables (products, categories, base events, parameters, event
 * strings and event groups) between the local database reached by the context connection, which
 * the code calls the master, and an audit store database. copyDirection picks one of three routes.
 * StoredProcedure first checks that the caller holds the management right for that route, then
 * resolves the source and destination connection strings and hands them to copyEventDefinitions.
 * That method reads each source table as FOR XML RAW text through retrieveTableData. It then
 * either rewrites the destination's Copy-suffixed tables itself through updateTableData inside one
 * transaction, or passes the six XML strings to AuditTrailEventDefCopyToAuditStoreV2 on the
 * destination. A non-zero final status is turned into an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security;
using System.Security.Principal;
using System.Xml;
using System.Text;
using System.Diagnostics.CodeAnalysis;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{

    public class AuditTrailEventDefCopyV2
        : GatewayStoredProcedure
        <AuditTrailEventDefCopyV2, AuditTrailEventDefCopyV2.Input, AuditTrailEventDefCopyV2.Output, AuditTrailEventDefCopyV2.Variables>
    {
        /// <summary>
        /// Typed argument set for the procedure. The mapping indices 0, 1 and the Output's 2 line
        /// up with copyDirection, nextActiveStoreDatabaseId and status, the parameters that follow
        /// clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Int16 CopyDirection;

            [InputMapping(1)]
            public int NextActiveStoreDatabaseId;

            public Input(Int16 copyDirection, int nextActiveStoreDatabaseId)
            {
                CopyDirection = copyDirection;
                NextActiveStoreDatabaseId = nextActiveStoreDatabaseId;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.SmallInt)]
            public Int16 Status;
        }

        /// <summary>
        /// Names the procedure's variables in parameter order, marking the first two as inputs and
        /// Status as the output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            CopyDirection,

            [Variable(Direction.Input)]
            NextActiveStoreDatabaseId,

            [Variable(Direction.Output)]
            Status,
        }

        /// <summary>
        /// Zero means success and each failure has its own negative code; StoredProcedure and its
        /// helpers assign or return these.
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
        /// Accepted values for copyDirection. Any other value sets status_ParameterError and
        /// throws.
        /// </summary>
        public const Int16 Copy_FromAuditStoreToMaster = 1;
        public const Int16 Copy_FromMasterToAuditStore = 2;
        public const Int16 Copy_FromExistingAuditStoreToNew = 3;

        /// <summary>
        /// Authorizes the caller for the requested direction, runs the copy, and throws if the
        /// resulting status is not success. For Copy_FromAuditStoreToMaster,
        /// nextActiveStoreDatabaseId is not read: the source is instead the audit store database
        /// associated with this gateway.
        /// </summary>
        [SqlProcedure(Name = "AuditTrailEventDefCopyV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
        string clientVersion,
        Int16 copyDirection,
        int nextActiveStoreDatabaseId,
        out int status)
        {
            status = 0;       // Start of success, since we're not in the audit store.

            CheckVersion(clientVersion);

            // Check that we have permission to manage the AS.
            try
            {
                // Copying into the master requires the right to manage the management database
                // list. The other two directions instead require the right to manage the audit
                // store that owns the target database.
                if (copyDirection == Copy_FromAuditStoreToMaster)
                {
                    // From an audit store to the master.
                    AccessRight accessRight = new AccessRight();
                    if (!accessRight.CanManageManagementDatabaseList)
                    {
                        status = status_NoPermission;
                        RaiseUnauthorizedException("AuditTrailEventDefCopyV2: Not a management database admin.");
                    }
                }
                else
                {
                    // Looks up the target database over the context connection to learn which
                    // audit store owns it. An AuditStoreId of 0 is treated as not found.
                    AuditStoreDatabaseGetByIdV1.Output routine = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure
                        <AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input,
                        AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.
                        ExecuteNonQuery("context connection=true", new AuditStoreDatabaseGetByIdV1.Input(nextActiveStoreDatabaseId));

                    int tempAuditStoreId = routine.AuditStoreId;
                    if (tempAuditStoreId != 0)
                    {
                        AccessRight accessRight = new AccessRight();
                        if (!accessRight.CanManageAuditStore(tempAuditStoreId))
                        {
                            status = status_NoPermission;
                            RaiseUnauthorizedException("AuditTrailEventDefCopyV2: Not allowed to manage audit store databases.");
                        }
                    }
                    else
                    {
                        status = status_NoAuditStore;
                        // This is thrown as a plain Exception, so the SqlException handler below
                        // does not catch it and status keeps status_NoAuditStore.
                        throw new Exception("AuditTrailEventDefCopyV2: Audit Store not found.");
                    }
                }


            }
            catch (SqlException)
            {
                // Database errors during the lookup or the rights check are reported as
                // status_NoAuditStore and rethrown unchanged.
                status = status_NoAuditStore;
                throw;
            }

            // Stays 0 unless a branch below resolves the gateway's associated audit store
            // database.
            int auditStoreDatabaseId = 0;
            if (copyDirection == Copy_FromAuditStoreToMaster)
            {

                // Get an associated audit store to copy the event definitions
                try
                {
                    // 0 means no audit store database is associated with this gateway.
                    auditStoreDatabaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    if (auditStoreDatabaseId == 0)
                    {
                        // audit store does not exist
                        status = status_NoAuditStore;
                        throw new Exception("AuditTrailEventDefCopyV2: Audit Store not found.");
                    }

                    string connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                    if (connectionString == null)
                    {
                        status = status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopyV2: Connection string is empty for AuditDatabaseId:" + auditStoreDatabaseId.ToString());
                    }
                    // Reads the audit store's plain tables and, because dstCopy is "Copy", writes
                    // them straight into the master's Copy tables. For example, AuditTrailProduct
                    // is read and AuditTrailProductCopy is replaced.
                    status = copyEventDefinitions(connectionString, "", "context connection=true", "Copy");
                }
                catch (SqlException)
                {
                    status = status_SqlExceptionStatus;
                    throw;                                  // Throw exception to client so it can distinguish
                }
            }
            else if (copyDirection == Copy_FromMasterToAuditStore)
            {
                // Duplicate all the event definitions to a new copy, remove all existing event
                // definitions not in the 'global' range and then copy over the global event definitions back.
                // Then the new audit copy with updated event definitions is over written onto the old copy
                // inside copyEventDefinition.
                try
                {
                    // The destination here is the caller-chosen database rather than the
                    // associated one.
                    string connectionString = GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);
                    if (connectionString == null)
                    {
                        status = status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopyV2: Connection string is empty for AuditDatabaseId:" + nextActiveStoreDatabaseId.ToString());
                    }
                    // Reads the master's Copy tables. Because dstCopy is empty, the rows are
                    // handed to AuditTrailEventDefCopyToAuditStoreV2 on the target database
                    // instead of being written row by row from here.
                    status = copyEventDefinitions("context connection=true", "Copy", connectionString, "");
                }
                catch (SqlException)
                {
                    status = status_SqlExceptionStatus;
                    throw;                                  // Throw exception to client so it can distinguish
                }
            }
            else if (copyDirection == Copy_FromExistingAuditStoreToNew)
            {
                // Resolved before the try so that the fallback in the catch block can still use
                // it. If it is null, copyEventDefinitions returns -1 and the final status check
                // throws.
                string connectionString = GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);
                try
                {
                    // Get the current Audit Store Database Id
                    auditStoreDatabaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    // Throwing here lands in the catch below, which switches to copying from the
                    // master.
                    if (auditStoreDatabaseId == 0)
                    {
                        // audit store does not exist
                        status = status_NoAuditStore;
                        throw new Exception("The existing audit store is not available.");
                    }

                    string connectionString2 = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                    // Copies the current audit store's plain tables into the new database through
                    // that database's own copy procedure.
                    status = copyEventDefinitions(connectionString2, "", connectionString, "");
                }
                catch (Exception)
                {
                    // The current Audit Store is not available, just copy from master. 
                    try
                    {
                        // Any exception from the attempt above, including the not-found case and
                        // SQL errors, falls back to copying the master's Copy tables into the new
                        // database.
                        status = copyEventDefinitions("context connection=true", "Copy", connectionString, "");
                    }
                    catch (SqlException)
                    {
                        status = status_SqlExceptionStatus;
                        throw;                                  // Throw exception to client so it can distinguish
                    }
                }
            }
            else
            {
                // Any copyDirection outside the three constants ends here.
                status = status_ParameterError;
                throw new Exception("AuditTrailEventDefCopyV2: Parameter error.");
            }

            // This check also catches the -1 that copyEventDefinitions returns when one of its
            // arguments is null.
            if (status != status_Success)
            {
                // Throwing exception rather than using error number so that it can
                // be correlated back to this stored procedure. Returning error number
                // might result in some other procedures using this same error number.
                throw new Exception("Failed to copy event definitions. Status: " + status.ToString());
            }
        }

        /// <summary>
        /// Returns every row of tableName+copy as one FOR XML RAW element per row, each on its own
        /// line. Rows are named after tableName without the suffix, so rows read from
        /// AuditTrailProductCopy come back as AuditTrailProduct elements, and updateTableData can
        /// shred them whatever suffix the destination uses. In RAW mode, NULL columns are left out
        /// of the element's attributes.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static string retrieveTableData(SqlConnection connection, string tableName, string copy)
        {
            string strXmlData = string.Empty;
            StringBuilder outerXmlStringBuilder = new StringBuilder();

            string strQuery = string.Format("SELECT * FROM {0}{1} WITH (NOLOCK) FOR XML RAW ('{0}')", tableName, copy);
            using (var Cmd = new SqlCommand(strQuery, connection))
            {
                using (var xmlReader = Cmd.ExecuteXmlReader())
                {
                    // Moves to the first node. Each ReadOuterXml call then returns one row element
                    // and moves past it, so the loop stops once the reader reaches end of file.
                    xmlReader.Read();
                    while (xmlReader.ReadState != System.Xml.ReadState.EndOfFile)
                    {
                        outerXmlStringBuilder.AppendLine(xmlReader.ReadOuterXml());
                    }
                    strXmlData = outerXmlStringBuilder.ToString();
                }
            }

            return strXmlData;
        }

        /// <summary>
        /// Replaces all rows of tableName+copy with the rows in tblData. It deletes every row,
        /// optionally allows explicit identity values, and inserts by shredding the XML with one
        /// r.value expression per column. It returns status_Success only after every command has
        /// run; SQL errors leave as exceptions instead.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static int updateTableData(SqlConnection connection, string tableName, string copy, bool bIdentity, string tblData)
        {
            int status = status_SqlExceptionStatus;
            string strFullname = string.Format("{0}{1}", tableName, copy);
            // Deleting first leaves the table holding exactly the source rows once the insert
            // finishes.
            string strQuery = "DELETE FROM " + strFullname;

            using (SqlCommand Cmd = new SqlCommand(strQuery, connection))
            {
                Cmd.ExecuteNonQuery();
            }
            // If the copy table has "identity" field
            // Need to turn on identity insert
            if (bIdentity)
            {
                // IDENTITY_INSERT ON lets the INSERT below supply the source's identity values
                // instead of having SQL Server generate new ones.
                strQuery = "SET IDENTITY_INSERT  " + strFullname + " ON";
                using (SqlCommand Cmd = new SqlCommand(strQuery, connection))
                {
                    Cmd.ExecuteNonQuery();
                }
            }

            // Create column name for Insert. We need to do this because name space was
            // being changed from event definitions to copy table for Insert operation.
            string typeName = string.Format("Zalmevik.DirectAudit.GatewayDatabase.Tables.{0}", strFullname);
            // For tableName AuditTrailProduct and copy "Copy", this looks up the class
            // Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailProductCopy. Each key is then
            // used as a column name and each value as the SQL type passed to value().
            Dictionary<string, string> dictionaryOrderedColumns = GetTableColumns(typeName);

            StringBuilder columnStringBuilder = new StringBuilder();
            columnStringBuilder.Append("INSERT INTO ");
            columnStringBuilder.Append(strFullname);
            columnStringBuilder.Append("(");

            // Becomes true after the first column is written, so commas precede every later
            // column. For example, columns A, B and C give "A,B,C".
            bool bFirstTime = false;
            foreach (string columnName in dictionaryOrderedColumns.Keys)
            {
                if (bFirstTime)
                {
                    columnStringBuilder.Append(",");
                }
                if (!bFirstTime)
                {
                    bFirstTime = true;
                }
                columnStringBuilder.Append(columnName);
            }

            // Now the value to insert
            columnStringBuilder.Append(") SELECT ");
            // Walks the same dictionary in the same order, so each extracted value lines up with
            // its column in the INSERT list.
            bFirstTime = false;
            foreach (KeyValuePair<string, string> xPair in dictionaryOrderedColumns)
            {
                if (bFirstTime)
                {
                    columnStringBuilder.Append(",");
                }
                if (!bFirstTime)
                {
                    bFirstTime = true;
                }
                // For a key Name with value nvarchar(100), this emits r.value('@Name[1]',
                // 'nvarchar(100)'). A column missing from a row element, such as one that was NULL
                // at the source, yields NULL.
                columnStringBuilder.AppendFormat("r.value('@{0}[1]', '{1}')", xPair.Key, xPair.Value);
            }


            // The XPath uses the unsuffixed tableName because that is how retrieveTableData named
            // the row elements. The full statement reads INSERT INTO AuditTrailProductCopy(...)
            // SELECT ... FROM @xml.nodes('AuditTrailProduct') t(r).
            columnStringBuilder.AppendFormat(" FROM @xml.nodes('{0}') t(r)", tableName);

            using (SqlCommand Cmd = new SqlCommand(columnStringBuilder.ToString(), connection))
            {

                // The rows travel as a typed xml parameter, which the statement refers to as @xml.
                SqlParameter iParam = new SqlParameter("xml", SqlDbType.Xml);
                iParam.Value = tblData;
                Cmd.Parameters.Add(iParam);
                Cmd.ExecuteNonQuery();

            }

            if (bIdentity)
            {
                // SQL Server allows IDENTITY_INSERT ON for only one table per session at a time,
                // and the next call turns it on for another table, so it is switched off here.
                strQuery = "SET IDENTITY_INSERT  " + strFullname + " OFF";
                using (SqlCommand Cmd = new SqlCommand(strQuery, connection))
                {
                    Cmd.ExecuteNonQuery();
                }
            }

            status = status_Success;
            return status;
        }

        /// <summary>
        /// Moves all six tables from the source to the destination and returns status_Success, or
        /// -1 if any argument is null; SQL errors propagate. srcCopy and dstCopy are suffixes
        /// appended to every table name on their side. All six tables are read and the source
        /// connection is closed before the destination is opened.
        /// </summary>
        private static int copyEventDefinitions(string srcConnectionString, string srcCopy, string dstConnectionString, string dstCopy)
        {
            int status = -1;
            if ((srcCopy == null) || (dstCopy == null) || (srcConnectionString == null) || (dstConnectionString == null))
                return status;

            string tblAuditTrailProductdata = string.Empty;
            string tblAuditTrailCategorydata = string.Empty;
            string tblAuditTrailBaseEventdata = string.Empty;
            string tblAuditTrailParameterdata = string.Empty;
            string tblAuditTrailEventStringsdata = string.Empty;
            string tblAuditTrailLookupEventGroupdata = string.Empty;

            // Retrieve all the table data from the source sql server
            using (var srcConnection = new SqlConnection(srcConnectionString))
            {
                srcConnection.Open();

                tblAuditTrailProductdata = retrieveTableData(srcConnection, "AuditTrailProduct", srcCopy);
                tblAuditTrailCategorydata = retrieveTableData(srcConnection, "AuditTrailCategory", srcCopy);
                tblAuditTrailBaseEventdata = retrieveTableData(srcConnection, "BaseAuditTrailEvent", srcCopy);
                tblAuditTrailParameterdata = retrieveTableData(srcConnection, "AuditParameter", srcCopy);
                tblAuditTrailEventStringsdata = retrieveTableData(srcConnection, "AuditEventStrings", srcCopy);
                tblAuditTrailLookupEventGroupdata = retrieveTableData(srcConnection, "BaseAuditEventGroup", srcCopy);
            }


            // Update data into the destination

            // Since this one intended to use copy table directly, called C# function directly
            if ((string.Equals("AuditTrailProduct" + dstCopy, "AuditTrailProductCopy", StringComparison.OrdinalIgnoreCase)) ||
                (string.Equals("AuditTrailCategory" + dstCopy, "AuditTrailCategoryCopy", StringComparison.OrdinalIgnoreCase)) ||
                (string.Equals("BaseAuditTrailEvent" + dstCopy, "BaseAuditTrailEventCopy", StringComparison.OrdinalIgnoreCase)) ||
                (string.Equals("AuditParameter" + dstCopy, "AuditParameterCopy", StringComparison.OrdinalIgnoreCase)) ||
                (string.Equals("AuditEventStrings" + dstCopy, "AuditEventStringsCopy", StringComparison.OrdinalIgnoreCase)) ||
                (string.Equals("BaseAuditEventGroup" + dstCopy, "BaseAuditEventGroupCopy", StringComparison.OrdinalIgnoreCase)))
            {
                // The condition above holds exactly when dstCopy equals "Copy" in any letter case,
                // because every test compares the same suffix. In that case the rows are written
                // directly into the destination's Copy tables.
                using (var dstConnection = new SqlConnection(dstConnectionString))
                {
                    dstConnection.Open();

                    // The transaction is started with plain T-SQL on this connection, so every
                    // DELETE and INSERT that updateTableData issues on it belongs to the
                    // transaction.
                    using (SqlCommand Cmd = new SqlCommand("BEGIN TRANSACTION", dstConnection))
                    {
                        Cmd.ExecuteNonQuery();
                    }
                    try
                    {
                        // Identity insert is enabled for products, categories, base events and
                        // event groups, but not for parameters or event strings. Each call's
                        // status overwrites the previous one, since failures arrive as exceptions
                        // rather than statuses.
                        status = updateTableData(dstConnection, "AuditTrailProduct", dstCopy, true, tblAuditTrailProductdata);
                        status = updateTableData(dstConnection, "AuditTrailCategory", dstCopy, true, tblAuditTrailCategorydata);
                        status = updateTableData(dstConnection, "BaseAuditTrailEvent", dstCopy, true, tblAuditTrailBaseEventdata);
                        status = updateTableData(dstConnection, "AuditParameter", dstCopy, false, tblAuditTrailParameterdata);
                        status = updateTableData(dstConnection, "AuditEventStrings", dstCopy, false, tblAuditTrailEventStringsdata);
                        status = updateTableData(dstConnection, "BaseAuditEventGroup", dstCopy, true, tblAuditTrailLookupEventGroupdata);

                        using (SqlCommand Cmd = new SqlCommand("COMMIT TRANSACTION", dstConnection))
                        {
                            Cmd.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        try
                        {
                            // Rolls back only if a transaction is still open, and turns
                            // IDENTITY_INSERT off for the four identity tables so the session is
                            // not left with one still on. Errors from this cleanup are ignored.
                            string resetQuery = "IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION; "
                                + "SET IDENTITY_INSERT AuditTrailProduct" + dstCopy + " OFF; "
                                + "SET IDENTITY_INSERT AuditTrailCategory" + dstCopy + " OFF; "
                                + "SET IDENTITY_INSERT BaseAuditTrailEvent" + dstCopy + " OFF; "
                                + "SET IDENTITY_INSERT BaseAuditEventGroup" + dstCopy + " OFF;";
                            using (SqlCommand Cmd = new SqlCommand(resetQuery, dstConnection))
                            {
                                Cmd.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException)
                        {
                        }
                        // Rethrows the original failure, not any cleanup error.
                        throw;
                    }
                }
            }
            else
            {
                // Destination is real tables
                using (var dstConnection = new SqlConnection(dstConnectionString))
                {
                    dstConnection.Open();

                    // Call the stored procedure at destination.
                    string procname = "AuditTrailEventDefCopyToAuditStoreV2";
                    // Otherwise, the destination's AuditTrailEventDefCopyToAuditStoreV2 procedure
                    // receives the six XML strings and applies them itself. Its outcome is not
                    // read back here beyond any exception it raises.
                    using (SqlCommand Cmd = CreateCommand(dstConnection, procname, true))
                    {
                        Cmd.Parameters.Add(new SqlParameter("@AuditTrailProductData", tblAuditTrailProductdata));
                        Cmd.Parameters.Add(new SqlParameter("@AuditTrailCategoryData", tblAuditTrailCategorydata));
                        Cmd.Parameters.Add(new SqlParameter("@AuditTrailBaseEventData", tblAuditTrailBaseEventdata));
                        Cmd.Parameters.Add(new SqlParameter("@AuditTrailParameterData", tblAuditTrailParameterdata));
                        Cmd.Parameters.Add(new SqlParameter("@AuditTrailEventStringsData", tblAuditTrailEventStringsdata));
                        Cmd.Parameters.Add(new SqlParameter("@AuditTrailLookupEventGroupData", tblAuditTrailLookupEventGroupdata));
                        Cmd.ExecuteNonQuery();
                    }
                }

            }
            // Reached only when neither branch threw.
            status = status_Success;
            return status;
        }
    }
}
