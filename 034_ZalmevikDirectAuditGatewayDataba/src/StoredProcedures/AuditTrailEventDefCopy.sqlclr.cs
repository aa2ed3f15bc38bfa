/*
 * Copies six event-definition tables between the local database reached through the context
 * connection and audit store databases, in one of three directions chosen by copyDirection.
 * StoredProcedure first checks the caller's rights, then resolves the source and destination
 * connection strings and passes them to copyEventDefinitions. That method reads every source table
 * into memory through retrieveTableData. It then either rewrites the local Copy tables inside one
 * transaction through updateTableData, or packs each table with BinarySerialize and hands the
 * blobs to the AuditTrailEventDefCopyToAuditStore procedure on the destination. Any non-zero final
 * status is turned into an exception.
 */
#define CODE_ANALYSIS

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Collections = System.Collections;
    using Data = System.Data;
    using Diagnostics = System.Diagnostics;
    using IO = System.IO;
    using Runtime = System.Runtime;
    using Security = System.Security;
    using System.Data.SqlClient;
    using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;

    /// <summary>
    /// Stored procedure to copy event definition from audit store to master or from master to audit store.
    /// </summary>
    public class AuditTrailEventDefCopy : GatewayStoredProcedure<AuditTrailEventDefCopy, AuditTrailEventDefCopy.Input, AuditTrailEventDefCopy.Output, AuditTrailEventDefCopy.Variables>
    {
        /// <summary>
        /// Stored procedure variables. NOTE: These enum literal names MUST match the corresponding
        /// parameter names (not including prefix) in the corresponding stored procedure.
        /// </summary>
        public enum Variables
        {
            /// <summary>Copy trail to parameter</summary>
            [Variable(Direction.Input)]
            CopyDirection,

            /// <summary>Next audit store database id</summary>
            [Variable(Direction.Input)]
            NextActiveStoreDatabaseId,

            /// <summary>Stored procedure return status</summary>
            [Variable(Direction.Output)]
            Status
        };

        /// <summary>
        /// Input mappings
        /// </summary>
        public struct Input
        {
            /// <summary>Copy Direction</summary>
            [InputMapping(0)]
            public Int16 CopyDirection;

            /// <summary>Database ID</summary>
            [InputMapping(1)]
            public Int32 NextActiveStoreDatabaseId;

            /// <summary>Input constructor</summary>
            /// <param name="copyDirection">Copy Direction</param>
            /// <param name="nextActiveStoreDatabaseId">Database ID</param>
            public Input(
                Int16 copyDirection,
                Int32 nextActiveStoreDatabaseId)
            {
                this.CopyDirection = copyDirection;
                this.NextActiveStoreDatabaseId = nextActiveStoreDatabaseId;
            }
        }

        /// <summary>
        /// Output mappings
        /// </summary>
        public struct Output
        {
            /// <summary>Stored procedure status flag</summary>
            [OutputMapping(2, SqlDbType.SmallInt)]
            public Int16 Status;
        }

        /// <summary>
        /// Status codes reported through the status out parameter. 0 means success and failures are
        /// negative; any non-zero value at the end makes the procedure throw.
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
        /// These are the accepted copyDirection values. Any other value reaches the parameter-error
        /// branch, but only after the audit store permission check for nextActiveStoreDatabaseId
        /// has passed.
        /// </summary>
        public const Int16 Copy_FromAuditStoreToMaster = 1;
        public const Int16 Copy_FromMasterToAuditStore = 2;
        public const Int16 Copy_FromExistingAuditStoreToNew = 3;

        /// <summary>
        /// Stored procedure entry
        /// </summary>
        /// <param name="clientVersion">Call Side Client Version</param>
        /// <param name="copyDirection">Copy Direction</param>
        /// <param name="nextActiveStoreDatabaseId">Audit Store Database Id</param>
        /// <param name="status">A return parameter to indicate if the operation is successful</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditTrailEventDefCopy")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Int16 copyDirection, Int32 nextActiveStoreDatabaseId,
            out Int32 status)
        {
            // status starts as success, and each failure branch overwrites it before throwing.
            status = AuditTrailEventDefCopy.status_Success;

            // Check version compatibility
            CheckVersion(clientVersion);


            // Check Permission Here
            try
            {
                // The permission check runs before any copy. Direction 1 writes into the local
                // database and needs management-database-list rights. Every other value, valid or
                // not, needs manage rights on the audit store that owns nextActiveStoreDatabaseId.
                if (copyDirection == Copy_FromAuditStoreToMaster)
                {
                    AccessRight rights = new AccessRight();
                    if (rights.CanManageManagementDatabaseList == false)
                    {
                        status = AuditTrailEventDefCopy.status_NoPermission;
                        AuditTrailEventDefCopy.RaiseUnauthorizedException("AuditTrailEventDefCopy: Not a management database admin.");
                    }

                }
                else
                {
                    // This looks up, over the caller's context connection, which audit store owns
                    // the target database. An AuditStoreId of 0 is treated as not found.
                    AuditStoreDatabaseGetById.Output auditStoreDatabaseGetOut =
                         AuditStoreDatabaseGetById.ExecuteNonQuery(
                             "context connection=true",
                             new AuditStoreDatabaseGetById.Input(nextActiveStoreDatabaseId));
                    int AuditStoreId = auditStoreDatabaseGetOut.AuditStoreId;
                    if (AuditStoreId != 0)
                    {
                        AccessRight rights = new AccessRight();
                        if (rights.CanManageAuditStore(AuditStoreId) == false)
                        {
                            status = AuditTrailEventDefCopy.status_NoPermission;
                            AuditTrailEventDefCopy.RaiseUnauthorizedException("AuditTrailEventDefCopy: Not allowed to manage audit store databases.");
                        }
                    }
                    else
                    {
                        status = AuditTrailEventDefCopy.status_NoAuditStore;
                        throw new Exception("AuditTrailEventDefCopy: Audit Store not found.");
                    }
                }

            }
            catch (SqlException)
            {
                // A SQL failure during the permission lookup is reported as status_NoAuditStore,
                // whatever its cause.
                status = AuditTrailEventDefCopy.status_NoAuditStore;
                throw;
            }

            int oldStoreDatabase = 0;
            string connectionString = null;
            // Direction 1 copies from the audit store database currently associated with the local
            // database into the local Copy tables.
            if (copyDirection == Copy_FromAuditStoreToMaster)
            {
                try
                {
                    // we need to find out the previous store id
                    oldStoreDatabase = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    // GetAssociatedAuditStoreDatabase returning 0 means there is no current store
                    // to copy from.
                    if (oldStoreDatabase == 0)
                    {
                        status = AuditTrailEventDefCopy.status_NoAuditStore;
                        throw new Exception("AuditTrailEventDefCopy: Audit Store not found.");
                    }

                    connectionString = AuditTrailEventDefCopy.GetAuditStoreDatabaseConnectionString(oldStoreDatabase);
                    if (connectionString == null)
                    {
                        status = AuditTrailEventDefCopy.status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopy: Connection string is empty for AuditDatabaseId:" + oldStoreDatabase);
                    }

                    // The source is the audit store's unsuffixed tables. The destination suffix
                    // Copy sends copyEventDefinitions down its transactional table-writing path on
                    // the context connection.
                    status = copyEventDefinitions(connectionString, "", // copy from audit store
                                                      "context connection=true", "Copy");  // copy to master db

                }
                catch (SqlException)
                {
                    status = AuditTrailEventDefCopy.status_SqlExceptionStatus;
                    throw;
                }
            }
            else if (copyDirection == Copy_FromMasterToAuditStore)
            {
                try
                {
                    // Direction 2 pushes the local Copy tables into the database named by
                    // nextActiveStoreDatabaseId.
                    connectionString = AuditTrailEventDefCopy.GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);
                    if (connectionString == null)
                    {
                        status = AuditTrailEventDefCopy.status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopy: Connection string is empty for AuditDatabaseId:" + nextActiveStoreDatabaseId);
                    }

                    // An empty dstCopy makes copyEventDefinitions hand the data to the
                    // destination's import procedure instead of writing tables directly.
                    status = copyEventDefinitions("context connection=true", "Copy",    // copy from master db
                                                      connectionString, "");    // copy to audit store
                }
                catch (SqlException)
                {
                    status = AuditTrailEventDefCopy.status_SqlExceptionStatus;
                    throw;
                }
            }
            else if (copyDirection == Copy_FromExistingAuditStoreToNew)
            {
                // The destination string is resolved outside the try, so a failure here propagates
                // without the fallback below. If it is null, copyEventDefinitions returns
                // status_NoProductID (-1) and the final check throws with Status: -1.
                string connectionDstString = AuditTrailEventDefCopy.GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);
                try
                {
                    // we need to find out the previous store id
                    oldStoreDatabase = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    if (oldStoreDatabase == 0)
                    {
                        status = AuditTrailEventDefCopy.status_NoAuditStore;
                        throw new Exception("The existing audit store is not available.");
                    }

                    connectionString = AuditTrailEventDefCopy.GetAuditStoreDatabaseConnectionString(oldStoreDatabase);
                    if (connectionString == null)
                    {
                        // This throw does not leave the procedure; it only sends control to the
                        // fallback below.
                        throw new Exception("The existing audit store has no connection string.");
                    }

                    // from current audit store to the new audit store
                    status = copyEventDefinitions(connectionString, "",      // copy from audit store
                                                     connectionDstString, "");   // copy to audit store
                }
                catch (Exception)
                {
                    // Any exception from the store-to-store attempt falls back to copying from the
                    // local Copy tables into the new store. That includes the not-found and
                    // missing-string cases and failures inside the copy itself. The status set
                    // before those throws is replaced by this copy's result.
                    try
                    {
                        status = copyEventDefinitions("context connection=true", "Copy", // copy from master db
                                                         connectionDstString, "");  // copy to audit store
                    }
                    catch (SqlException)
                    {
                        // Only a SQL failure in the fallback sets status; other exceptions
                        // propagate with status as it was.
                        status = AuditTrailEventDefCopy.status_SqlExceptionStatus;
                        throw;
                    }
                }
            }
            else
            {
                status = AuditTrailEventDefCopy.status_ParameterError;
                throw new Exception("AuditTrailEventDefCopy: Parameter error.");
            }
            // copyEventDefinitions returns status_NoProductID (-1) without throwing when any
            // argument is null, so this is where that case becomes an error.
            if (status != 0)
            {
                throw new Exception("Failed to copy event definitions. Status: " + status);
            }
        }

        /// <summary>
        /// Reads every row of tableName with NOLOCK, so no shared locks are taken, into a list of
        /// dictionaries keyed by column name; NULL columns hold DBNull.Value. Table names reaching
        /// here are built only from fixed literals in copyEventDefinitions plus an empty or Copy
        /// suffix.
        /// </summary>
        [Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static List<Dictionary<string, object>> retrieveTableData(SqlConnection connection, string tableName)
        {
            List<Dictionary<string, object>> tblData =
                           new List<Dictionary<string, object>>();
            
            string commandStr = String.Format("SELECT * FROM {0} WITH (NOLOCK)", tableName);

            using (SqlCommand cmd = new SqlCommand(commandStr, connection))
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> row =
                                   new Dictionary<string, object>();

                        for (int fieldCount = 0; fieldCount < reader.FieldCount; fieldCount++)
                        {
                            row.Add(reader.GetName(fieldCount), reader[fieldCount]);
                        }

                        tblData.Add(row);
                    }
                }
            }

            return tblData;
        }

        /// <summary>Delete all rows from the specified target table and insert rows from the source.</summary>
        /// <param name="tableName">The target table</param>
        /// <param name="bIdentity">whether the table has a identity column</param>
        /// <param name="tblData">The source table data retrieved from database</param>
        /// <returns>updating status</returns>
        [Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static int updateTableData(SqlConnection connection, string tableName, bool bIdentity, List<Dictionary<string, object>> tblData)
        {
            // Any failing statement throws out of the method, so whenever it returns at all the
            // returned value is status_Success.
            int status = status_SqlExceptionStatus;
            //truncate the store table
            string commandStr = "DELETE FROM " + tableName;

            // All rows are deleted first. Under copyEventDefinitions' transaction, a rollback
            // after a later failure brings them back.
            using (SqlCommand command = new SqlCommand(commandStr, connection))
            {
                command.ExecuteNonQuery();
            }


            // Identity columns reject explicit values unless IDENTITY_INSERT is ON, so this lets
            // the source identity values be inserted unchanged.
            if (bIdentity)
            {
                commandStr = "SET IDENTITY_INSERT  " + tableName + " ON";

                using (SqlCommand cmd = new SqlCommand(commandStr, connection))
                {
                    cmd.ExecuteNonQuery();
                }

            }

            // The column list comes from the first row only, since every row came from one reader
            // and has the same keys. With no rows the list stays empty and no INSERT is ever
            // executed, so the table is simply left empty.
            Collections.ArrayList arHeader = new Collections.ArrayList();

            foreach (Dictionary<string, object> rowData in tblData)
            {
                foreach (KeyValuePair<string, object> fieldData in rowData)
                {
                    arHeader.Add(fieldData.Key);
                }
                break;
            }

            //insert data into the table
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("INSERT INTO ");
            sb.Append(tableName);
            sb.Append("(");

            // bFirst turns true after the first column so a comma precedes every later one.
            // Columns Id and Name give INSERT INTO T(Id,Name) VALUES(@Id,@Name).
            bool bFirst = false;

            foreach (string strHeader in arHeader)
            {

                if (bFirst)
                {
                    sb.Append(",");
                }

                if (bFirst == false)
                {
                    bFirst = true;
                }

                sb.Append(strHeader);

            }

            sb.Append(") VALUES(");


            // The flag is reset so the VALUES list gets the same comma placement as the column
            // list.
            bFirst = false;

            foreach (string strHeader in arHeader)
            {

                if (bFirst)
                {
                    sb.Append(",");
                }

                if (bFirst == false)
                {
                    bFirst = true;
                }

                sb.Append("@");
                sb.Append(strHeader);
            }

            sb.Append(")");

            //Create a command and process the insert
            foreach (Dictionary<string, object> rowData in tblData)
            {
                // A fresh command is built per row, binding each value, including DBNull, to a
                // parameter named after its column.
                using (SqlCommand command = new SqlCommand(sb.ToString(), connection))
                {
                    //specify the parameter to avoid the SQL injection

                    foreach (KeyValuePair<string, object> fieldData in rowData)
                    {
                        command.Parameters.Add(
                            new SqlParameter("@" + fieldData.Key, fieldData.Value));
                    }

                    //execute the insert statement to write the data to the table
                    command.ExecuteNonQuery();
                }
            }

            // SQL Server allows IDENTITY_INSERT ON for only one table per session, so it must be
            // turned off before the next table in the sequence can turn it on.
            if (bIdentity)
            {
                commandStr = "SET IDENTITY_INSERT  " + tableName + " OFF";

                using (SqlCommand cmd = new SqlCommand(commandStr, connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            status = status_Success;
            return status;
        }

        /// <summary>
        /// Packs table data into one blob. Each row dictionary is serialized with BinaryFormatter
        /// into its own byte array, then the array of those byte arrays is serialized again. A null
        /// list returns a new 1024-byte array, and an empty list serializes an empty array.
        /// </summary>
        private static byte[] BinarySerialize(List<Dictionary<string, object>> tblData)
        {
            byte[] bSerial = new byte[1024];
            if (tblData == null)
            {
                return bSerial;
            }

            List<byte[]> rowSerialData = new List<byte[]>();
            foreach( Dictionary<string, object> rowData in tblData)
            {
                using (IO::MemoryStream ms = new System.IO.MemoryStream())
                {
                    Runtime::Serialization.Formatters.Binary.BinaryFormatter bf2 = new Runtime::Serialization.Formatters.Binary.BinaryFormatter();
                    bf2.Serialize(ms, rowData);

                    rowSerialData.Add(ms.GetBuffer());
                }
            }

            using (IO::MemoryStream ms = new System.IO.MemoryStream())
            {
                Runtime::Serialization.Formatters.Binary.BinaryFormatter bf = new Runtime::Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(ms, rowSerialData.ToArray());

                bSerial = ms.GetBuffer();
            }

            return bSerial;
        }

        /// <remarks>
        /// copyEventDefinitions() copies the DirectAudit event definition from the audit store to master database
        /// and vice versa.
        /// </remarks>
        /// <param name="srcConnectionString">
        /// This parameter specifies source database connection string.
        /// </param>
        /// <param name="srcCopy">
        /// Checking if we are copying from the local DB.  
        /// If we are using a source database it 
        /// will be different for an audit store or if we are copying from the local database
        /// audit store then the value should be empty.
        /// </param>
        /// <param name="dstConnectionString">
        /// This parameter specifies destination database connection string.
        /// </param>
        /// <param name="dstCopy">
        /// If we are copying to the local audit store then we use COPY.  
        /// It will be differnt for a store DB and will be left blank for local database.
        /// </param>
        /// <returns>
        /// A returned integer is used to specify the return status of copyEventDefinition.
        /// </returns>
        private static int copyEventDefinitions(string srcConnectionString, string srcCopy,
                                       string dstConnectionString, string dstCopy)
        {
            // This value is returned when any argument is null, before any connection is opened.
            int status = status_NoProductID;

            if (srcCopy == null || dstCopy == null || srcConnectionString == null || dstConnectionString == null)
            {
                return (status);
            }

            List<Dictionary<string, object>> prodRetData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> catRetData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> evtRetData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> parRetData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> strRetData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> grpRetData = new List<Dictionary<string, object>>();

            // All six source tables are read and the source connection is closed before the
            // destination is opened, so every table is held in memory at once.
            using (SqlConnection srcConnection = new SqlConnection(srcConnectionString))
            {
                srcConnection.Open();

                prodRetData = retrieveTableData(srcConnection, "AuditTrailProduct" + srcCopy);
                catRetData = retrieveTableData(srcConnection, "AuditTrailCategory" + srcCopy);
                evtRetData = retrieveTableData(srcConnection, "BaseAuditTrailEvent" + srcCopy);
                parRetData = retrieveTableData(srcConnection, "AuditParameter" + srcCopy);
                strRetData = retrieveTableData(srcConnection, "AuditEventStrings" + srcCopy);
                grpRetData = retrieveTableData(srcConnection, "BaseAuditEventGroup" + srcCopy);
            }

            // Each comparison is true exactly when dstCopy equals Copy, ignoring case. Copy
            // therefore selects direct table writes, and any other suffix, including the empty
            // one, selects the import procedure.
            if (String.Equals("AuditTrailProduct" + dstCopy, "AuditTrailProductCopy", StringComparison.OrdinalIgnoreCase) ||
                String.Equals("AuditTrailCategory" + dstCopy, "AuditTrailCategoryCopy", StringComparison.OrdinalIgnoreCase) ||
                String.Equals("BaseAuditTrailEvent" + dstCopy, "BaseAuditTrailEventCopy", StringComparison.OrdinalIgnoreCase) ||
                String.Equals("AuditParameter" + dstCopy, "AuditParameterCopy", StringComparison.OrdinalIgnoreCase) ||
                String.Equals("AuditEventStrings" + dstCopy, "AuditEventStringsCopy", StringComparison.OrdinalIgnoreCase) ||
                String.Equals("BaseAuditEventGroup" + dstCopy, "BaseAuditEventGroupCopy", StringComparison.OrdinalIgnoreCase))
            {
                using (SqlConnection dstConnection = new SqlConnection(dstConnectionString))
                {
                    dstConnection.Open();

                    // The explicit transaction makes the six delete-and-insert passes succeed or
                    // fail together on the destination.
                    using (SqlCommand beginCommand = new SqlCommand("BEGIN TRANSACTION", dstConnection))
                    {
                        beginCommand.ExecuteNonQuery();
                    }
                    try
                    {
                        // Tables are written in this fixed order, with IDENTITY_INSERT used for
                        // all but AuditParameter and AuditEventStrings. Each returned status
                        // overwrites the previous one.
                        status = updateTableData(dstConnection, "AuditTrailProduct" + dstCopy, true, prodRetData);
                        status = updateTableData(dstConnection, "AuditTrailCategory" + dstCopy, true, catRetData);
                        status = updateTableData(dstConnection, "BaseAuditTrailEvent" + dstCopy, true, evtRetData);
                        status = updateTableData(dstConnection, "AuditParameter" + dstCopy, false, parRetData);
                        status = updateTableData(dstConnection, "AuditEventStrings" + dstCopy, false, strRetData);
                        status = updateTableData(dstConnection, "BaseAuditEventGroup" + dstCopy, true, grpRetData);
                        using (SqlCommand commitCommand = new SqlCommand("COMMIT TRANSACTION", dstConnection))
                        {
                            commitCommand.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        // The transaction is rolled back only if one is still open, then the
                        // original exception is rethrown.
                        using (SqlCommand rollbackCommand = new SqlCommand("IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION", dstConnection))
                        {
                            rollbackCommand.ExecuteNonQuery();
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

                    // Each table becomes one varbinary blob, so this side never touches the
                    // destination tables directly.
                    byte[] prodBinData = BinarySerialize(prodRetData);
                    byte[] catBinData = BinarySerialize(catRetData);
                    byte[] evtBinData = BinarySerialize(evtRetData);
                    byte[] parBinData = BinarySerialize(parRetData);
                    byte[] grpBinData = BinarySerialize(grpRetData);
                    byte[] strBinData = BinarySerialize(strRetData);

                    string commandImportData = "AuditTrailEventDefCopyToAuditStore";

                    // AuditTrailEventDefCopyToAuditStore on the destination receives one blob per
                    // table and is responsible for unpacking them.
                    using (SqlCommand command = CreateCommand(dstConnection, commandImportData, true))
                    {
                        //specify the parameter to avoid the SQL injection

                        //product parameters elements
                        command.Parameters.Add(new SqlParameter("@AuditTrailProductData", prodBinData));
                        command.Parameters.Add(new SqlParameter("@AuditTrailCategoryData", catBinData));
                        command.Parameters.Add(new SqlParameter("@AuditTrailBaseEventData", evtBinData));
                        command.Parameters.Add(new SqlParameter("@AuditTrailParameterData", parBinData));
                        command.Parameters.Add(new SqlParameter("@AuditTrailEventStringsData", strBinData));
                        command.Parameters.Add(new SqlParameter("@AuditTrailLookupEventGroupData", grpBinData));

                        //execute the stored procedure to write the data to the tables
                        command.ExecuteNonQuery();
                    }

                }
            }
            // Reaching this point means no step threw, so success is returned regardless of the
            // intermediate statuses.
            status = status_Success;
            return (status);
        }
    }
}
