/*
 * Copies audit-trail event definitions into six tables of the current database as a single
 * transaction. StoredProcedure receives six serialized payloads and turns each one through
 * BinaryDeserialize into a list of rows, where each row is a dictionary from column name to value.
 * It then passes the lists in a fixed order to updateTableData, all on one context connection and
 * transaction. BinaryDeserialize installs TableDataBinder, which refuses any serialized type
 * outside a short list of core types. updateTableData builds one parameterized INSERT per table
 * from the first row's keys and runs it once per row, switching IDENTITY_INSERT around it for four
 * of the tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

using Zalmevik.DirectAudit.AuditDatabase.Schema;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class AuditTrailEventDefCopyToAuditStore : AuditDatabaseStoredProcedure<AuditTrailEventDefCopyToAuditStore, AuditTrailEventDefCopyToAuditStore.Input, AuditTrailEventDefCopyToAuditStore.Output, AuditTrailEventDefCopyToAuditStore.Variables>
    {
        #region Input Output
        public partial struct Input
        {
            /// <summary>
            /// Each field holds one serialized table payload; mapping indexes 0 to 5 follow the
            /// same order as the byte-array parameters of StoredProcedure and the members of
            /// Variables.
            /// </summary>
            [InputMapping(0)]
            public Byte[] AuditTrailProductData;

            [InputMapping(1)]
            public Byte[] AuditTrailCategoryData;

            [InputMapping(2)]
            public Byte[] AuditTrailBaseEventData;

            [InputMapping(3)]
            public Byte[] AuditTrailParameterData;

            [InputMapping(4)]
            public Byte[] AuditTrailEventStringsData;

            [InputMapping(5)]
            public Byte[] AuditTrailLookupEventGroupData;
        }

        /// <summary>
        /// Members are listed in the same order as the Input fields, and every one is marked as an
        /// input.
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
            AuditTrailLookupEventGroupData
        };
        #endregion Input Output

        /// <summary>
        /// updateTableData starts from status_SqlExceptionStatus and returns status_Success once
        /// all of its statements have run; failures leave it as exceptions instead of status codes.
        /// </summary>
        private const int status_Success = 0;          
        private const int status_NoProductID = -1;      
        private const int status_ParametersMismatch = -2;
        private const int status_SqlExceptionStatus = -3;
        
        #region SP
        [SqlProcedure(Name = @"AuditTrailEventDefCopyToAuditStore")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Byte[] auditTrailProductData, Byte[] auditTrailCategoryData, Byte[] auditTrailBaseEventData, Byte[] auditTrailParameterData, Byte[] auditTrailEventStringsData, Byte[] auditTrailLookupEventGroupData)
        {
            // The version check comes before any deserialization or database work.
            CheckVersion(clientVersion);
            //List of all collection dictionaries
            List<Dictionary<string, object>> tblProductData = new List<Dictionary<string, object>>();

            List<Dictionary<string, object>> tblCategoryData = new List<Dictionary<string, object>>();

            List<Dictionary<string, object>> tblBaseEventData = new List<Dictionary<string, object>>();

            List<Dictionary<string, object>> tblParameterData = new List<Dictionary<string, object>>();

            List<Dictionary<string, object>> tblEventStringsData = new List<Dictionary<string, object>>();

            List<Dictionary<string, object>> tblEventGroupData = new List<Dictionary<string, object>>();

            //Deserialize each list from byte to Dictionary
            BinaryFormatter formatter = new BinaryFormatter();

            using (MemoryStream ms = new MemoryStream(auditTrailProductData))
            {
                // Each payload is two-level: the outer buffer deserializes to Byte[][], and each
                // inner array is a separately serialized Dictionary<string, object> for one row,
                // keyed by column name.
                Byte[][] serializarray = BinaryDeserialize<Byte[][]>(auditTrailProductData);

                foreach (var a in serializarray)
                {
                    tblProductData.Add(BinaryDeserialize<Dictionary<string, object>>(a));
                }
            }

            using (MemoryStream ms = new MemoryStream(auditTrailCategoryData))
            {
                Byte[][] serializarray = BinaryDeserialize<Byte[][]>(auditTrailCategoryData);

                foreach (var a in serializarray)
                {
                    tblCategoryData.Add(BinaryDeserialize<Dictionary<string, object>>(a));
                }
            }

            using (MemoryStream ms = new MemoryStream(auditTrailBaseEventData))
            {
                Byte[][] serializarray = BinaryDeserialize<Byte[][]>(auditTrailBaseEventData);

                foreach (var a in serializarray)
                {
                    tblBaseEventData.Add(BinaryDeserialize<Dictionary<string, object>>(a));
                }
            }

            using (MemoryStream ms = new MemoryStream(auditTrailParameterData))
            {
                Byte[][] serializarray = BinaryDeserialize<Byte[][]>(auditTrailParameterData);

                foreach (var a in serializarray)
                {
                    tblParameterData.Add(BinaryDeserialize<Dictionary<string, object>>(a));
                }
            }

            using (MemoryStream ms = new MemoryStream(auditTrailEventStringsData))
            {
                Byte[][] serializarray = BinaryDeserialize<Byte[][]>(auditTrailEventStringsData);

                foreach (var a in serializarray)
                {
                    tblEventStringsData.Add(BinaryDeserialize<Dictionary<string, object>>(a));
                }
            }

            using (MemoryStream ms = new MemoryStream(auditTrailLookupEventGroupData))
            {
                Byte[][] serializarray = BinaryDeserialize<Byte[][]>(auditTrailLookupEventGroupData);

                foreach (var a in serializarray)
                {
                    tblEventGroupData.Add(BinaryDeserialize<Dictionary<string, object>>(a));
                }
            }
            

            // The context connection runs on the caller's own session inside SQL Server, so the
            // six tables are written in that session.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                // All six tables share this one transaction, so the copy is committed only if
                // every updateTableData call returns.
                using (SqlTransaction tran = connection.BeginTransaction())
                {
                    try
                    {
                        // Tables are filled in this fixed order; the bool argument turns
                        // IDENTITY_INSERT on for four of them, but not for AuditParameter and
                        // AuditEventStrings.
                        int iret = updateTableData(connection, tran, "AuditTrailProduct", true, tblProductData);

                        iret = updateTableData(connection, tran, "AuditTrailCategory", true, tblCategoryData);

                        iret = updateTableData(connection, tran, "BaseAuditTrailEvent", true, tblBaseEventData);

                        iret = updateTableData(connection, tran, "AuditParameter", false, tblParameterData);

                        iret = updateTableData(connection, tran, "AuditEventStrings", false, tblEventStringsData);

                        iret = updateTableData(connection, tran, "BaseAuditEventGroup", true, tblEventGroupData);

                        tran.Commit();
                    }
                    catch
                    {
                        try
                        {
                            // If the rollback itself fails, that failure is only traced, and the
                            // later throw re-raises the exception that caused the rollback.
                            tran.Rollback();
                        }
                        catch (Exception rollbackEx)
                        {
                            SqlTrace.Trace(connection, "AuditTrailEventDefCopyToAuditStore - Failed to rollback transaction. {0}", rollbackEx.Message);
                        }
                        throw;
                    }
                }
            }
            
         }
        #endregion SP
       
        /// <summary>
        /// A new formatter is created for each buffer, with TableDataBinder deciding every type it
        /// meets; a result of another type fails at the cast, and all exceptions reach the caller
        /// unchanged.
        /// </summary>
        private static T BinaryDeserialize<T>(byte[] buffer)
        {
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new TableDataBinder();
                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    return (T)formatter.Deserialize(ms);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves each type named in the serialized stream and rejects any type that
        /// IsAllowedType does not accept.
        /// </summary>
        private sealed class TableDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError set to false, an unknown type comes back as null and is
                // reported through the same SerializationException as a refused type.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowedType(type))
                {
                    throw new SerializationException(string.Format(CultureInfo.InvariantCulture, "Type '{0}' is not allowed in event definition data.", typeName));
                }
                return type;
            }

            private static bool IsAllowedType(Type type)
            {
                // Arrays are judged by their innermost element type; for example, Byte[][] becomes
                // Byte[] and then Byte, which is primitive and is therefore accepted.
                while (type.IsArray)
                {
                    type = type.GetElementType();
                }

                // Any type that is not defined in the assembly of object is rejected before the
                // other checks run.
                if (type.Assembly != typeof(object).Assembly)
                {
                    return false;
                }

                // UnitySerializationHolder is matched by name because it is not public; the
                // formatter uses it for values such as DBNull.
                if (type.IsPrimitive || type == typeof(string) || type == typeof(object) || type == typeof(decimal) ||
                    type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) ||
                    type == typeof(Guid) || type == typeof(DBNull) || type.FullName == "System.UnitySerializationHolder")
                {
                    return true;
                }

                // A generic type passes only when its definition is Dictionary, KeyValuePair or a
                // System.Collections.Generic equality comparer, and every type argument passes
                // this same check recursively; for example, Dictionary<string, object> passes
                // because both string and object do.
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    bool allowedDefinition = definition == typeof(Dictionary<,>) || definition == typeof(KeyValuePair<,>) ||
                        (definition.Namespace == "System.Collections.Generic" && definition.Name.Contains("EqualityComparer"));
                    if (!allowedDefinition)
                    {
                        return false;
                    }
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowedType(argument))
                        {
                            return false;
                        }
                    }
                    return true;
                }

                // Every other type is rejected, including non-generic classes and generic types
                // such as List<T>.
                return false;
            }
        }

        /// <summary>
        /// Wraps the name in brackets and doubles any closing bracket inside it, so a name a]b
        /// becomes [a]]b]; only column names go through it, while table names come from the
        /// literals in StoredProcedure.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
        
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static int updateTableData(SqlConnection connection, SqlTransaction tran, string tableName, bool bIdentity, List<Dictionary<string, object>> tblData)
        {
            int iStatus = status_SqlExceptionStatus;

            string sCmd = "";
            // IDENTITY_INSERT lets the rows keep their supplied identity values; SQL Server allows
            // it on only one table per session at a time, so the OFF at the end lets the next
            // table switch it on.
            if(bIdentity)
            {
                sCmd = "SET IDENTITY_INSERT  " + tableName + " ON";
                using (SqlCommand cmd = new SqlCommand(sCmd, connection, tran))
                {
                    cmd.ExecuteNonQuery();
                }
                
            }

            // Column names come from the first row only, because the break stops after one row.
            // With an empty list, no row is inserted, but IDENTITY_INSERT is still switched on and
            // off.
            ArrayList colNames = new ArrayList();

            foreach(Dictionary<string, object> tblrow in tblData)
            {
                foreach(KeyValuePair<string, object> kvpair in tblrow)
                {
                    colNames.Add(kvpair.Key);
                }
                break;
            }

            // One statement text is built and reused for every row; for example, columns Id and
            // Name give BEGIN TRY INSERT INTO AuditTrailProduct([Id],[Name]) VALUES(@p0,@p1) END
            // TRY BEGIN CATCH END CATCH.
            StringBuilder sbCmd = new StringBuilder();
            sbCmd.Append("BEGIN TRY INSERT INTO ");
            sbCmd.Append(tableName);
            sbCmd.Append("(");
            // A comma goes before every column except the first.
            bool bNeedComma = false;
            foreach (string colName in colNames)
            {
                if (bNeedComma)
                {
                    sbCmd.Append(",");
                }
                if(!bNeedComma)
                {
                    bNeedComma = true;
                }
                sbCmd.Append(QuoteIdentifier(colName));
            }
            sbCmd.Append(") VALUES(");

            bNeedComma = false;
            // Placeholders are numbered by column position, so @pN always refers to colNames[N].
            int valueIndex = 0;
            foreach (string colName in colNames)
            {
                if (bNeedComma)
                {
                    sbCmd.Append(",");
                }
                if (!bNeedComma)
                {
                    bNeedComma = true;
                }
                sbCmd.Append("@p");
                sbCmd.Append(valueIndex.ToString(CultureInfo.InvariantCulture));
                valueIndex++;
            }
            // Errors that TRY...CATCH can catch in a row's INSERT are handled by the empty CATCH
            // block, so they do not raise an exception here, and the loop moves on to the next
            // row.
            sbCmd.Append(") END TRY BEGIN CATCH END CATCH ");

            // Each row gets its own command; every key is bound to the placeholder at that key's
            // index in colNames, and keys missing from the first row are not bound.
            foreach(Dictionary<string, object> tblrow in tblData)
            {
                using (SqlCommand cmd = new SqlCommand(sbCmd.ToString(), connection, tran))
                {
                    foreach (KeyValuePair<string, object> kvpair in tblrow)
                    {
                        int paramIndex = colNames.IndexOf(kvpair.Key);
                        if (paramIndex >= 0)
                        {
                            cmd.Parameters.Add(new SqlParameter("@p" + paramIndex.ToString(CultureInfo.InvariantCulture), kvpair.Value));
                        }
                    }
                    cmd.ExecuteNonQuery();
                }
            }

            if (bIdentity)
            {
                sCmd = "SET IDENTITY_INSERT  " + tableName + " OFF";
                using (SqlCommand cmd = new SqlCommand(sCmd, connection, tran))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // This is reached only when every statement has run without throwing.
            iStatus = status_Success;
            return iStatus;
        }
    }
}
