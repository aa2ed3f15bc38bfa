/*
 * Copies the six event-definition tables (products, categories, base events, parameters, strings
 * and event groups) between the database the procedure runs in, reached through the context
 * connection, and an audit store database. StoredProcedure first checks the caller's rights for
 * the chosen copy direction. It then resolves the source and destination connection strings and
 * calls copyEventDefinitions with a table-name suffix for each side. copyEventDefinitions reads
 * every source table into lists of column-name/value dictionaries through retrieveTableData. When
 * the destination suffix is "Copy" it rewrites those tables itself in one transaction through
 * updateTableData; otherwise it packs each table with BinarySerialize and hands the blobs to a
 * stored procedure in the destination database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Text;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.TableValues;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditTrailEventDefCopy :
        GatewayStoredProcedure<AuditTrailEventDefCopy, AuditTrailEventDefCopy.Input, AuditTrailEventDefCopy.Output, AuditTrailEventDefCopy.Variables>
    {
        #region Status
        // this is how we return things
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
        #region Copy Directions
        /// <summary>
        /// Accepted values of copyDirection; any other value gets through the audit store lookup
        /// and rights check, then ends in status_ParameterError and an exception.
        /// </summary>
        public const short Copy_FromAuditStoreToMaster = 1;
        public const short Copy_FromMasterToAuditStore = 2;
        public const short Copy_FromExistingAuditStoreToNew = 3;
        #endregion

        #region Input / Output / Variables
        /// <summary>
        /// Carries the two caller-supplied inputs; the InputMapping attributes tie each field to
        /// its Variables entry of the same name.
        /// </summary>
        public struct Input
        {
            [InputMapping(AuditTrailEventDefCopy.Variables.CopyDirection)]
            public short CopyDirection;

            [InputMapping(AuditTrailEventDefCopy.Variables.NextActiveStoreDatabaseId)]
            public int NextActiveStoreDatabaseId;

            public Input(short copyDirection,
                         int nextActiveStoreDatabaseId
                         )
            {
                this.CopyDirection = copyDirection;
                this.NextActiveStoreDatabaseId = nextActiveStoreDatabaseId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Mapped as SmallInt; the status codes in this class run from 0 down to -11, so they
            /// fit.
            /// </summary>
            [OutputMapping(AuditTrailEventDefCopy.Variables.Status, SqlDbType.SmallInt)]
            public short Status;
        }

        /// <summary>
        /// Names the two inputs and the one output that the InputMapping and OutputMapping
        /// attributes refer to.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            CopyDirection,
            
            [Variable(Direction.Input)]
            NextActiveStoreDatabaseId,

            [Variable(Direction.Output)]
            Status
        }
        #endregion

        #region CLR Stored Procedure
        /// <summary>
        /// Runs in two phases: a rights check whose rule depends on copyDirection, then the copy.
        /// Every non-success status left by the copy is turned into an exception at the end.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditTrailEventDefCopy")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
                         ExecuteBy = "user")]
        public static void StoredProcedure
        (   // input
            string clientVersion,
            short copyDirection,
            int nextActiveStoreDatabaseId,
            // output
            out int status
        )
        {
            status = status_Success;
            CheckVersion(clientVersion);

            try
            {
                 if (copyDirection == Copy_FromAuditStoreToMaster)
                 {
                     AccessRight access = new AccessRight();
                     if (!access.CanManageManagementDatabaseList)
                     {
                         status = status_NoPermission;
                         RaiseUnauthorizedException("AuditTrailEventDefCopy: Not a management database admin.");
                     }
                 }
                 else  
                 {
                     // For directions 2 and 3, and for any unrecognised value, the target store
                     // database row is looked up through the context connection; an AuditStoreId
                     // of 0 is treated as no owning audit store.
                     AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseRow = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery("context connection=true", new AuditStoreDatabaseGetByIdV1.Input(nextActiveStoreDatabaseId));
                     int auditStoreId = auditStoreDatabaseRow.AuditStoreId;

                     if (auditStoreId != 0)
                     {
                         AccessRight access = new AccessRight();
                         if (!access.CanManageAuditStore(auditStoreId))
                         {
                             status = status_NoPermission;
                             RaiseUnauthorizedException("AuditTrailEventDefCopy: Not allowed to manage audit store databases.");
                         }
                     }
                     else
                     {
                         status = status_NoAuditStore;
                         throw new Exception("AuditTrailEventDefCopy: Audit Store not found.");
                     }
                 }
            }
            catch (SqlException )
            {
                    status = status_NoAuditStore;
                    throw;
            }

            int auditDatabaseID = 0;
            // Direction 1 reads the unsuffixed tables of the associated audit store database and
            // writes the "Copy" tables through the context connection, for example
            // AuditTrailProduct into AuditTrailProductCopy. GetAssociatedAuditStoreDatabase
            // returning 0 counts as no store.
            if (copyDirection == Copy_FromAuditStoreToMaster)
            {
                try {
                    auditDatabaseID = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    if (auditDatabaseID == 0)
                    {
                        status = status_NoAuditStore;
                        throw new Exception("AuditTrailEventDefCopy: Audit Store not found.");
                    }

                    string connString = GetAuditStoreDatabaseConnectionString(auditDatabaseID);
                    if (connString == null)
                    {
                        status = status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopy: Connection string is empty for AuditDatabaseId:" + auditDatabaseID.ToString());
                    }
                    // Because dstCopy is "Copy", copyEventDefinitions takes its direct-insert
                    // branch on the context connection.
                    status = copyEventDefinitions(connString, "", "context connection=true", "Copy");
                }
                catch (SqlException )
                {
                    status = status_SqlExceptionStatus;
                    throw;
                }
            }
            else if (copyDirection == Copy_FromMasterToAuditStore)
            {
                try
                {
                    string connString = GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);
                    if (null == connString)
                    {
                        status = status_NoConnectionString;
                        throw new Exception("AuditTrailEventDefCopy: Connection string is empty for AuditDatabaseId:" + nextActiveStoreDatabaseId.ToString());
                    }
                    // Direction 2 reads the context connection's "Copy" tables into the unsuffixed
                    // tables of the store named by nextActiveStoreDatabaseId. The empty dstCopy
                    // sends copyEventDefinitions down its stored-procedure branch.
                    status = copyEventDefinitions("context connection=true", "Copy", connString, "");
                }
                catch ( SqlException )
                {
                    status = status_SqlExceptionStatus;
                    throw;
                }
            }
            else if (copyDirection == Copy_FromExistingAuditStoreToNew)
            {
                // Fetched outside the try because both the primary copy and the fallback use it.
                // If it is null, copyEventDefinitions returns status_NoProductID (-1) and the
                // final status check throws.
                string connString = GetAuditStoreDatabaseConnectionString(nextActiveStoreDatabaseId);

                try
                {
                    // Primary path: copy the unsuffixed tables of the store database currently
                    // associated with the context into the new store database.
                    auditDatabaseID = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
                    if(auditDatabaseID == 0)
                    {
                        status = status_NoAuditStore;
                        throw new Exception("The existing audit store is not available.");
                    }

                    string existingAuditTrEventDefConnString = GetAuditStoreDatabaseConnectionString(auditDatabaseID);
                    if (existingAuditTrEventDefConnString == null)
                    {
                        throw new Exception("The existing audit store has no connection string.");
                    }
                    status = copyEventDefinitions(existingAuditTrEventDefConnString, "", connString, "");
                }
                catch (Exception )
                {
                    try
                    {
                        status = copyEventDefinitions("context connection=true", "Copy", connString, "");
                    }
                    catch(SqlException )
                    {
                        status = status_SqlExceptionStatus;
                        throw;
                    }
                }
                
            }
            else
            {
                status = status_ParameterError;
                throw new Exception("AuditTrailEventDefCopy: Parameter error.");
            }
            // Catches a non-success status that copyEventDefinitions returned rather than threw,
            // such as -1 for a null connection string.
            if (status != status_Success)
            {
                throw new Exception("Failed to copy event definitions. Status: " + status.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Reads every row of tableName with NOLOCK into a list with one dictionary per row. Keys
        /// are the column names in reader order; SQL NULLs come back as DBNull.Value from the
        /// reader indexer. The name is formatted straight into the command text, and the callers
        /// build it from fixed prefixes plus "" or "Copy".
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static List<Dictionary<string, object>> retrieveTableData(SqlConnection connection, string tableName)
        {
            List<Dictionary<string, object>> table = new List<Dictionary<string, object>>();
            string selectText = string.Format("SELECT * FROM {0} WITH (NOLOCK)", tableName);
            using (SqlCommand selectCmd = new SqlCommand(selectText, connection))
            using (SqlDataReader reader = selectCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> record = new Dictionary<string, object>();
                    for (int index = 0; index < reader.FieldCount; ++index)
                    {
                        record.Add(reader.GetName(index), reader[index]);
                    }
                    table.Add(record);
                }
            }
            return table;
        }

        /// <summary>
        /// Replaces the whole contents of tableName with tblData. It deletes all rows, optionally
        /// enables IDENTITY_INSERT so the source identity values are kept, then runs one
        /// parameterised INSERT per record. Any SQL failure propagates as an exception, so the only
        /// returned value is status_Success. With an empty list the DELETE still runs and the
        /// INSERT text is built but never executed.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static int updateTableData(SqlConnection connection, string tableName, bool bIdentity, List<Dictionary<string, object>> tblData)
        {
            int response = status_SqlExceptionStatus;
            string text = "DELETE FROM " + tableName;
            using (SqlCommand deleteCmd = new SqlCommand(text, connection))
            {
                deleteCmd.ExecuteNonQuery();
            }

            // SQL Server allows IDENTITY_INSERT ON for only one table per session at a time, so it
            // is switched on here and off again below before the next table is processed.
            if (bIdentity)
            {
                text = "SET IDENTITY_INSERT  " + tableName + " ON";
                using (SqlCommand idCmd = new SqlCommand(text, connection))
                {
                    idCmd.ExecuteNonQuery();
                }
            }

            // Only the first record's keys are taken, because every record comes from the same
            // SELECT and has the same columns in the same order.
            ArrayList fieldNames = new ArrayList();
            foreach (Dictionary<string, object> record in tblData)
            {
                foreach (KeyValuePair<string, object> data in record)
                {
                    fieldNames.Add(data.Key);
                }

                // we only need one
                break;
            }

            // Builds text such as "INSERT INTO T(Id,Name) VALUES(@Id,@Name)" for keys Id and Name;
            // parameter names are the column names prefixed with "@".
            StringBuilder strBld = new StringBuilder();
            strBld.Append("INSERT INTO ");
            strBld.Append(tableName);
            strBld.Append("(");
            // bFirst stays false until the first field is written, so a comma goes before every
            // field except the first.
            bool bFirst = false;
            foreach (string field in fieldNames)
            {
                if (bFirst)
                {
                    strBld.Append(",");
                }

                if (!bFirst)
                {
                    bFirst = true;
                }

                strBld.Append(field);
            }

            strBld.Append(") VALUES(");
            bFirst = false;
            foreach (string field in fieldNames)
            {
                if (bFirst)
                {
                    strBld.Append(",");
                }

                if (!bFirst)
                {
                    bFirst = true;
                }

                strBld.Append("@");
                strBld.Append(field);
            }

            strBld.Append(")");

            // A fresh command per record keeps parameters from piling up across rows; each
            // record's keys supply the matching @ parameters.
            foreach (Dictionary<string, object> record in tblData)
            {
                using (SqlCommand insertCmd = new SqlCommand(strBld.ToString(), connection))
                {
                    foreach (KeyValuePair<string, object> data in record)
                    {
                        insertCmd.Parameters.Add(new SqlParameter("@" + data.Key, data.Value));
                    }

                    insertCmd.ExecuteNonQuery();
                }
            }

            // Must run before the next table's ON statement, because of the one-table-per-session
            // limit on IDENTITY_INSERT.
            if (bIdentity)
            {
                text = "SET IDENTITY_INSERT  " + tableName + " OFF";
                using (SqlCommand idCmd = new SqlCommand(text, connection))
                {
                    idCmd.ExecuteNonQuery();
                }
            }

            response = status_Success;
            return response;
        }

        /// <summary>
        /// Serialises each record dictionary separately with BinaryFormatter, collects the
        /// resulting byte arrays, and serialises that array of arrays as a single blob. A null list
        /// returns the initial 1024-byte array unchanged.
        /// </summary>
        private static byte[] BinarySerialize(List<Dictionary<string, object>> tblData)
        {
            byte[] dataByte = new byte[1024];
            if (null == tblData)
            {
                return dataByte;
            }
            
            List<byte[]> bytes = new List<byte[]>();
            foreach(Dictionary<string, object> record in tblData)
            {
                using (MemoryStream writeRecord = new MemoryStream())
                {
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Serialize(writeRecord, record);
                    bytes.Add(writeRecord.GetBuffer());
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, bytes.ToArray());
                dataByte = stream.GetBuffer();
            }
            return dataByte;
        }
        /// <summary>
        /// Returns status_NoProductID when any argument is null. Otherwise it reads all six source
        /// tables on one connection, which is closed before the destination is opened, then writes
        /// them by one of two routes. Success is returned only if nothing throws.
        /// </summary>
        private static int copyEventDefinitions(string srcConnectionString, string srcCopy, string dstConnectionString, string dstCopy)
        {
            int response = status_NoProductID;
            if (srcCopy == null || dstCopy == null || srcConnectionString == null || dstConnectionString == null)
            {
                return response;
            }

            List<Dictionary<string, object>> productData = null;
            List<Dictionary<string, object>> categoryData = null;
            List<Dictionary<string, object>> baseEventData = null;
            List<Dictionary<string, object>> parameterData = null;
            List<Dictionary<string, object>> stringsData = null;
            List<Dictionary<string, object>> eventGroupData = null;
            using (SqlConnection connection = new SqlConnection(srcConnectionString))
            {
                connection.Open();
                productData = retrieveTableData(connection, "AuditTrailProduct" + srcCopy);
                categoryData = retrieveTableData(connection, "AuditTrailCategory" + srcCopy);
                baseEventData = retrieveTableData(connection, "BaseAuditTrailEvent" + srcCopy);
                parameterData = retrieveTableData(connection, "AuditParameter" + srcCopy);
                stringsData = retrieveTableData(connection, "AuditEventStrings" + srcCopy);
                eventGroupData = retrieveTableData(connection, "BaseAuditEventGroup" + srcCopy);
            }

            // the same connection, we don't need call stored procedure
            if (string.Equals("AuditTrailProduct" + dstCopy, "AuditTrailProductCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("AuditTrailCategory" + dstCopy, "AuditTrailCategoryCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("BaseAuditTrailEvent" + dstCopy, "BaseAuditTrailEventCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("AuditParameter" + dstCopy, "AuditParameterCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("AuditEventStrings" + dstCopy, "AuditEventStringsCopy", StringComparison.OrdinalIgnoreCase) ||
                string.Equals("BaseAuditEventGroup" + dstCopy, "BaseAuditEventGroupCopy", StringComparison.OrdinalIgnoreCase))
            {
                using (SqlConnection dstConnection = new SqlConnection(dstConnectionString))
                {
                    dstConnection.Open();
                    // An explicit transaction on the destination connection makes the six
                    // delete-and-insert passes succeed or roll back together.
                    using (SqlCommand beginCmd = new SqlCommand("BEGIN TRANSACTION", dstConnection))
                    {
                        beginCmd.ExecuteNonQuery();
                    }
                    try
                    {
                        // Tables are rewritten in the order product, category, base event,
                        // parameter, strings, event group. IDENTITY_INSERT is used for all of them
                        // except parameters and strings. Each call either returns success or
                        // throws, so overwriting response loses nothing.
                        response = updateTableData(dstConnection, "AuditTrailProduct" + dstCopy, true, productData);
                        response = updateTableData(dstConnection, "AuditTrailCategory" + dstCopy, true, categoryData);
                        response = updateTableData(dstConnection, "BaseAuditTrailEvent" + dstCopy, true, baseEventData);
                        response = updateTableData(dstConnection, "AuditParameter" + dstCopy, false, parameterData);
                        response = updateTableData(dstConnection, "AuditEventStrings" + dstCopy, false, stringsData);
                        response = updateTableData(dstConnection, "BaseAuditEventGroup" + dstCopy, true, eventGroupData);
                        using (SqlCommand commitCmd = new SqlCommand("COMMIT TRANSACTION", dstConnection))
                        {
                            commitCmd.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        // The @@TRANCOUNT check avoids a second error when the failed statement
                        // has already ended the transaction; the original exception is then
                        // rethrown.
                        using (SqlCommand rollbackCmd = new SqlCommand("IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION", dstConnection))
                        {
                            rollbackCmd.ExecuteNonQuery();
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
                    // Each table becomes one binary blob passed to
                    // AuditTrailEventDefCopyToAuditStore. The parameters bind by name, so their
                    // order need not match the serialisation order.
                    byte[] productByte = BinarySerialize(productData);
                    byte[] categoryByte = BinarySerialize(categoryData);
                    byte[] baseEventByte = BinarySerialize(baseEventData);
                    byte[] parameterByte = BinarySerialize(parameterData);
                    byte[] groupByte = BinarySerialize(eventGroupData);
                    byte[] stringByte = BinarySerialize(stringsData);

                    string product = "AuditTrailEventDefCopyToAuditStore";
                    using (SqlCommand cmd = CreateCommand(dstConnection, product, true))
                    {
                        cmd.Parameters.Add(new SqlParameter("@AuditTrailProductData", productByte));
                        cmd.Parameters.Add(new SqlParameter("@AuditTrailCategoryData", categoryByte));
                        cmd.Parameters.Add(new SqlParameter("@AuditTrailBaseEventData", baseEventByte));
                        cmd.Parameters.Add(new SqlParameter("@AuditTrailParameterData", parameterByte));
                        cmd.Parameters.Add(new SqlParameter("@AuditTrailEventStringsData", stringByte));
                        cmd.Parameters.Add(new SqlParameter("@AuditTrailLookupEventGroupData", groupByte));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            response = status_Success;
            return response;
        }
    }
}
