/*
 * Copies six event-definition tables between the management database, reached over the context
 * connection, and an audit store database, in the direction chosen by copyDirection.
 * StoredProcedure first checks the client version and the caller's rights. It then resolves
 * connection strings and hands source and destination to copyEventDefinitions. That method reads
 * every source row into column-name/value dictionaries through retrieveTableData. When the
 * destination suffix is "Copy" it replaces the tables row by row with updateTableData; otherwise
 * it serializes each table with BinarySerialize and passes all six to a stored procedure on the
 * destination in one call. A status other than zero at the end becomes an exception.
 */
#define CODE_ANALYSIS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.SqlServer.Server;
using System.Text;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Input, Output and Variables describe the procedure's parameters by position: positions 0 and
    /// 1 are inputs and position 2 is the output status.
    /// </summary>
    public class AuditTrailEventDefCopy
        : GatewayStoredProcedure<AuditTrailEventDefCopy, AuditTrailEventDefCopy.Input, AuditTrailEventDefCopy.Output, AuditTrailEventDefCopy.Variables>
    {
        #region Stored Procedure's Input/Output structures definitions
        /// <summary>
        /// Holds the two parameters of StoredProcedure that follow clientVersion, in the order
        /// given by their InputMapping positions.
        /// </summary>
        public struct Input
        {
            // Please map this input memeber to the position of your stored procedure's input variable (starting from 0)
            [InputMapping(0)]
            public short CopyDirection;

            // Please map this input memeber to the position of your stored procedure's input variable (starting from 0)
            [InputMapping(1)]
            public int NextActiveStoreDatabaseId;

            public Input(
                short copyDirection,
                int nextActiveStoreDatabaseId)
            {
                this.CopyDirection = copyDirection;
                this.NextActiveStoreDatabaseId = nextActiveStoreDatabaseId;
            }
        }

        public struct Output
        {
            // Please map this output memeber to the position of your stored procedure's output variable (starting from 0),
            // and indicate the database type when necessary
            [OutputMapping(2, SqlDbType.SmallInt)]
            public short Status;     //0: success, other: error code
        }

        #region Variables
        /// <summary>
        /// This must contain all the variables defined in the stored procedure.
        /// The following attribute is a must for each variable, for runtime and designtime usage:
        /// [Variable(Direction.Input)]
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Each value here must equal the InputMapping or OutputMapping position of the
            /// matching member above.
            /// </summary>
            [Variable(Direction.Input)]
            CopyDirection = 0,
            [Variable(Direction.Input)]
            NextActiveStoreDatabaseId = 1,
            [Variable(Direction.Output)]
            Status = 2,
        }
        #endregion
        #endregion

        #region Stored Procedure's state code
        /// <summary>
        /// Status codes reported through the status output; zero is success and every failure code
        /// is negative.
        /// </summary>
        const int status_Success = 0;
        const int status_NoProductID = -1;
        const int status_NoCategoryID = -2;
        const int status_SqlExceptionStatus = -3;
        const int status_NoEventDefinitionID = -4;
        const int status_NoAuditEventID = -5;
        const int status_NoAuditStringID = -6;
        const int status_ParameterError = -7;
        const int status_NoAuditStore = -8;
        const int status_DatabaseNotAvailable = -9;
        const int status_NoPermission = -10;
        const int status_NoConnectionString = -11;
        #endregion

        /// <summary>
        /// Accepted values for copyDirection; any other value ends with status_ParameterError (-7)
        /// and an exception.
        /// </summary>
        public const short Copy_FromAuditStoreToMaster = 1;
        public const short Copy_FromMasterToAuditStore = 2;
        public const short Copy_FromExistingAuditStoreToNew = 3;

        /// <summary>
        /// Runs in three phases: a permission check, the copy in the chosen direction, then a final
        /// check that turns a non-zero status into an exception. Each failure path sets status
        /// before it throws.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "AuditTrailEventDefCopy")]
        public static void StoredProcedure(
            string  clientVersion,          // procedure client program version
            short copyDirection,
            int nextActiveStoreDatabaseId,
            out int status
            )
        {
            status = status_Success;

            // The version check comes before any database access.
            CheckVersion(clientVersion);

            try
            {
                // Direction 1 writes into the management database itself, so it needs management
                // database admin rights. Every other value, including invalid ones, looks up the
                // audit store that owns nextActiveStoreDatabaseId and checks rights on that store.
                // This means an invalid direction still goes through this lookup before it is
                // rejected.
                if (copyDirection == Copy_FromAuditStoreToMaster)
                {
                    // Management database sync is allowed to management database admins
                    AccessRight right = new AccessRight();
                    if (!right.CanManageManagementDatabaseList)
                    {
                        status = status_NoPermission;
                        RaiseUnauthorizedException("AuditTrailEventDefCopy: Not a management database admin.");
                    }
                }
                else
                {
                    // The lookup runs over the context connection; an AuditStoreId of 0 is treated
                    // as not found.
                    AuditStoreDatabaseGetByIdV1.Output storedb
                        = (AuditStoreDatabaseGetByIdV1.Output)AuditStoreDatabaseGetByIdV1.ExecuteNonQuery("context connection=true", new AuditStoreDatabaseGetByIdV1.Input(nextActiveStoreDatabaseId));
                    int auditStoreId = storedb.AuditStoreId;
                    if (auditStoreId == 0)
                    {
                        status = status_NoAuditStore;
                        throw new Exception("AuditTrailEventDefCopy: Audit Store not found.");
                    }

                    // Check permission to see if it is allow to management audit/managemnt databases
                    AccessRight right = new AccessRight();
                    if (!right.CanManageAuditStore(auditStoreId))
                    {
                        status = status_NoPermission;
                        RaiseUnauthorizedException("AuditTrailEventDefCopy: Not allowed to manage audit store databases.");
                    }
                }
            }
            catch (SqlException)
            {
                // A SqlException from the lookup or the rights checks is reported as
                // status_NoAuditStore (-8) and rethrown; other exceptions pass through with
                // whatever status was already set.
                status = status_NoAuditStore;
                throw;
            }

            // Holds the audit database id associated with the current context; only directions 1
            // and 3 use it.
            int localtargetdb = 0;
            if (copyDirection == Copy_FromAuditStoreToMaster)
            { // from associated audit store into managemnt database
                try
                {
                    // The source is the audit database associated with this management database; a
                    // result of 0 is treated as none.
                    localtargetdb = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    if (localtargetdb == 0)
                    {
                        status = status_NoAuditStore;
                        throw new Exception("AuditTrailEventDefCopy: Audit Store not found.");
                    }
                    string auditDBConnString = GetAuditStoreDatabaseConnectionString(localtargetdb);
                    if (auditDBConnString == null)
                    {
                        status = status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopy: Connection string is empty for AuditDatabaseId:" + localtargetdb);
                    }
                    // Reads the plain-named tables of the audit database and writes the
                    // Copy-suffixed ones of the context database, for example AuditTrailProduct
                    // into AuditTrailProductCopy.
                    status = copyEventDefinitions(auditDBConnString, "", "context connection=true", "Copy");
                }
                catch (SqlException)
                {
                    status = status_SqlExceptionStatus;
                    throw;
                }
            }
            else if (copyDirection == Copy_FromMasterToAuditStore)
            { // from management database into associated audit store database 
                try
                {
                    string auditDBConnString = GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);
                    if (auditDBConnString == null)
                    {
                        status = status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopy: Connection string is empty for AuditDatabaseId:" + nextActiveStoreDatabaseId);
                    }
                    // This is the reverse of direction 1. It reads the context database's Copy
                    // tables and sends them to the database chosen by nextActiveStoreDatabaseId.
                    // Because dstCopy is empty, copyEventDefinitions takes its serialized branch.
                    status = copyEventDefinitions("context connection=true", "Copy", auditDBConnString, "");
                }
                catch (SqlException)
                {
                    status = status_SqlExceptionStatus;
                    throw;
                }
            }
            else if (copyDirection == Copy_FromExistingAuditStoreToNew)
            { // from existing audit store database into the new audit store database
                // This is resolved outside the try so that the fallback in the catch can still use
                // it.
                string auditDBConnString = GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);
                try
                {
                    localtargetdb = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    if (localtargetdb == 0)
                    {
                        status = status_NoAuditStore;
                        throw new Exception("The existing audit store is not available.");
                    }
                    string oldAuditDBConnString = GetAuditStoreDatabaseConnectionString(localtargetdb);
                    // Both ends are audit databases with plain table names, so both suffixes are
                    // empty and the serialized path is used.
                    status = copyEventDefinitions(oldAuditDBConnString, "", auditDBConnString, "");
                }
                catch (Exception)
                {
                    // If anything in the try throws, including the missing-database case, the new
                    // database is filled from the context database's Copy tables instead. Only a
                    // SqlException from this fallback sets status_SqlExceptionStatus and
                    // propagates.
                    try
                    {
                        status = copyEventDefinitions("context connection=true", "Copy", auditDBConnString, "");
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
                // Reached only for values other than 1, 2 and 3, after the permission check in the
                // else branch above has already run.
                status = status_ParameterError;
                throw new Exception("AuditTrailEventDefCopy: Parameter error.");
            }

            // copyEventDefinitions returns -1 (status_NoProductID) when any argument is null, for
            // example a null oldAuditDBConnString in direction 3. Such a result throws no
            // exception inside the copy, so this check is what fails the call.
            if (status != status_Success)
            {
                throw new Exception("Failed to copy event definitions. Status: " + status);
            }
        }

        /// <summary>
        /// Reads every row of tableName into a list of dictionaries keyed by column name, in reader
        /// column order. Values are stored as the reader returns them, so SQL NULL arrives as
        /// DBNull. tableName goes into the query text as is; the callers pass the fixed names built
        /// in copyEventDefinitions.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static List<Dictionary<string, object>> retrieveTableData(SqlConnection connection, string tableName)
        {
            List<Dictionary<string, object>> tblData = new List<Dictionary<string, object>>();
            // WITH (NOLOCK) reads without taking shared locks, so rows from uncommitted
            // transactions can be included.
            string cmd = string.Format("SELECT * FROM {0} WITH (NOLOCK)", tableName);
            using (SqlCommand cmdSelect = new SqlCommand(cmd, connection))
            {
                using (SqlDataReader dataReader = cmdSelect.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        Dictionary<string, object> rowData = new Dictionary<string, object>();
                        for (int i = 0; i < dataReader.FieldCount; i++)
                        {
                            // The column names become the keys that updateTableData reuses as both
                            // column names and parameter names.
                            rowData.Add(dataReader.GetName(i), dataReader[i]);
                        }
                        tblData.Add(rowData);
                    }
                }
            }
            return tblData;
        }

        /// <summary>
        /// Replaces the whole contents of tableName with tblData. It deletes every row, optionally
        /// turns on IDENTITY_INSERT so the stored identity values are kept, inserts each row with a
        /// parameterized INSERT, and then turns IDENTITY_INSERT off. It returns 0 on completion; a
        /// failure surfaces as a SqlException rather than through the return value.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static int updateTableData(SqlConnection connection, string tableName, bool bIdentity, List<Dictionary<string, object>> tblData)
        {
            int status = status_SqlExceptionStatus;

            // Delete all data in this table
            string cmd = "DELETE FROM " + tableName;
            using (SqlCommand cmdDelete = new SqlCommand(cmd, connection))
            {
                // This method opens no transaction, so a failure partway through leaves the table
                // emptied or only partly filled.
                cmdDelete.ExecuteNonQuery();
            }

            // Enable Identity inserting
            if (bIdentity)
            {
                // SQL Server allows only one table per session to have IDENTITY_INSERT ON, so it
                // is switched off at the end before the caller moves on to the next table.
                cmd = "SET IDENTITY_INSERT  " + tableName + " ON";
                using (SqlCommand cmdIdentity = new SqlCommand(cmd, connection))
                {
                    cmdIdentity.ExecuteNonQuery();
                }
            }

            // Insert new data into table
            ArrayList arrFields = new ArrayList();
            // Column names come from the first row only, because the loop breaks after it. With an
            // empty tblData, arrFields stays empty and no INSERT runs, since the row loop below
            // has nothing to iterate.
            foreach (Dictionary<string, object> row in tblData)
            {
                foreach (KeyValuePair<string, Object> pair in row)
                {
                    arrFields.Add(pair.Key);
                }
                break;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO ");
            sb.Append(tableName);
            sb.Append("(");

            // For columns A and B this builds INSERT INTO table(A,B) VALUES(@A,@B); a comma is
            // placed before every name after the first.
            bool bFieldAdded = false;
            foreach (string key in arrFields)
            {
                if (bFieldAdded)
                {
                    sb.Append(",");
                }
                bFieldAdded = true;
                sb.Append(key);
            }

            sb.Append(") VALUES(");
            bFieldAdded = false;
            foreach (string key in arrFields)
            {
                if (bFieldAdded)
                {
                    sb.Append(",");
                }
                bFieldAdded = true;
                sb.Append("@");
                sb.Append(key);
            }
            sb.Append(")");

            foreach (Dictionary<string, object> row in tblData)
            {
                // Each row gets a fresh command whose parameters are named after that row's keys.
                // All rows come from one reader, so they match the column list taken from the
                // first row.
                using (SqlCommand cmdInsert = new SqlCommand(sb.ToString(), connection))
                {
                    foreach (KeyValuePair<string, Object> pair in row)
                    {
                        cmdInsert.Parameters.Add(new SqlParameter("@" + pair.Key, pair.Value));
                    }

                    cmdInsert.ExecuteNonQuery();
                }
            }

            // Disable Identity inserting
            if (bIdentity)
            {
                cmd = "SET IDENTITY_INSERT  " + tableName + " OFF";
                using (SqlCommand cmdIdentity = new SqlCommand(cmd, connection))
                {
                    cmdIdentity.ExecuteNonQuery();
                }
            }

            status = status_Success;
            return status;
        }


        /// <summary>
        /// Turns a table into bytes in two layers: each row dictionary is serialized on its own,
        /// then the array of per-row byte arrays is serialized as a whole. A null table returns the
        /// preallocated 1024-byte array unchanged.
        /// </summary>
        private static byte[] BinarySerialize(List<Dictionary<string, object>> tblData)
        {
            byte[] byteArray = new Byte[1024];
            if (tblData == null)
            {
                return byteArray;
            }

            List<Byte[]> dataList = new List<Byte[]>();
            foreach (Dictionary<string, object> row in tblData)
            {
                using (MemoryStream rowStream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(rowStream, row);
                    dataList.Add(rowStream.GetBuffer());
                }
            }

            using (MemoryStream tableStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(tableStream, dataList.ToArray());
                byteArray = tableStream.GetBuffer();
            }
            return byteArray;
        }

        /// <summary>
        /// Copies six tables from the source to the destination. srcCopy and dstCopy are suffixes
        /// appended to each table name: empty for audit databases and "Copy" for the context
        /// database's copy tables. It returns -1 without opening any connection if any argument is
        /// null, and 0 otherwise; failures during the copy surface as exceptions.
        /// </summary>
        private static int copyEventDefinitions(string srcConnectionString, string srcCopy, string dstConnectionString, string dstCopy)
        {
            int status = status_NoProductID;

            if (srcCopy == null || dstCopy == null || srcConnectionString == null || dstConnectionString == null)
            {
                return status;
            }

            List<Dictionary<string, object>> productTblData = null; // Get Product data
            List<Dictionary<string, object>> categoryTblData = null; // Get Category data
            List<Dictionary<string, object>> baseEventTblData = null; // Get BaseEvent data
            List<Dictionary<string, object>> parameterTblData = null; // Get Parameter data
            List<Dictionary<string, object>> eventStringTblData = null; // Get EventString data
            List<Dictionary<string, object>> groupTblData = null; // Get GroupString data

            // All six source tables are read fully into memory, and the source connection is
            // closed before the destination is opened.
            using (SqlConnection connection = new SqlConnection(srcConnectionString))
            {
                connection.Open();
                productTblData = retrieveTableData(connection, "AuditTrailProduct" + srcCopy);
                categoryTblData = retrieveTableData(connection, "AuditTrailCategory" + srcCopy);
                baseEventTblData = retrieveTableData(connection, "BaseAuditTrailEvent" + srcCopy);
                parameterTblData = retrieveTableData(connection, "AuditParameter" + srcCopy);
                eventStringTblData = retrieveTableData(connection, "AuditEventStrings" + srcCopy);
                groupTblData = retrieveTableData(connection, "BaseAuditEventGroup" + srcCopy);
            }

            // If it is from audit store into the copy tables of the management database
            if (string.Equals("AuditTrailProduct" + dstCopy, "AuditTrailProductCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("AuditTrailCategory" + dstCopy, "AuditTrailCategoryCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("BaseAuditTrailEvent" + dstCopy, "BaseAuditTrailEventCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("AuditParameter" + dstCopy, "AuditParameterCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("AuditEventStrings" + dstCopy, "AuditEventStringsCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("BaseAuditEventGroup" + dstCopy, "BaseAuditEventGroupCopy", StringComparison.OrdinalIgnoreCase))
            {
                // Each of the six comparisons holds exactly when dstCopy equals "Copy" ignoring
                // case. So this branch runs only for direction 1, and the other directions take
                // the serialized branch.
                using (SqlConnection connection = new SqlConnection(dstConnectionString))
                {
                    connection.Open();
                    // Tables are replaced in this fixed order. IDENTITY_INSERT is used for every
                    // table except AuditParameter and AuditEventStrings. Each call overwrites
                    // status, so only an exception stops the sequence.
                    status = updateTableData(connection, "AuditTrailProduct" + dstCopy, true, productTblData);
                    status = updateTableData(connection, "AuditTrailCategory" + dstCopy, true, categoryTblData);
                    status = updateTableData(connection, "BaseAuditTrailEvent" + dstCopy, true, baseEventTblData);
                    status = updateTableData(connection, "AuditParameter" + dstCopy, false, parameterTblData);
                    status = updateTableData(connection, "AuditEventStrings" + dstCopy, false, eventStringTblData);
                    status = updateTableData(connection, "BaseAuditEventGroup" + dstCopy, true, groupTblData);
                }
            }
            else
            { // into audit store database
                using (SqlConnection mgdbconnection = new SqlConnection(dstConnectionString))
                {
                    mgdbconnection.Open();

                    // Each table becomes one byte-array parameter of
                    // AuditTrailEventDefCopyToAuditStore on the destination, which receives all
                    // six tables in a single call.
                    byte[] productData = BinarySerialize(productTblData);
                    byte[] categoryData = BinarySerialize(categoryTblData);
                    byte[] baseEventData = BinarySerialize(baseEventTblData);
                    byte[] parameterData = BinarySerialize(parameterTblData);
                    byte[] groupData = BinarySerialize(groupTblData);
                    byte[] eventStringData = BinarySerialize(eventStringTblData);

                    string cmd = "AuditTrailEventDefCopyToAuditStore";

                    using (SqlCommand cmdCopy = CreateCommand(mgdbconnection, cmd, true))
                    {
                        cmdCopy.Parameters.Add(new SqlParameter("@AuditTrailProductData", productData));
                        cmdCopy.Parameters.Add(new SqlParameter("@AuditTrailCategoryData", categoryData));
                        cmdCopy.Parameters.Add(new SqlParameter("@AuditTrailBaseEventData", baseEventData));
                        cmdCopy.Parameters.Add(new SqlParameter("@AuditTrailParameterData", parameterData));
                        cmdCopy.Parameters.Add(new SqlParameter("@AuditTrailEventStringsData", eventStringData));
                        cmdCopy.Parameters.Add(new SqlParameter("@AuditTrailLookupEventGroupData", groupData));


                        cmdCopy.ExecuteNonQuery();
                    }
                }
            }
            // Reached after either branch finishes without an exception, so the result is 0
            // whatever the intermediate status values were.
            status = status_Success;
            return status;
        }
    }
}
