/*
 * Copies audit event definition data into six audit store tables. Each input is a
 * binary-serialized byte[][] whose elements are themselves serialized Dictionary<string, object>
 * rows that map column names to values. All six blobs are deserialized first, through a binder
 * that accepts only a fixed set of types. Then every row is inserted in one transaction on the
 * context connection, filling the tables in a fixed order. Any exception during the inserts rolls
 * back the transaction and is rethrown. A row whose INSERT fails inside the T-SQL TRY block is
 * skipped without an error.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class AuditTrailEventDefCopyToAuditStore
        : AuditDatabaseStoredProcedure<
             AuditTrailEventDefCopyToAuditStore, AuditTrailEventDefCopyToAuditStore.Input, AuditTrailEventDefCopyToAuditStore.Output, AuditTrailEventDefCopyToAuditStore.Variables>
    {
        /// <summary>
        /// The procedure returns no output values, so the Output struct and Variables declare none.
        /// </summary>
        public struct Output { }
        #region Constants

        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_ParametersMismatch = -2;
        private const int status_SqlExceptionStatus = -3;

        #endregion

        #region Input / Output

        /// <summary>
        /// There is one input per table, and no Status output is declared.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditTrailProductData,
            [Variable(Direction.Input)]
            AuditTrailCategoryData,
            [Variable(Direction.Input)]
            AuditTrailBaseEventData,
            [Variable(Direction.Input)]
            AuditTrailParameterData,
            [Variable(Direction.Input)]
            AuditTrailEventStringsData,
            [Variable(Direction.Input)]
            AuditTrailLookupEventGroupData,
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditTrailProductData)]
            public byte[] AuditTrailProductData;
            [InputMapping((int)Variables.AuditTrailCategoryData)]
            public byte[] AuditTrailCategoryData;
            [InputMapping((int)Variables.AuditTrailBaseEventData)]
            public byte[] AuditTrailBaseEventData;
            [InputMapping((int)Variables.AuditTrailParameterData)]
            public byte[] AuditTrailParameterData;
            [InputMapping((int)Variables.AuditTrailEventStringsData)]
            public byte[] AuditTrailEventStringsData;
            [InputMapping((int)Variables.AuditTrailLookupEventGroupData)]
            public byte[] AuditTrailLookupEventGroupData;
        }

        #endregion

        // * The method defined here is the code of the stored
        // * procedure that is declared in code in other layers
        // * of the database library.
        [SqlProcedure(
            Name = "AuditTrailEventDefCopyToAuditStore"
            )]
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "managementdb"
            )]
        public static void StoredProcedure(
            string clientVersion,
            byte[] auditTrailProductData,
            byte[] auditTrailCategoryData,
            byte[] auditTrailBaseEventData,
            byte[] auditTrailParameterData,
            byte[] auditTrailEventStringsData,
            byte[] auditTrailLookupEventGroupData
            )
        {
            // The version check runs before any blob is deserialized or any table is changed.
            CheckVersion(clientVersion);

            List<Dictionary<string, object>> auditTrailProductLst = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> auditTrailCategoryLst = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> auditTrailBaseEventLst = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> auditTrailParameterLst = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> auditTrailEventStringsLst = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> auditTrailLookupEventGroupLst = new List<Dictionary<string, object>>();

            using (MemoryStream objMS1 = new MemoryStream(auditTrailProductData))
            {
                // A null blob throws in the MemoryStream constructor above before anything is
                // written. A type outside the binder's list throws a SerializationException.
                byte[][] objAllData1 = BinaryDeserialize<byte[][]>(auditTrailProductData);
                foreach (byte[] buffer in objAllData1)
                {
                    auditTrailProductLst.Add(BinaryDeserialize<Dictionary<string, object>>(buffer));
                }
            }

            using (MemoryStream objMS2 = new MemoryStream(auditTrailCategoryData))
            {
                // The category rows are decoded the same way as the product rows.
                byte[][] objAllData2 = BinaryDeserialize<byte[][]>(auditTrailCategoryData);
                foreach (byte[] buffer in objAllData2)
                {
                    auditTrailCategoryLst.Add(BinaryDeserialize<Dictionary<string, object>>(buffer));
                }
            }

            using (MemoryStream objMS3 = new MemoryStream(auditTrailBaseEventData))
            {
                // The base event rows are decoded the same way.
                byte[][] objAllData3 = BinaryDeserialize<byte[][]>(auditTrailBaseEventData);
                foreach (byte[] buffer in objAllData3)
                {
                    auditTrailBaseEventLst.Add(BinaryDeserialize<Dictionary<string, object>>(buffer));
                }
            }

            using (MemoryStream objMS4 = new MemoryStream(auditTrailParameterData))
            {
                // The parameter rows are decoded the same way.
                byte[][] objAllData4 = BinaryDeserialize<byte[][]>(auditTrailParameterData);
                foreach (byte[] buffer in objAllData4)
                {
                    auditTrailParameterLst.Add(BinaryDeserialize<Dictionary<string, object>>(buffer));
                }
            }

            using (MemoryStream objMS5 = new MemoryStream(auditTrailEventStringsData))
            {
                // The event string rows are decoded the same way.
                byte[][] objAllData5 = BinaryDeserialize<byte[][]>(auditTrailEventStringsData);
                foreach (byte[] buffer in objAllData5)
                {
                    auditTrailEventStringsLst.Add(BinaryDeserialize<Dictionary<string, object>>(buffer));
                }
            }
            using (MemoryStream objMS7 = new MemoryStream(auditTrailLookupEventGroupData))
            {
                // The event group rows are decoded the same way.
                byte[][] objAllData7 = BinaryDeserialize<byte[][]>(auditTrailLookupEventGroupData);
                foreach (byte[] buffer in objAllData7)
                {
                    auditTrailLookupEventGroupLst.Add(BinaryDeserialize<Dictionary<string, object>>(buffer));
                }
            }

            // "context connection=true" uses the connection of the session that called the
            // procedure, so the inserts run inside that session.
            using (SqlConnection connection2 = new SqlConnection("context connection=true"))
            {
                connection2.Open();
                // All six table loads share this transaction, so a failure in any of them leaves
                // none committed.
                using (SqlTransaction transaction1 = connection2.BeginTransaction())
                {
                    try
                    {
                        // The tables are loaded in this order. Four of them pass true, which turns
                        // IDENTITY_INSERT on so the identity values carried in the blobs are
                        // stored as given.
                        updateTableData(connection2, transaction1, "AuditTrailProduct", true, auditTrailProductLst);
                        updateTableData(connection2, transaction1, "AuditTrailCategory", true, auditTrailCategoryLst);
                        updateTableData(connection2, transaction1, "BaseAuditTrailEvent", true, auditTrailBaseEventLst);
                        updateTableData(connection2, transaction1, "AuditParameter", false, auditTrailParameterLst);
                        updateTableData(connection2, transaction1, "AuditEventStrings", false, auditTrailEventStringsLst);
                        updateTableData(connection2, transaction1, "BaseAuditEventGroup", true, auditTrailLookupEventGroupLst);

                        // The commit is reached only after all six loads have returned without an
                        // exception.
                        transaction1.Commit();
                    }
                    catch
                    {
                        try
                        {
                            // If the rollback itself fails, that error is only traced, and the
                            // original exception is what gets rethrown.
                            transaction1.Rollback();
                        }
                        catch (Exception e)
                        {
                            SqlTrace.Trace(connection2, "AuditTrailEventDefCopyToAuditStore - Failed to rollback transaction. {0}", new object[] { e.Message });
                        }
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// A new BinaryFormatter is created with the restricting binder for each call. If the
        /// decoded object is not of type T, the cast throws an InvalidCastException.
        /// </summary>
        private static T BinaryDeserialize<T>(byte[] buffer)
        {
            BinaryFormatter objBinaryFormatter = new BinaryFormatter();
            objBinaryFormatter.Binder = new AuditTrailDataBinder();
            using (MemoryStream objMS = new MemoryStream(buffer))
            {
                return (T)objBinaryFormatter.Deserialize(objMS);
            }
        }

        /// <summary>
        /// Maps serialized type names to a fixed list of permitted types. Any other name throws,
        /// which stops deserialization of the blob.
        /// </summary>
        private sealed class AuditTrailDataBinder : SerializationBinder
        {
            /// <summary>
            /// The static field builds the lookup table once per AppDomain and shares it across all
            /// calls.
            /// </summary>
            private static readonly Dictionary<string, Type> allowedTypes = CreateAllowedTypes();

            private static Dictionary<string, Type> CreateAllowedTypes()
            {
                // Type.GetType can return null for the last entry, so nulls are filtered out when
                // the dictionary is built.
                Type[] types = new Type[]
                {
                    typeof(byte[][]), typeof(byte[]),
                    typeof(Dictionary<string, object>),
                    typeof(KeyValuePair<string, object>),
                    typeof(KeyValuePair<string, object>[]),
                    EqualityComparer<string>.Default.GetType(),
                    typeof(string), typeof(bool), typeof(char), typeof(byte), typeof(sbyte),
                    typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
                    typeof(float), typeof(double), typeof(decimal),
                    typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid), typeof(DBNull),
                    Type.GetType("System.UnitySerializationHolder")
                };

                // Keys are full type names compared ordinally, so names must match exactly,
                // including case.
                Dictionary<string, Type> result = new Dictionary<string, Type>(StringComparer.Ordinal);
                foreach (Type type in types)
                {
                    if (type != null)
                        result[type.FullName] = type;
                }
                return result;
            }

            /// <summary>
            /// Only the type name is looked up; the assembly name is not consulted.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type;
                if (typeName != null && allowedTypes.TryGetValue(typeName, out type))
                    return type;

                // The rejected type name is included in the message.
                throw new SerializationException("Unexpected type in audit trail data: " + typeName);
            }
        }

        /// <summary>
        /// Inserts every dictionary in tblData as one row of tableName and returns 0. tableName is
        /// concatenated into the SQL, and the callers above pass fixed literals. Column names come
        /// from the data and are bracket-quoted.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static int updateTableData(SqlConnection connection, SqlTransaction tran, string tableName, bool bIdentity, List<Dictionary<string, object>> tblData)
        {
            int num = -3;
            string commandText = "";

            // IDENTITY_INSERT must be ON to insert explicit values into an identity column, and it
            // is turned OFF again after the rows.
            if (bIdentity == true)
            {
                commandText = "SET IDENTITY_INSERT  " + tableName + " ON";
                using (SqlCommand command11 = new SqlCommand(commandText, connection, tran))
                {
                    command11.ExecuteNonQuery();
                }
            }

            // Column names are taken only from the first row, in its enumeration order. If tblData
            // is empty, the statement is built but never executed.
            ArrayList colNameList = new ArrayList();

            //Get Column Name List
            foreach (Dictionary<string, object> row in tblData)
            {
                foreach (KeyValuePair<string, object> pair in row)
                {
                    colNameList.Add(pair.Key);
                }

                break;
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("BEGIN TRY INSERT INTO ");
            sb.Append(tableName);
            sb.Append("(");
            bool bAddComma = false;
            foreach (string colName in colNameList)
            {
                if (bAddComma == true)
                    sb.Append(",");

                if (bAddComma == false)
                    bAddComma = true;

                sb.Append("[");
                // Doubling ] keeps the name inside one bracketed identifier. For example, a]b
                // becomes [a]]b].
                sb.Append(colName.Replace("]", "]]"));
                sb.Append("]");
            }
            sb.Append(") VALUES(");
            bAddComma = false;
            int paramIndex = 0;
            foreach (string colName in colNameList)
            {
                if (bAddComma == true)
                    sb.Append(",");

                if (bAddComma == false)
                    bAddComma = true;

                // Placeholders are numbered by column position. Three columns give @p0,@p1,@p2,
                // matching the order of colNameList.
                sb.Append("@p");
                sb.Append(paramIndex++);
            }
            // The empty CATCH block discards an error from a single row's INSERT, such as a
            // duplicate key, so the loop goes on to the next row.
            sb.Append(") END TRY BEGIN CATCH END CATCH ");

            // The same SQL text is run once per row, each time with a new command and a new set of
            // parameters.
            foreach (Dictionary<string, object> row in tblData)
            {             
                using (SqlCommand command11 = new SqlCommand(sb.ToString(), connection, tran))
                {
                    for (int i = 0; i < colNameList.Count; i++)
                    {
                        // A row lacking a column present in the first row throws a
                        // KeyNotFoundException. Any extra keys in a row are ignored.
                        command11.Parameters.Add(new SqlParameter("@p" + i, row[(string)colNameList[i]]));
                    }
                    command11.ExecuteNonQuery();
                }
            }

            // This statement is reached only if every row command completed. On an exception, the
            // caller's rollback handles the transaction instead.
            if (bIdentity == true)
            {
                commandText = "SET IDENTITY_INSERT  " + tableName + " OFF";
                using (SqlCommand command11 = new SqlCommand(commandText, connection, tran))
                {
                    command11.ExecuteNonQuery();
                }
            }
            
            // The value always returns as 0, and the callers above do not read it.
            num = 0;
            return num;
        }
    }
}
