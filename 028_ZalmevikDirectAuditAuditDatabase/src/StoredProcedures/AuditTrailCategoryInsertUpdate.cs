/*
 * Looks up an audit trail category by product ID and category name and returns its ID, adding a
 * new row when none matches. The SELECT fills the CategoryID output parameter. When that stays 0,
 * a second batch inserts the row, reads the new identity and copies it into the row's CategoryID
 * column, so that column and UniqueID end up equal. A result still 0 gives status -2, and SQL
 * errors set status -3 before being rethrown.
 */
using System.Data.SqlClient;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailCategoryInsertUpdate : AuditDatabaseStoredProcedure
        <
            AuditTrailCategoryInsertUpdate, 
            AuditTrailCategoryInsertUpdate.Input, 
            AuditTrailCategoryInsertUpdate.Output, 
            AuditTrailCategoryInsertUpdate.Variables
        >
    {
        public struct Input
        {
            [InputMapping((int)Variables.ProductID)]
            public int ProductID;

            [InputMapping((int)Variables.Category)]
            public string Category;            

            public Input(int productID, string category)
            {
                this.ProductID = productID;
                this.Category = category;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.CategoryID,SqlDbType.Int)]
            public int CategoryID;

            [OutputMapping((int)Variables.Status,SqlDbType.SmallInt)]
            public short Status;
        }

        /// <summary>
        /// The mapping attributes use these members cast to int: ProductID is 0, Category 1,
        /// CategoryID 2 and Status 3.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ProductID,
            [Variable(Direction.Input)]
            Category,
            [Variable(Direction.Output)]
            CategoryID,
            [Variable(Direction.Output)]
            Status,
        }

        /// <summary>
        /// These are the values written to the status out parameter; this procedure itself sets
        /// only 0, -2 or -3.
        /// </summary>
        private const int status_Success			= 0;
        private const int status_NoProductID		= -1;        
        private const int status_NoCategoryID		= -2;        
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoAuditStore		= -4;
        private const int status_DatabaseNotAvailable = -5;

        /// <summary>
        /// Zero serves two purposes: it is the "not found" result of the lookup, and it is the
        /// placeholder CategoryID the insert writes before the real value is known.
        /// </summary>
        private const int defaultCategoryID = 0;

        [SqlProcedure(Name = "AuditTrailCategoryInsertUpdate"), StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int productID, string category, out int categoryID, out int status)
        {
            status = status_Success;
            // categoryID starts at 0, which the checks below read as "no category".
            categoryID = 0;

            // This runs before the try block, so an exception from the version check is not turned
            // into status -3.
            CheckVersion(clientVersion);
            
            try
            {
                // check if this combination exists
                string select = Build
                (
                    "SELECT", Variables.CategoryID, "=", Tables.AuditTrailCategory.UniqueID,
                    "FROM ", typeof(Tables.AuditTrailCategory),
                    "WHERE", Tables.AuditTrailCategory.ProductID, "=", Variables.ProductID, "AND", Tables.AuditTrailCategory.Category, "=", Variables.Category
                );                
                using (SqlCommand cmd = CreateCommand(select))
                {    
                    cmd.Parameters.Add(new SqlParameter("@ProductID", productID));
                    cmd.Parameters.Add(new SqlParameter("@Category", category));
                    cmd.Parameters.Add(new SqlParameter("@CategoryID", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output });
                    // Once this executes, @CategoryID holds the UniqueID of the row matching both
                    // product and name, if there is one.
                    SqlContext.Pipe.ExecuteAndSend(cmd);

                    SqlHelper.GetValue(cmd, Variables.CategoryID, ref categoryID);

                    // No matching row, so insert one. Example: if the new row gets identity 42, it
                    // is first written with CategoryID 0, @CategoryID becomes 42, and the UPDATE
                    // sets that row's CategoryID column to 42.
                    if (categoryID == defaultCategoryID)
                    {
                        // The insert, identity read and update run as one batch, so @CategoryID
                        // carries the identity from the SET into the UPDATE's WHERE clause.
                        string insert = Build
                        (
                            "INSERT INTO", typeof(Tables.AuditTrailCategory),
                            "(", List(Tables.AuditTrailCategory.ProductID, Tables.AuditTrailCategory.CategoryID, Tables.AuditTrailCategory.Category), ") VALUES (",
                            List(Variables.ProductID, defaultCategoryID, Variables.Category), ");",
                            "SET", Variables.CategoryID, "=@@IDENTITY;",
                            "UPDATE ", typeof(Tables.AuditTrailCategory),
                            "SET ", Tables.AuditTrailCategory.CategoryID, "=", Variables.CategoryID,
                            "WHERE", Tables.AuditTrailCategory.UniqueID, "=", Variables.CategoryID
                        );
                        using (SqlCommand cmdInsert = CreateCommand(insert))
                        {
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductID", productID));
                            cmdInsert.Parameters.Add(new SqlParameter("@Category", category));
                            cmdInsert.Parameters.Add(new SqlParameter("@CategoryID", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output });
                            SqlContext.Pipe.ExecuteAndSend(cmdInsert);

                            SqlHelper.GetValue(cmdInsert, Variables.CategoryID, ref categoryID);
                        }
                    }

                    // A value still 0 here means neither the lookup nor the insert produced an ID.
                    if (categoryID == defaultCategoryID)
                    {
                        status = status_NoCategoryID;
                    }
                }
            }
            catch (SqlException)
            {
                // The status is set before rethrowing, so the SqlException still reaches the
                // caller.
                status = status_SqlExceptionStatus;
                throw;
            }            
        }
    }
}
