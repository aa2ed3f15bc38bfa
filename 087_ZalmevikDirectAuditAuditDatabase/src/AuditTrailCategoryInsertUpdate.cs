/*
 * Looks up the id of an audit category row for a given product id and category name, creates the
 * row when none matches, and returns the id with a status code. The lookup and the optional insert
 * are each one parameterized batch. The batch text is assembled from the Tables and Variables
 * names and run through the SQL CLR pipe, and the id is read back from an output parameter. Input,
 * Output and Variables describe the procedure's parameters to the shared base class, so their
 * positions must match the StoredProcedure signature.
 */
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailCategoryInsertUpdate :
           AuditDatabaseStoredProcedure<
               AuditTrailCategoryInsertUpdate,
               AuditTrailCategoryInsertUpdate.Input,
               AuditTrailCategoryInsertUpdate.Output,
               AuditTrailCategoryInsertUpdate.Variables>
    {
        /// <summary>
        /// Status codes returned through the status out parameter, where 0 is success. This
        /// procedure sets -2 when no id results and -3 on a SqlException.
        /// </summary>
        const int status_Success = 0;
        const int status_NoProductID = -1;
        const int status_NoCategoryID = -2;
        const int status_SqlExceptionStatus = -3;
        const int status_NoAuditStore = -4;
        const int status_DatabaseNotAvailable = -5;

        /// <summary>
        /// Value written into the CategoryID column of a new row before the same batch overwrites
        /// it with the row's own identity.
        /// </summary>
        const int defaultCategoryID = 0;

        #region StoredProcedure
        [Microsoft.SqlServer.Server.SqlProcedure(Name = nameof(AuditTrailCategoryInsertUpdate))]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = @"managementdb")]
        //
        // Version of the parameters: starting at 19.1
        //
        // Version--. Initial version
        // 
        public static void StoredProcedure
        (
            string clientVersion,	            // Version of the caller
            int productID,
            string category,
            out int categoryID,
            out int status
        ) {
            // Both out parameters are set first, so they are defined on every normal return; a
            // categoryID of 0 stands for no category.
            status = status_Success;

            categoryID = 0;

            // Runs before the try, so whatever it throws does not go through the SQL exception
            // status below.
            Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailCategoryInsertUpdate.CheckVersion(clientVersion);

            try {

                // Finds the row that matches both the product id and the category name, and stores
                // its UniqueID in the @CategoryID output variable.
                string selectCategoryId = Build(
                                "SELECT",
                                Variables.CategoryID, "=",
                                Tables.AuditTrailCategory.UniqueID,
                                "FROM ", typeof(Tables.AuditTrailCategory),
                                "WHERE",
                                Tables.AuditTrailCategory.ProductID, "=", Variables.ProductID,
                                "AND",
                                Tables.AuditTrailCategory.Category, "=", Variables.Category
                            );

                using (SqlCommand cmd = CreateCommand(selectCategoryId)) {
                    cmd.Parameters.Add(new SqlParameter("@ProductID", productID));
                    cmd.Parameters.Add(new SqlParameter("@Category", category));
                    // Declared as an Int output so its value can be read after execution; all
                    // three parameter names match the Variables members that the built text refers
                    // to.
                    cmd.Parameters.Add(new SqlParameter("@CategoryID", SqlDbType.Int) { Direction = ParameterDirection.Output });

                    // ExecuteAndSend runs the batch and sends any results to the caller; the
                    // output parameter holds its value only after this returns.
                    Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmd);

                    cmd.GetValue(Variables.CategoryID, ref categoryID);

                    // Zero means the lookup found no row. The batch inserts the row with
                    // CategoryID 0, captures the new row's identity through @@IDENTITY, and then
                    // sets that row's CategoryID to the same value. For example, a new row with
                    // UniqueID 42 ends with CategoryID 42, and the out parameter is 42.
                    if (categoryID == 0) {
                        string insertCategoryId = Build(
                                        "INSERT INTO", typeof(Tables.AuditTrailCategory), "(",
                                        List(Tables.AuditTrailCategory.ProductID, Tables.AuditTrailCategory.CategoryID, Tables.AuditTrailCategory.Category), ") VALUES (",
                                        List(Variables.ProductID, defaultCategoryID, Variables.Category),
                                        ");",
                                        "SET", Variables.CategoryID, "=@@IDENTITY;",
                                        // Next, perform the same set of statements to update the 
                                        // categoryID
                                        "UPDATE ", typeof(Tables.AuditTrailCategory),
                                        "SET ",
                                        Tables.AuditTrailCategory.CategoryID, "=", Variables.CategoryID,
                                        "WHERE", Tables.AuditTrailCategory.UniqueID, "=", Variables.CategoryID
                                    );

                        // This is a separate command, so it needs its own copies of the
                        // parameters; the new identity comes back through @CategoryID.
                        using (SqlCommand cmdInsert = CreateCommand(insertCategoryId)) {
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductID", productID));
                            cmdInsert.Parameters.Add(new SqlParameter("@Category", category));
                            cmdInsert.Parameters.Add(new SqlParameter("@CategoryID", SqlDbType.Int) { Direction = ParameterDirection.Output });

                            Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmdInsert);

                            cmdInsert.GetValue(Variables.CategoryID, ref categoryID);
                        }
                    }

                    // Still zero after both steps means neither the lookup nor the insert produced
                    // an id.
                    if (categoryID == 0) {
                        status = status_NoCategoryID;
                    }
                }
            }
            catch (SqlException) {
                // Records -3 and rethrows, so the caller still receives the error.
                status = status_SqlExceptionStatus;
                throw;
            }
        }
        #endregion

        #region Parameters
        /// <summary>
        /// The mapping indices count the StoredProcedure parameters starting from productID and
        /// skip clientVersion.
        /// </summary>
        public struct Input {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)] public int ProductID;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)] public string Category;

            public Input(int productID, string category) {
                ProductID = productID;
                Category = category;
            }
        }

        /// <summary>
        /// Positions 2 and 3 match the categoryID and status out parameters. The event definition
        /// procedure reads CategoryID from here as the key for its event step.
        /// </summary>
        public struct Output {
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(2, SqlDbType.Int)] public int CategoryID;
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, SqlDbType.SmallInt)] public short Status;
        }

        /// <summary>
        /// Names used as @-variables in the built SQL; the direction marks which ones are read back
        /// after execution.
        /// </summary>
        public enum Variables {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] ProductID,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] Category,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Output)] CategoryID,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Output)] Status
        }
        #endregion
    }
}
