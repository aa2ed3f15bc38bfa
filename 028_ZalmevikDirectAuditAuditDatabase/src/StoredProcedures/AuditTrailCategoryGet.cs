/*
 * Looks up the numeric ID of an audit trail category by product name and category name, and
 * returns it as an output parameter. When no ID is found, it raises an unsupported-product error
 * instead. The query joins AuditTrailCategory to AuditTrailProduct on ProductID and assigns the
 * matching UniqueID to the @CategoryID variable. The two names are bound through the Input struct,
 * and the output is read back after execution.
 */
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using SqlClr = Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// A stored procedure to get the category id.
    /// </summary>
    public class AuditTrailCategoryGet : AuditDatabaseStoredProcedure<AuditTrailCategoryGet, AuditTrailCategoryGet.Input, AuditTrailCategoryGet.Output, AuditTrailCategoryGet.Variables>
    {
        /// <summary>
        /// input parameters
        /// </summary>
        public struct Input                        // Input struct
        {
            [InputMapping((int)Variables.Product)]
            public string Product;        	// @Product

            [InputMapping((int)Variables.Category)]
            public string Category;        	// @Category


            public Input(string product, string category)
            {
                this.Product = product;
                this.Category = category;
            }
        }

        /// <summary>
        /// output parameters.
        /// </summary>
        public struct Output                    // Output struct
        {
            /// <summary>
            /// CategoryID is filled by a SELECT that assigns a variable rather than returning rows,
            /// so the caller gets the ID only through this output.
            /// </summary>
            [OutputMapping((int)Variables.CategoryID, SqlDbType.Int)]
            public int CategoryID;            // @CategoryID
        }

        /// <summary>
        /// variables used.
        /// </summary>
        public enum Variables                    // Colomn List Enum is optional
        {
            [Variable(Direction.Input)]
            Product,        	// @Product

            [Variable(Direction.Input)]
            Category,        	// @Category

            [Variable(Direction.Output)]
            CategoryID,        	// @CategoryID
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="product"></param>
        /// <param name="category"></param>
        /// <param name="categoryID"></param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditTrailCategoryGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(string clientVersion, string product, string category, out int categoryID)
        {
            CheckVersion(clientVersion);
            // categoryID starts at 0 so that it is assigned before being passed by ref. That 0
            // also serves as the not-found marker tested after the query.
            categoryID = 0;

            // command
            string Query = SqlClr.StoredProcedure<AuditTrailCategoryGet, Input, Output, Variables>.Build(
                "SELECT",
                Variables.CategoryID, "=", AuditTrailCategory.UniqueID,
                " FROM ",
                SqlClr.StoredProcedure<AuditTrailCategoryGet, Input, Output, Variables>.List(typeof(AuditTrailCategory), typeof(AuditTrailProduct)),
                " WHERE ",
                AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                " AND ",
                AuditTrailProduct.Name, "=", Variables.Product,
                " AND ",
                AuditTrailCategory.Category, "=", Variables.Category
                );

            // connection
            using (SqlCommand cmd = SqlClr.StoredProcedure<AuditTrailCategoryGet, Input, Output, Variables>.CreateCommand(Query))
            {
                // Product and Category are handed over as an Input value, whose fields carry the
                // InputMapping to @Product and @Category used in the WHERE clause.
                cmd.Parameters.AddRange(Parameters(new Input(product, category)));

                // execute
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // fetching the results
                SqlHelper.GetValue<int>(cmd, Variables.CategoryID, ref categoryID);
            }
            // Throw exception if product or category is not supported.
            if (categoryID == 0)
            {
                // This is reached whenever the ID read back is 0. A category that exists only
                // under a different product fails the ProductID join, so it cannot supply an ID.
                RaiseUnsupportedProductException();
            }
        }
    }
}
