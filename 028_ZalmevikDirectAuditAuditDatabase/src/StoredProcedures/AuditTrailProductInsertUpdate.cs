/*
 * Registers or refreshes a product record keyed by its name and returns the product's ID. A SELECT
 * by name fills the ProductID output parameter. A non-zero ID leads to an UPDATE of vendor and
 * version on that row, while 0 leads to an INSERT of name, vendor and version whose identity
 * becomes the returned ID. An ID still 0 after either path gives status -1, and SQL errors set
 * status -3 before being rethrown. Input, Output and Variables tie the parameters to numbered
 * variables through attributes handed to the generic base class.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailProductInsertUpdate : AuditDatabaseStoredProcedure
        <
            AuditTrailProductInsertUpdate, 
            AuditTrailProductInsertUpdate.Input, 
            AuditTrailProductInsertUpdate.Output, 
            AuditTrailProductInsertUpdate.Variables
        >
    {
        public struct Input
        {
            [InputMapping((int)Variables.ProductName)]
            public string ProductName;

            [InputMapping((int)Variables.ProductVendor)]
            public string ProductVendor;

            [InputMapping((int)Variables.ProductVersion)]
            public string ProductVersion;

            public Input(string productName, string productVendor, string productVersion)
            {
                ProductName = productName;
                ProductVendor = productVendor;
                ProductVersion = productVersion;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.ProductID,SqlDbType.SmallInt)]
            public int productID;

            [OutputMapping((int)Variables.Status,SqlDbType.SmallInt)]
            public short Status;
        }

        /// <summary>
        /// The mapping attributes use these members cast to int: ProductName 0, ProductVendor 1,
        /// ProductVersion 2, ProductID 3, Status 4.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ProductName,
            [Variable(Direction.Input)]
            ProductVendor,
            [Variable(Direction.Input)]
            ProductVersion,
            [Variable(Direction.Output)]
            ProductID,
            [Variable(Direction.Output)]
            Status,
        }

        /// <summary>
        /// These are the values written to status; this procedure itself sets only 0, -1 or -3.
        /// </summary>
        private const int status_Success			=  0;
        private const int status_NoProductID		= -1;
        private const int status_ParametersMismatch = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoAuditStore		= -4;
        private const int status_DatabaseNotAvailable = -5;

        [SqlProcedure(Name = "AuditTrailProductInsertUpdate"), StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string productName, string productVendor, string productVersion, out int productID, out int status)
        {
            status = status_Success;
            // productID starts at 0, which the branch below reads as "no product with this name".
            productID = 0;

            // This runs outside the try block, so its exceptions skip the status -3 handler.
            CheckVersion(clientVersion);
            
            try
            {                              
                // check if this product exists
                string select = Build
                    (
                        "SELECT", Variables.ProductID, "=", Tables.AuditTrailProduct.ProductID,
                        "FROM ", typeof(Tables.AuditTrailProduct),
                        "WHERE", Tables.AuditTrailProduct.Name, "=", Variables.ProductName
                    );                
                // Only the name is matched, so a later call with the same name but a new vendor or
                // version updates the existing row rather than adding another.
                using (SqlCommand cmd = CreateCommand(select))
                {
                    cmd.Parameters.Add(new SqlParameter("@ProductName", productName));
                    cmd.Parameters.Add(new SqlParameter("@ProductID", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output }
                    );
                    // After execution, @ProductID holds the ID of the row with this name, if any.
                    SqlContext.Pipe.ExecuteAndSend(cmd);

                    SqlHelper.GetValue(cmd, Variables.ProductID, ref productID);

                    string update;
                    // Example: if "Agent" already has ID 7, that row's vendor and version are
                    // updated and 7 is returned. Otherwise a new row is inserted and its identity,
                    // say 8, is returned.
                    if (productID != 0)
                    {
                        // Name is not in the SET list because it is the key the row was found by.
                        update = Build
                        (
                            "UPDATE", typeof(Tables.AuditTrailProduct),
                            "SET", Tables.AuditTrailProduct.Vendor, "=", Variables.ProductVendor, ",", Tables.AuditTrailProduct.Version, "=", Variables.ProductVersion,
                            "WHERE", Tables.AuditTrailProduct.ProductID, "=", Variables.ProductID
                        );
                        using (SqlCommand cmdUpdate = CreateCommand(update))
                        {
                            // A SqlParameter whose Value is a C# null counts as not supplied, so a
                            // null vendor or version is sent as DBNull.Value to store SQL NULL.
                            cmdUpdate.Parameters.Add(new SqlParameter("@ProductVendor", productVendor == null ? DBNull.Value : productVendor));
                            cmdUpdate.Parameters.Add(new SqlParameter("@ProductVersion", productVersion == null ? DBNull.Value : productVersion));
                            cmdUpdate.Parameters.Add(new SqlParameter("@ProductID", productID));
                            SqlContext.Pipe.ExecuteAndSend(cmdUpdate);
                        }
                    }
                    else
                    {

                        // The INSERT and the SET of @ProductID run as one batch, so @@IDENTITY is
                        // read right after the row is added.
                        string insert = Build
                        (
                            "INSERT INTO", typeof(Tables.AuditTrailProduct),
                            "(", List(Tables.AuditTrailProduct.Name, Tables.AuditTrailProduct.Vendor, Tables.AuditTrailProduct.Version), ") VALUES (",
                            List(Variables.ProductName, Variables.ProductVendor, Variables.ProductVersion), ");",
                            "SET", Variables.ProductID, "=@@IDENTITY"
                        );
                        using (SqlCommand cmdInsert = CreateCommand(insert))
                        {
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductName", productName));
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductVendor", productVendor == null ? DBNull.Value : productVendor));
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductVersion", productVersion == null ? DBNull.Value : productVersion));
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductID", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output });
                            SqlContext.Pipe.ExecuteAndSend(cmdInsert);

                            // This overwrites the 0 left by the lookup with the new row's
                            // identity.
                            SqlHelper.GetValue(cmdInsert, Variables.ProductID, ref productID);
                        }
                    }

                    // A value of 0 here means neither the lookup nor the insert yielded an ID.
                    if (productID == 0)
                    {
                        status = status_NoProductID;
                    }
                }
            }
            catch (SqlException)
            {
                // The status is set before rethrowing, so the SqlException still propagates to the
                // caller.
                status = status_SqlExceptionStatus;
                throw;
            }            
        }
    }
}
