/*
 * Stores or refreshes a complete audit event definition in one call. After checking its arguments,
 * it runs the product, category and event insert-or-update procedures in turn, then replaces the
 * event's parameters and format strings. Each step feeds the next: the product id selects the
 * category, the category id keys the event, and the event's ID keys both delete-and-insert pairs.
 * All seven steps share one context connection inside a TransactionScope. The first step that
 * returns a non-zero status ends the call with that status.
 */
using System.Data.SqlClient;
using System.Transactions;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// The step calls below follow the same pattern: ExecuteNonQuery on each step's class takes
    /// that class's Input and returns its Output.
    /// </summary>
    public class AuditTrailEventDefUpdate : AuditDatabaseStoredProcedure<AuditTrailEventDefUpdate, AuditTrailEventDefUpdate.Input, AuditTrailEventDefUpdate.Output, AuditTrailEventDefUpdate.Variables>
    {
        /// <summary>
        /// Status codes. -1 and -2 have the same values as the codes the product and category
        /// procedures set, so a status passed up from those steps reads the same here.
        /// </summary>
        const int status_Success = 0;
        const int status_NoProductID = -1;
        const int status_NoCategoryID = -2;
        const int status_SqlExceptionStatus = -3;
        const int status_NoEventDefinitionID = -4;
        const int status_NoAuditEventID = -5;
        const int status_NoAuditStringID = -6;
        const int status_ParameterError = -7;

        const string AuditTrailEventDefTransaction = "AuditTrailEventDefTransaction";

        [Microsoft.SqlServer.Server.SqlProcedure(Name = nameof(AuditTrailEventDefUpdate))]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = @"managementdb")]
        public static    // Version of the parameters: starting at 19.1
        //
        // Version--: initial version
        // 
        void StoredProcedure (string clientVersion            // Version of the caller
                        , string productName
                        , string productVendor
                        , string productVersion
                        , string category
                        , int eventID
                        , string eventName
                        , short level
                        , short parameterCount
                        , string eventFormatStrings
                        , string eventParameters
                        , out int status        // Status of the call [out]
        )
        {
            // Stays at success unless validation, a nested step or a SQL error replaces it.
            status = status_Success;

            // Checked before validation and before any connection is opened.
            Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailEventDefUpdate.CheckVersion(clientVersion);

            try {
                // Bad arguments end the call here with -7, before any transaction or connection
                // exists, so nothing is written.
                status = ValidateEventDefinitions(productName,
                                                productVendor,
                                                productVersion,
                                                category,
                                                eventID,
                                                eventName,
                                                level,
                                                parameterCount,
                                                eventFormatStrings,
                                                eventParameters);

                if (status != status_Success) {
                    return;
                }

                // The steps run in one transaction scope, so a failed step or an exception rolls
                // back the rows that the earlier steps wrote or deleted.
                using (TransactionScope scope = new TransactionScope())
                using (SqlConnection conn = new SqlConnection(@"context connection=true")) {
                    // Opened inside the scope, so the work done on this connection belongs to the
                    // transaction.
                    conn.Open();
                 
                    try {
                        //
                        // Product
                        //
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailProductInsertUpdate.Input inputAuditTrailProductInsertUpdate = new Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailProductInsertUpdate.Input(
                                                                                productName,
                                                                                productVendor,
                                                                                productVersion);
                        // Finds the product by name or creates it, refreshing its vendor and
                        // version; the returned productID is the key for the category step.
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailProductInsertUpdate.Output outputAuditTrailProductInsertUpdate = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailProductInsertUpdate.ExecuteNonQuery(conn, inputAuditTrailProductInsertUpdate);
                        // The short status from the nested procedure is returned unchanged, so the
                        // caller sees the failing step's own code, for example -1 when no product
                        // id resulted.
                        status = outputAuditTrailProductInsertUpdate.Status;
                        if (status != status_Success) {
                            return;
                        }

                        //
                        // Category
                        //
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailCategoryInsertUpdate.Input inputCategoyInsertUpdate = new Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailCategoryInsertUpdate.Input(
                                                                                outputAuditTrailProductInsertUpdate.productID,
                                                                                category);
                        // Finds or creates the category under that product id; when no category id
                        // results, that procedure reports -2 and the call ends here.
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailCategoryInsertUpdate.Output outputCategoyInsertUpdate = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailCategoryInsertUpdate.ExecuteNonQuery(conn, inputCategoyInsertUpdate);
                        status = outputCategoyInsertUpdate.Status;
                        if (status != status_Success) {
                            return;
                        }

                        //
                        // Event definition
                        //
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.BaseAuditTrailEventInsertUpdate.Input inputBaseAuditTrailEventInsertUpdate = new Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.BaseAuditTrailEventInsertUpdate.Input(
                                                                                outputCategoyInsertUpdate.CategoryID,
                                                                                eventID,
                                                                                level,
                                                                                parameterCount,
                                                                                eventName);

                        // Creates or updates the event definition under the category id; the ID it
                        // returns keys all four steps that follow.
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.BaseAuditTrailEventInsertUpdate.Output outputBaseAuditTrailEventInsertUpdate = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.BaseAuditTrailEventInsertUpdate.ExecuteNonQuery(conn, inputBaseAuditTrailEventInsertUpdate);
                        status = outputBaseAuditTrailEventInsertUpdate.Status;
                        if (status != status_Success) {
                            return;
                        }

                        //
                        // Audit event parameters
                        //
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditParameterDelete.Input inputAuditParameterDelete = new Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditParameterDelete.Input(
                                                                                outputBaseAuditTrailEventInsertUpdate.ID);
                        // The delete by the event's ID runs before the XML insert for the same ID;
                        // in the reverse order, the delete would follow the rows just inserted.
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditParameterDelete.Output outputAuditParameterDelete = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditParameterDelete.ExecuteNonQuery(conn, inputAuditParameterDelete);
                        status = outputAuditParameterDelete.Status;
                        if (status != status_Success) {
                            return;
                        }

                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditParametersXMLInsert.Input inputAuditParametersXMLInsert = new Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditParametersXMLInsert.Input(
                                                                                outputBaseAuditTrailEventInsertUpdate.ID,
                                                                                eventParameters);
                        // eventParameters can arrive null or empty here when parameterCount is 0,
                        // because validation allows that case.
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditParametersXMLInsert.Output outputAuditParametersXMLInsert = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditParametersXMLInsert.ExecuteNonQuery(conn, inputAuditParametersXMLInsert);
                        status = outputAuditParametersXMLInsert.Status;
                        if (status != status_Success) {
                            return;
                        }

                        //
                        // Audit event strings
                        //
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditEventStringsDelete.Input inputAuditEventStringsDelete = new Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditEventStringsDelete.Input(
                                                                                outputBaseAuditTrailEventInsertUpdate.ID);
                        // The format strings use the same delete-then-insert order, keyed by the
                        // same event ID.
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditEventStringsDelete.Output outputAuditEventStringsDelete = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditEventStringsDelete.ExecuteNonQuery(conn, inputAuditEventStringsDelete);
                        status = outputAuditEventStringsDelete.Status;
                        if (status != status_Success) {
                            return;
                        }

                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditEventStringsXmlInsert.Input inputAuditEventStringsXmlInsert = new Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditEventStringsXmlInsert.Input(
                                                                                outputBaseAuditTrailEventInsertUpdate.ID,
                                                                                eventFormatStrings);
                        // Validation does not check eventFormatStrings, so whatever the caller
                        // passed reaches this step.
                        Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditEventStringsXmlInsert.Output outputAuditEventStringsXmlInsert = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditEventStringsXmlInsert.ExecuteNonQuery(conn, inputAuditEventStringsXmlInsert);
                        status = outputAuditEventStringsXmlInsert.Status;
                        if (status != status_Success) {
                            return;
                        }
                        // The only Complete call, reached only after all seven steps report
                        // success.
                        scope.Complete();
                    }
                    catch (SqlException) {
                        // Rethrown unchanged; leaving the using blocks disposes the scope without
                        // Complete before the outer handler runs.
                        throw;
                    }
                }
            }
            catch (SqlException) {
                // Sets -3 and rethrows, so the caller still receives the exception.
                status = status_SqlExceptionStatus;
                throw;
            }
        }

        /// <summary>
        /// Returns 0, or -7 at the first failed check. Product name, category and event name must
        /// be non-empty, level must be non-zero, and a non-zero parameterCount requires
        /// eventParameters. Vendor, version, eventID and eventFormatStrings are not checked. For
        /// example, parameterCount 2 with an empty eventParameters gives -7, while parameterCount 0
        /// with a null eventParameters passes.
        /// </summary>
        private static int ValidateEventDefinitions(string productName,
                                                string productVendor,
                                                string productVersion,
                                                string category,
                                                int eventID,
                                                string eventName,
                                                short level,
                                                short parameterCount,
                                                string eventFormatStrings,
                                                string eventParameters
        ) {
            int status = status_Success;

            if (string.IsNullOrEmpty(productName)) {
                status = status_ParameterError;
                return status;
            }

            if (string.IsNullOrEmpty(category)) {
                status = status_ParameterError;
                return status;
            }

            // Only zero is rejected; any other value, negative included, passes.
            if (level == 0) {
                status = status_ParameterError;
                return status;
            }

            if (string.IsNullOrEmpty(eventName)) {
                status = status_ParameterError;
                return status;
            }

            if ((parameterCount != 0) && (string.IsNullOrEmpty(eventParameters))) {
                status = status_ParameterError;
                return status;
            }

            return status;
        }

        /// <summary>
        /// Input positions 0 to 9 follow the StoredProcedure parameters after clientVersion, in the
        /// same order.
        /// </summary>
        public struct Input {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)] public string ProductName;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)] public string ProductVendor;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)] public string ProductVersion;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(3)] public string Category;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(4)] public int EventID;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(5)] public string EventName;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(6)] public short Level;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(7)] public short ParameterCount;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(8)] public string EventFormatStrings;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(9)] public string EventParameters;

            /// <summary>
            /// Assigns each argument to the field of the same name, in the same order that
            /// StoredProcedure takes them.
            /// </summary>
            public Input(string productName,
                        string productVendor,
                        string productVersion,
                        string category,
                        int eventID,
                        string eventName,
                        short level,
                        short parameterCount,
                        string eventFormatStrings,
                        string eventParameters) {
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

        public struct Output {
            /// <summary>
            /// Status sits at position 10, right after the ten inputs.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(10, System.Data.SqlDbType.SmallInt)] public short Status;
        }

        /// <summary>
        /// Names for the procedure's variables; Status is the only output.
        /// </summary>
        public enum Variables {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] ProductName,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] ProductVendor,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] ProductVersion,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] Category,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] EventID,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] EventName,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] Level,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] ParameterCount,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] EventFormatStrings,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] EventParameters,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Output)] Status
        }
    }
}
