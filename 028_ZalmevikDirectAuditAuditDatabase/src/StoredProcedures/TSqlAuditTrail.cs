/*
 * Three SQL CLR entry points maintain audit trail event definitions.
 * AuditTrailEventDefCopyToAuditStoreV2 takes six XML strings and inserts each one into its own
 * table inside one local transaction on the context connection. Each INSERT ... SELECT is built
 * from the table's column map, and duplicate keys are skipped. AuditTrailFormat is a scalar
 * function that splits a parameter string, formats each piece and fills the format string with the
 * pieces; it yields an empty string on any error. AuditTrailEventDefUpdateV2 validates one event
 * definition, then chains other stored procedures under a TransactionScope, feeding each step's
 * output IDs to the next and stopping at the first nonzero status.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Transactions;
using System.Xml;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class AuditTrailEventDefCopyToAuditStoreV2 : AuditDatabaseStoredProcedure<AuditTrailEventDefCopyToAuditStoreV2,
        AuditTrailEventDefCopyToAuditStoreV2.Input, AuditTrailEventDefCopyToAuditStoreV2.Output,
        AuditTrailEventDefCopyToAuditStoreV2.Variables>
    {
        /// <summary>
        /// The output is empty: the procedure reports failure only by throwing, never through an
        /// output value.
        /// </summary>
        public struct Output { }
        /// <summary>
        /// updateTableData returns status_Success whenever it returns, because any failed command
        /// throws before the status is set.
        /// </summary>
        private const Int32 status_Success = 0;
        private const Int32 status_NoProductID = -1;
        private const Int32 status_ParametersMismatch = -2;
        private const Int32 status_SqlExceptionStatus = -3;

        /// <summary>
        /// Holds one field per XML payload, each tied to a Variables member by the integer in its
        /// InputMapping attribute; the SQL entry point below takes the same six values as plain
        /// parameters, plus clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.AuditTrailProductData)]
            public string AuditTrailProductData;

            [InputMapping((int)Variables.AuditTrailCategoryData)]
            public string AuditTrailCategoryData;

            [InputMapping((int)Variables.AuditTrailBaseEventData)]
            public string AuditTrailBaseEventData;

            [InputMapping((int)Variables.AuditTrailParameterData)]
            public string AuditTrailParameterData;

            [InputMapping((int)Variables.AuditTrailEventStringsData)]
            public string AuditTrailEventStringsData;

            [InputMapping((int)Variables.AuditTrailLookupEventGroupData)]
            public string AuditTrailLookupEventGroupData;
        }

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

        [SqlProcedure(Name = "AuditTrailEventDefCopyToAuditStoreV2")]
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(
            string clientVersion,
            string auditTrailProductData,
            string auditTrailCategoryData,
            string auditTrailBaseEventData,
            string auditTrailParameterData,
            string auditTrailEventStringsData,
            string auditTrailLookupEventGroupData)
        {
            // The client version is checked before any connection or transaction is opened.
            CheckVersion(clientVersion);

            // The context connection runs in the calling session, so the IDENTITY_INSERT settings
            // and the inserts below apply to that session.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                // One local transaction covers all six tables: either every payload is inserted,
                // or the rollback below undoes the ones that already ran.
                using (SqlTransaction tran = connection.BeginTransaction())
                {
                    try
                    {
                        // Each call passes the table name as a fixed literal. The bool is true for
                        // the four tables that get IDENTITY_INSERT ON, so their identity column
                        // can take the values from the XML.
                        updateTableData(connection, tran, "AuditTrailProduct", true, auditTrailProductData);                        
                        updateTableData(connection, tran, "AuditTrailCategory", true, auditTrailCategoryData);                        
                        updateTableData(connection, tran, "BaseAuditTrailEvent", true, auditTrailBaseEventData);                        
                        // These two tables run with IDENTITY_INSERT off, so an explicit value for
                        // an identity column in their map would raise an error that the generated
                        // CATCH does not skip.
                        updateTableData(connection, tran, "AuditParameter", false, auditTrailParameterData);                        
                        updateTableData(connection, tran, "AuditEventStrings", false, auditTrailEventStringsData);                        
                        updateTableData(connection, tran, "BaseAuditEventGroup", true, auditTrailLookupEventGroupData);

                        // Commit is reached only after all six inserts returned without throwing.
                        tran.Commit();
                    }
                    catch
                    {
                        // The rollback is wrapped so that a failed rollback is only traced and
                        // does not replace the original exception, which the bare throw then
                        // rethrows with its stack intact.
                        try
                        {
                            tran.Rollback();
                        }
                        catch (Exception rollbackException)
                        {
                            SqlTrace.Trace(connection, "AuditTrailEventDefCopyToAuditStoreV2 - Failed to rollback transaction. {0}", rollbackException.Message);
                        }
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// SuppressMessage is conditional on CODE_ANALYSIS, which the #define at the top of the
        /// file sets, so this attribute stays in the build. The SQL text is concatenated from the
        /// table name passed by StoredProcedure and from the column names of GetTableColumns; only
        /// the XML payload is bound as a parameter.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static int updateTableData(SqlConnection connection, SqlTransaction tran, string tableName, bool bIdentity, string tblData)
        {
            Int32 status = status_SqlExceptionStatus;

            string setIdentity = String.Empty;

            // SQL Server allows IDENTITY_INSERT ON for only one table per session at a time. It is
            // switched on just before this table's insert and off after it, so the next call can
            // switch it on for another table.
            if (bIdentity)
            {                
                setIdentity = "SET IDENTITY_INSERT  " + tableName + " ON";

                using (SqlCommand cmd = new SqlCommand(setIdentity, connection, tran))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // The column map is requested by a type name built from the table name, e.g.
            // AuditTrailProduct gives Zalmevik.DirectAudit.AuditDatabase.Tables.AuditTrailProduct.
            string objectName = string.Format("Zalmevik.DirectAudit.AuditDatabase.Tables.{0}", tableName);
            // Keys are column names; each value is used as the SQL type argument of value() in the
            // select list.
            Dictionary<string, string> tableColumns = GetTableColumns(objectName);

            StringBuilder sb = new StringBuilder();

            // With a column map {A: int, B: nvarchar(50)} and table T, the text becomes BEGIN TRY
            // INSERT INTO T(A,B) SELECT r.value('@A[1]', 'int'),r.value('@B[1]', 'nvarchar(50)')
            // FROM @xml.nodes('T') t(r), followed by the CATCH block.
            sb.Append("BEGIN TRY INSERT INTO ");
            sb.Append(tableName);
            sb.Append("(");

            // bFirst is false only before the first column, so a comma precedes every later
            // column: columns A and B give "A,B".
            bool bFirst = false;
            foreach (string columnName in tableColumns.Keys)
            {
                if (bFirst)
                    sb.Append(",");

                if (!bFirst)
                    bFirst = true;

                sb.Append(columnName);
            }
            sb.Append(") SELECT ");

            // Both loops walk the same unchanged dictionary, so the select list comes out in the
            // same order as the column list and each value lands in its own column.
            bFirst = false;
            foreach(KeyValuePair<string,string> keyPair in tableColumns)
            {
                if (bFirst)
                    sb.Append(",");

                if (!bFirst)
                    bFirst = true;

                // Each column is read from the attribute of the same name on the row element. A
                // row element that lacks that attribute gives NULL for the column.
                sb.AppendFormat("r.value('@{0}[1]', '{1}')", keyPair.Key, keyPair.Value);
            }

            // nodes() returns one row per top-level element named after the table. A payload
            // holding three such elements inserts three rows, and a payload with none inserts
            // nothing.
            sb.AppendFormat(" FROM @xml.nodes('{0}') t(r)", tableName);
            // The CATCH skips a duplicate key (2601, 2627: the definitions are already in the
            // store, as in AuditTrailEventDefCopyToAuditStore) and raises any other insert error
            // again, so a failed insert throws here and the caller rolls back all tables.
            sb.Append(" END TRY BEGIN CATCH IF ERROR_NUMBER() NOT IN (2601, 2627) BEGIN DECLARE @errMsg NVARCHAR(4000); SELECT @errMsg = ERROR_MESSAGE(); RAISERROR('%s', 16, 1, @errMsg); END END CATCH ");

            using (SqlCommand cmd = new SqlCommand(sb.ToString(), connection, tran))
            {
                // The XML is the only bound value; it fills @xml, which the generated nodes() call
                // reads.
                SqlParameter xml = new SqlParameter("xml", SqlDbType.Xml);
                xml.Value = tblData;

                cmd.Parameters.Add(xml);
                cmd.ExecuteNonQuery();
            }

            if (bIdentity)
            {
                setIdentity = "SET IDENTITY_INSERT  " + tableName + " OFF";

                using (SqlCommand cmd = new SqlCommand(setIdentity, connection, tran))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // The status is set to success only here, after the last command ran. The earlier
            // value never reaches a return, because every failure throws.
            status = status_Success;
            return status;
        }
    }
        

    public partial class AuditTrailFormat : AuditDatabaseStoredProcedure<AuditTrailFormat,
        AuditTrailFormat.Input, AuditTrailFormat.Output,
        AuditTrailFormat.Variables>
    {
        /// <summary>
        /// There are no output variables; the function's result is its return value.
        /// </summary>
        public struct Output { }
        public AuditTrailFormat() { }

        public struct Input
        {
            [InputMapping((int)Variables.FormatString)]
            public string FormatString;

            [InputMapping((int)Variables.ParameterString)]
            public string ParameterString;

            /// <summary>
            /// Fills both fields so the input can be built in one call, in the same order as the
            /// function's arguments.
            /// </summary>
            public Input(string formatString, string parameterString)
            {
                this.FormatString = formatString;
                this.ParameterString = parameterString;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            FormatString,
            [Variable(Direction.Input)]
            ParameterString,
        }

        /// <summary>
        /// Registered as a scalar SQL function returning NVARCHAR(MAX). Any exception during
        /// splitting or formatting is swallowed, and the result is then an empty string.
        /// </summary>
        [SqlFunction(Name = "AuditTrailFormat")]
        [StoredProcedure(ExecuteBy = "managementdb,collector", ExecuteAs = WellKnownSidType.LocalSystemSid, AsFunction = true, ReturnType = "NVARCHAR(MAX)")]
        public static string StoredProcedure(
            string formatString, string parameterString)
        {
            // Starts empty so that every failure path returns an empty string rather than NULL.
            string result = string.Empty;
           
            try
            {
                // eg: Resource 'user/group' is %s  of Control Center '%s'
               string[] arrParams =                 
                AuditTrailUtils.splitString(parameterString);
                    

               // A null array skips the per-item formatting; string.Format then gets a null
               // argument array, throws ArgumentNullException, and the empty result is returned.
               if(arrParams != null)
               {                  
                   for(int i=0;i< arrParams.Length; i++)
                    {                    
                         // Null items are left as they are; string.Format renders a null argument
                         // as an empty string.
                         if (arrParams[i] != null)                   
                             arrParams[i] = AuditTrailUtils.FormatAStingParameter(arrParams[i]);
                    }                
               }
               
               // The string[] is passed as the params array itself, so item i fills placeholder
               // {i}: format "Resource {0} of {1}" with formatted items x and y gives "Resource x
               // of y". A placeholder index past the item count, or a null format string, throws
               // and is caught below.
               result = string.Format(formatString, arrParams);                
            }            
            catch (Exception)
            {
            }

            return result;
        }
    }

    public class AuditTrailEventDefUpdateV2 : AuditDatabaseStoredProcedure<AuditTrailEventDefUpdateV2,
        AuditTrailEventDefUpdateV2.Input, AuditTrailEventDefUpdateV2.Output,
        AuditTrailEventDefUpdateV2.Variables>
    {
        /// <summary>
        /// Besides these codes, status can carry any nonzero code that a called procedure returns,
        /// since those codes are copied through unchanged.
        /// </summary>
        private const Int32 status_Success = 0;
        private const Int32 status_NoProductID = -1;
        private const Int32 status_NoCategoryID = -2;
        private const Int32 status_SqlExceptionStatus = -3;
        private const Int32 status_NoEventDefinitionID = -4;
        private const Int32 status_NoAuditEventID = -5;
        private const Int32 status_NoAuditStringID = -6;
        private const Int32 status_ParameterError = -7;
        private const string AuditTrailEventDefTransaction = "AuditTrailEventDefTransaction";

        public struct Input
        {
            [InputMapping((int)Variables.ProductName)]
            public string ProductName;

            [InputMapping((int)Variables.ProductVendor)]
            public string ProductVendor;

            [InputMapping((int)Variables.ProductVersion)]
            public string ProductVersion;

            [InputMapping((int)Variables.Category)]
            public string Category;

            [InputMapping((int)Variables.EventID)]
            public int EventID;

            [InputMapping((int)Variables.EventName)]
            public string EventName;

            [InputMapping((int)Variables.Level)]
            public short Level;

            [InputMapping((int)Variables.ParameterCount)]
            public short ParameterCount;

            [InputMapping((int)Variables.EventFormatStrings)]
            public string EventFormatStrings;

            [InputMapping((int)Variables.EventParameters)]
            public string EventParameters;

            [InputMapping((int)Variables.Result)]
            public int Result;

            [InputMapping((int)Variables.Type)]
            public int Type;

            [InputMapping((int)Variables.HasRole)]
            public bool HasRole;

            /// <summary>
            /// Takes the same values as the SQL entry point, leaving out clientVersion and status.
            /// </summary>
            public Input(string productName, string productVendor, string productVersion, string category, int eventID, string eventName, short level, short parameterCount, string eventFormatStrings, string eventParameters, int result, int type, bool hasRole)
            {
                this.ProductName = productName;
                this.ProductVendor = productVendor;
                this.ProductVersion = productVersion;
                this.Category = category;
                this.EventID = eventID;
                this.EventName = eventName;
                this.Level = level;
                this.ParameterCount = parameterCount;
                this.EventFormatStrings = eventFormatStrings;
                this.EventParameters = eventParameters;
                this.Result = result;
                this.Type = type;
                this.HasRole = hasRole;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Status, SqlDbType.SmallInt)]
            public short Status;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ProductName,
            [Variable(Direction.Input)]
            ProductVendor,
            [Variable(Direction.Input)]
            ProductVersion,
            [Variable(Direction.Input)]
            Category,
            [Variable(Direction.Input)]
            EventID,
            [Variable(Direction.Input)]
            EventName,
            [Variable(Direction.Input)]
            Level,
            [Variable(Direction.Input)]
            ParameterCount,
            [Variable(Direction.Input)]
            EventFormatStrings,
            [Variable(Direction.Input)]
            EventParameters,
            [Variable(Direction.Input)]
            Result,
            [Variable(Direction.Input)]
            Type,
            [Variable(Direction.Input)]
            HasRole,
            [Variable(Direction.Output)]
            Status
        }

        /// <summary>
        /// Reports through status: 0 when all steps succeed, -7 when validation fails, the first
        /// nonzero code from a called procedure, or -3 just before a SqlException is rethrown.
        /// </summary>
        [SqlProcedure(Name = "AuditTrailEventDefUpdateV2")]
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(
            string clientVersion,
            string productName, string productVendor, string productVersion,
            string category,
            int eventID, string eventName, short level, short parameterCount, string eventFormatStrings, string eventParameters,  int result, int type, bool hasRole,
            out Int32 status)
        {
            // Assigned first so the out parameter has a value on every return path.
            status = status_Success;

            CheckVersion(clientVersion);

            try
            {
                // Validation runs before any connection is opened, so rejected input writes
                // nothing.
                status = ValidateEventDefinitions(productName, productVendor, productVersion, category, eventID, eventName, level, parameterCount, eventFormatStrings, eventParameters);

                if (status != status_Success)
                    return;

                // The steps run in one transaction scope, so an early return or an exception rolls
                // back the rows that the earlier steps wrote or deleted.
                using (TransactionScope scope = new TransactionScope())
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    // Each step's output feeds the next: the product ID goes into the category
                    // step, the category ID into the event step, and the event's ID into the four
                    // parameter and string steps.
                    AuditTrailProductInsertUpdate.Input PrdInput = new AuditTrailProductInsertUpdate.Input(productName, productVendor, productVersion);

                    AuditTrailProductInsertUpdate.Output PrdOutput =
                        StoredProcedure<AuditTrailProductInsertUpdate, AuditTrailProductInsertUpdate.Input, AuditTrailProductInsertUpdate.Output, AuditTrailProductInsertUpdate.Variables>.ExecuteNonQuery(connection, PrdInput);
                    
                    status = PrdOutput.Status;
                    if (status != status_Success)
                        return;

                    AuditTrailCategoryInsertUpdate.Input CateInput = new AuditTrailCategoryInsertUpdate.Input(PrdOutput.productID, category);
                    AuditTrailCategoryInsertUpdate.Output CateOutput =
                        StoredProcedure<AuditTrailCategoryInsertUpdate, AuditTrailCategoryInsertUpdate.Input, AuditTrailCategoryInsertUpdate.Output, AuditTrailCategoryInsertUpdate.Variables>.ExecuteNonQuery(connection, CateInput);

                    status = CateOutput.Status;
                    if (status != status_Success)
                        return;

                    BaseAuditTrailEventInsertUpdateV2.Input eventInput = new BaseAuditTrailEventInsertUpdateV2.Input(CateOutput.CategoryID, eventID, level, parameterCount, eventName, result, type, hasRole);
                    BaseAuditTrailEventInsertUpdateV2.Output eventOutput = StoredProcedure<BaseAuditTrailEventInsertUpdateV2, BaseAuditTrailEventInsertUpdateV2.Input, BaseAuditTrailEventInsertUpdateV2.Output, BaseAuditTrailEventInsertUpdateV2.Variables>.ExecuteNonQuery(connection, eventInput);
                    status = eventOutput.Status;
                    if (status != status_Success)
                        return;

                    // For both the parameters and the format strings, the delete for this event ID
                    // runs before the XML insert for the same ID. A nonzero status from either
                    // step stops the update.
                    AuditParameterDelete.Input paramDelInput = new AuditParameterDelete.Input(eventOutput.ID);
                    AuditParameterDelete.Output paramDelOutput = StoredProcedure<AuditParameterDelete, AuditParameterDelete.Input, AuditParameterDelete.Output, AuditParameterDelete.Variables>.ExecuteNonQuery(connection, paramDelInput);
                    status = paramDelOutput.Status;
                    if (status != status_Success)
                        return;
                    
                    AuditParametersXMLInsert.Input paramInput = new AuditParametersXMLInsert.Input(eventOutput.ID, eventParameters);
                    AuditParametersXMLInsert.Output paramOutput =
                        StoredProcedure<AuditParametersXMLInsert, AuditParametersXMLInsert.Input, AuditParametersXMLInsert.Output, AuditParametersXMLInsert.Variables>.ExecuteNonQuery(connection, paramInput);
                    
                    status = paramOutput.Status;
                    if (status != status_Success)
                        return;

                    AuditEventStringsDelete.Input strDelInput = new AuditEventStringsDelete.Input(eventOutput.ID);
                    AuditEventStringsDelete.Output strDelOutput =
                        StoredProcedure<AuditEventStringsDelete, AuditEventStringsDelete.Input, AuditEventStringsDelete.Output, AuditEventStringsDelete.Variables>.ExecuteNonQuery(connection, strDelInput);
                    status = strDelOutput.Status;
                    if (status != status_Success)
                        return;

                    AuditEventStringsXmlInsert.Input xmlInput = new AuditEventStringsXmlInsert.Input(eventOutput.ID, eventFormatStrings);

                    AuditEventStringsXmlInsert.Output xmlOutput = StoredProcedure<AuditEventStringsXmlInsert, AuditEventStringsXmlInsert.Input, AuditEventStringsXmlInsert.Output, AuditEventStringsXmlInsert.Variables>.ExecuteNonQuery(connection, xmlInput);
                    status = xmlOutput.Status;
                    if (status != status_Success)
                        return;
                    // Complete is reached only when all seven steps returned 0; it marks the scope
                    // to commit when the scope is disposed.
                    scope.Complete();
                }
            }
            catch (SqlException)
            {
                // Only a SqlException sets this code; other exceptions propagate with status at
                // its last value.
                status = status_SqlExceptionStatus;
                throw;
            }
        }

        /// <summary>
        /// Returns -7 at the first failed check and 0 otherwise; vendor, version, eventID and the
        /// format strings are not checked.
        /// </summary>
        private static Int32 ValidateEventDefinitions(string productName, string productVendor, string productVersion,
                                                    string category,
                                                    int eventID, string eventName, short level, short parameterCount, string eventFormatStrings, string eventParameters)
        {
            Int32 status = status_Success;

            if (string.IsNullOrEmpty(productName))
            {
                status = status_ParameterError;
                return status;
            }

            if (string.IsNullOrEmpty(category))
            {
                status = status_ParameterError;
                return status;
            }                        

            // Only zero is rejected, so a negative level passes.
            if (level == 0)
            {
                status = status_ParameterError;
                return status;
            }                       

            if (string.IsNullOrEmpty(eventName))
            {
                status = status_ParameterError;
                return status;
            }                       

            // Parameters are required only when parameterCount is nonzero: a count of 2 with empty
            // eventParameters returns -7, while a count of 0 passes even with null. The count is
            // not compared with the contents of the XML.
            if ( (parameterCount != 0) && string.IsNullOrEmpty(eventParameters))
            {
                status = status_ParameterError;
                return status;
            }
        
            return status;
        }
    }
}
