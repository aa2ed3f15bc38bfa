/*
 * Defines or redefines one audit event type for a product, writing it across several definition
 * tables as a single unit. The inputs are first checked for required values. Then product,
 * category and base event rows are inserted or updated in that order, because each step needs the
 * ID returned by the one before. The event's parameter definitions and format strings are each
 * replaced by a delete followed by an XML-driven insert keyed on the base event ID. Every nested
 * procedure reports a status, and the first non-zero one stops the run and becomes this
 * procedure's output.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Transactions;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Database;
using Zalmevik.DirectAudit.DataStorage;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    [Obsolete()]
    public class AuditTrailEventDefUpdate : AuditDatabaseStoredProcedure<AuditTrailEventDefUpdate, AuditTrailEventDefUpdate.Input, AuditTrailEventDefUpdate.Output, AuditTrailEventDefUpdate.Variables>
    {
        /// <summary>
        /// The ten inputs come first, in the order of Input's mapping indices, and the single
        /// output Status comes last.
        /// </summary>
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

            [Variable(Direction.Output)]
            Status,


        }

        public struct Input
        {
            [InputMapping(0)]
            public string ProductName;
            [InputMapping(1)]
            public string ProductVendor;
            [InputMapping(2)]
            public string ProductVersion;
            [InputMapping(3)]
            public string Category;
            [InputMapping(4)]
            public int EventID;
            [InputMapping(5)]
            public string EventName;
            [InputMapping(6)]
            public short Level;
            [InputMapping(7)]
            public short ParameterCount;
            [InputMapping(8)]
            public string EventFormatStrings;
            [InputMapping(9)]
            public string EventParameters;

            public Input(string productName, string productVendor, string productVersion, string category, int eventID, string eventName, short level, short parameterCount, string eventFormatStrings, string eventParameters)
            {
                ProductName = productName;
                ProductVendor = productVendor;
                ProductVersion = productVersion;
                Category = category;
                EventID = eventID;
                EventName = eventName;
                Level = level;
                ParameterCount = parameterCount;
                EventFormatStrings = eventFormatStrings;
                EventParameters = eventParameters;
            }
        }

        /// <summary>
        /// OutputMapping index 10 follows the ten inputs at 0 to 9, so Status is the eleventh
        /// procedure argument, returned as SQL smallint.
        /// </summary>
        public struct Output
        {
            [OutputMapping(10, SqlDbType.SmallInt)]
            public short Status;
        }

        /// <summary>
        /// Zero means success and the negative values name the failure. Nested procedures return
        /// their own status values, and those are compared against status_Success as well.
        /// </summary>
        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_NoAuditStringID = -6;
        private const int status_ParameterError = -7;
        private const string AuditTrailEventDefTransaction = "AuditTrailEventDefTransaction";

        /// <summary>
        /// The version check runs before the try, so a failure there never reaches the SqlException
        /// handler below.
        /// </summary>
        [SqlProcedure(Name = "AuditTrailEventDefUpdate")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string productName, string productVendor, string productVersion, string category, int eventID, string eventName, short level, short parameterCount, string eventFormatStrings, string eventParameters, out int status)
        {
            // Assigning the out parameter first gives it a value on every path, including an
            // exception from CheckVersion.
            status = status_Success;

            CheckVersion(clientVersion);

            try
            {
                // Validation runs before any connection or transaction is opened, so rejected
                // input returns -7 without touching the database.
                status = ValidateEventDefinitions(productName, productVendor, productVersion, category, eventID, eventName, level, parameterCount, eventFormatStrings, eventParameters);
                if (status != status_Success) return;

                // The steps run in one transaction scope, so an early return or an exception rolls
                // back the rows that the earlier steps wrote or deleted.
                using (TransactionScope scope = new TransactionScope())
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    conn.Open();
                    //Insert or Update this product
                    AuditTrailProductInsertUpdate.Input insertProduct = new AuditTrailProductInsertUpdate.Input(productName, productVendor, productVersion);
                    // The returned productID feeds the category step. The category ID then feeds
                    // the base event step, and the base event ID keys the remaining steps.
                    AuditTrailProductInsertUpdate.Output out_ProductId = AuditTrailProductInsertUpdate.ExecuteNonQuery(conn, insertProduct);

                    //check status
                    status = out_ProductId.Status;
                    if (status != status_Success) return;

                    //Insert or Update this category    
                    AuditTrailCategoryInsertUpdate.Input insertCategory = new AuditTrailCategoryInsertUpdate.Input(out_ProductId.productID, category);
                    AuditTrailCategoryInsertUpdate.Output out_categoryID = AuditTrailCategoryInsertUpdate.ExecuteNonQuery(conn, insertCategory);

                    //check status
                    status = out_categoryID.Status;
                    if (status != status_Success) return;
                    
                    //Insert or Update a BaseAuditEvent for this event    
                    BaseAuditTrailEventInsertUpdate.Input baseEvent = new BaseAuditTrailEventInsertUpdate.Input(out_categoryID.CategoryID, eventID, level, parameterCount, eventName);
                    BaseAuditTrailEventInsertUpdate.Output out_BaseId = BaseAuditTrailEventInsertUpdate.ExecuteNonQuery(conn, baseEvent);

                    //check status
                    status = out_BaseId.Status;
                    if (status != status_Success) return;
                    
                    //Insert or Update the parameter definitions
                    AuditParameterDelete.Input deleteParms = new AuditParameterDelete.Input(out_BaseId.ID);
                    // Parameters are replaced, not merged. Every existing parameter row for the
                    // base event is deleted, then the set parsed from eventParameters is inserted,
                    // so definitions dropped from the XML disappear.
                    AuditParameterDelete.Output out_deleteParms = AuditParameterDelete.ExecuteNonQuery(conn, deleteParms);

                    //check status
                    status = out_deleteParms.Status;
                    if (status != status_Success) return;

                    AuditParametersXMLInsert.Input insertParms = new AuditParametersXMLInsert.Input(out_BaseId.ID, eventParameters);
                    AuditParametersXMLInsert.Output out_insertParms = AuditParametersXMLInsert.ExecuteNonQuery(conn, insertParms);

                    //check status
                    status = out_insertParms.Status;
                    if (status != status_Success) return;
                    
                    //Insert or Update format strings for this event
                    AuditEventStringsDelete.Input deleteStrings = new AuditEventStringsDelete.Input(out_BaseId.ID);
                    // Format strings follow the same replace pattern: delete all strings for the
                    // base event, then insert the ones in eventFormatStrings.
                    AuditEventStringsDelete.Output out_deleteStrings = AuditEventStringsDelete.ExecuteNonQuery(conn, deleteStrings);

                    //check status
                    status = out_deleteStrings.Status;
                    if (status != status_Success) return;

                    AuditEventStringsXmlInsert.Input insertStrings = new AuditEventStringsXmlInsert.Input(out_BaseId.ID, eventFormatStrings);
                    AuditEventStringsXmlInsert.Output out_insertStrings = AuditEventStringsXmlInsert.ExecuteNonQuery(conn, insertStrings);
                    //check status
                    status = out_insertStrings.Status;
                    if (status != status_Success) return;
                    // Complete is reached only after all seven statuses are zero. Any earlier
                    // return leaves the scope incomplete, so disposing it rolls back every step.
                    scope.Complete();
                }

            }
            catch (SqlException)
            {
                // Status is set to -3 and the exception is rethrown with its original stack. The
                // caller still gets the error, and the open scope, never completed, rolls back.
                status = status_SqlExceptionStatus;
                throw;
            }
        }

        /// <summary>
        /// Method to test event Definition parameters
        /// </summary>
        private static int ValidateEventDefinitions(string productName, string productVendor, string productVersion, string category, int eventID, string eventName, short level, short parameterCount, string eventFormatStrings, string eventParameters)
        {
            // The checks stop at the first failure, and every failure returns the same code, -7.
            // productVendor, productVersion, eventID and eventFormatStrings are not checked.
            int status = status_Success;

            // Test to make sure the event definition is valid
            if (string.IsNullOrEmpty(productName)) { status = status_ParameterError; return status; }
            if (string.IsNullOrEmpty(category)) { status = status_ParameterError; return status; }
            // Only zero is rejected, so any non-zero level, negative included, passes.
            if (level == 0) { status = status_ParameterError; return status;}
            if (string.IsNullOrEmpty(eventName)) { status = status_ParameterError; return status;}
            // Parameter XML is required only when parameters are declared. For example,
            // parameterCount 2 with an empty eventParameters returns -7, while parameterCount 0
            // with a null eventParameters passes.
            if (parameterCount != 0 && string.IsNullOrEmpty(eventParameters)) { status = status_ParameterError; return status;}

            return status;
        }
    }

}
