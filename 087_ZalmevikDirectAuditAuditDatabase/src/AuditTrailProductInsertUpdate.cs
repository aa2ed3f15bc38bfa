/*
 * Finds an audit product by name and returns its id. When no row has that name it creates the
 * product; otherwise it overwrites the row's vendor and version with the values passed. Each step
 * is one parameterized batch, assembled from the Tables and Variables names and run through the
 * SQL CLR pipe, and the id is read back from an output parameter. A null vendor or version is sent
 * as SQL NULL. A zero id after these steps gives status -1.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailProductInsertUpdate :
           AuditDatabaseStoredProcedure<
               AuditTrailProductInsertUpdate,
               AuditTrailProductInsertUpdate.Input,
               AuditTrailProductInsertUpdate.Output,
               AuditTrailProductInsertUpdate.Variables>
    {
        /// <summary>
        /// This procedure sets -1 when no id results and -3 on a SqlException; the event definition
        /// procedure passes these codes up unchanged.
        /// </summary>
        const int status_Success = 0;
        const int status_NoProductID = -1;
        const int status_ParametersMismatch = -2;
        const int status_SqlExceptionStatus = -3;
        const int status_NoAuditStore = -4;
        const int status_DatabaseNotAvailable = -5;

        #region StoredProcedure
        [Microsoft.SqlServer.Server.SqlProcedure(Name = nameof(AuditTrailProductInsertUpdate))]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = @"managementdb")]

        // Version of the parameters: starting at 19.1
        //
        // Version--: initial version
        // 
        public static void StoredProcedure
        (
            string clientVersion,	            // Version of the caller
            string productName,
            string productVendor,
            string productVersion,
            out int productID,
            out int status
        ) {
            status = status_Success;
            // Zero stands for no product, and the check after both branches compares against it.
            productID = 0;

            // Runs before the try, so its failures bypass the SQL exception status.
            Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailProductInsertUpdate.CheckVersion(clientVersion);

            try {

                //
                // The order is important.
                // Perform an update operation to make sure the audit product is updated with the correct
                // vendor and version number.
                //
                string selectProductId = Build(
                                "SELECT",
                                Variables.ProductID, "=",
                                Tables.AuditTrailProduct.ProductID,
                                "FROM ", typeof(Tables.AuditTrailProduct),
                                "WHERE",
                                Tables.AuditTrailProduct.Name, "=", Variables.ProductName
                            );

                using (SqlCommand cmd = CreateCommand(selectProductId)) {
                    cmd.Parameters.Add(new SqlParameter("@ProductName", productName));
                    // Int output parameter that receives the ProductID of the found row after
                    // execution.
                    cmd.Parameters.Add(new SqlParameter("@ProductID", SqlDbType.Int) { Direction = ParameterDirection.Output });

                    Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmd);

                    cmd.GetValue(Variables.ProductID, ref productID);

                    // A non-zero id means the name exists. Its vendor and version are overwritten,
                    // and the id stays as found.
                    if (productID != 0) {
                        string updateProductIdWithVersion = Build(
                                        "UPDATE", typeof(Tables.AuditTrailProduct),
                                        "SET",
                                        Tables.AuditTrailProduct.Vendor, "=", Variables.ProductVendor,
                                        ",",
                                        Tables.AuditTrailProduct.Version, "=", Variables.ProductVersion,
                                        "WHERE", Tables.AuditTrailProduct.ProductID, "=", productID
                                    );

                        using (SqlCommand cmdUpdate = CreateCommand(updateProductIdWithVersion)) {
                            //
                            // The vendor and/or version might be null, but no harm adding them everytime.
                            //
                            cmdUpdate.Parameters.Add(new SqlParameter("@ProductVendor", productVendor ?? (object)DBNull.Value));
                            // A null argument becomes DBNull, so the column is set to SQL NULL.
                            // Passing a null vendor for a product that already has one clears the
                            // stored vendor.
                            cmdUpdate.Parameters.Add(new SqlParameter("@ProductVersion", productVersion ?? (object)DBNull.Value));
                            cmdUpdate.Parameters.Add(new SqlParameter("@ProductID", productID));

                            Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmdUpdate);
                        }
                    }
                    else {
                        // No row has that name. The batch inserts the name, vendor and version,
                        // then stores the new row's identity in @ProductID through @@IDENTITY.
                        string insertProduct = Build(
                                        "INSERT INTO", typeof(Tables.AuditTrailProduct), "(",
                                        List(Tables.AuditTrailProduct.Name,
                                                Tables.AuditTrailProduct.Vendor,
                                                Tables.AuditTrailProduct.Version
                                        ), ") VALUES (",
                                        List(Variables.ProductName,
                                                Variables.ProductVendor,
                                                Variables.ProductVersion
                                        ), ");",
                                        "SET", Variables.ProductID, "=@@IDENTITY"
                                    );

                        using (SqlCommand cmdInsert = CreateCommand(insertProduct)) {
                            // ProductName is passed as given, while a null vendor or version is
                            // again sent as DBNull.
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductName", productName));
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductVendor", productVendor ?? (object)DBNull.Value));
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductVersion", productVersion ?? (object)DBNull.Value));
                            cmdInsert.Parameters.Add(new SqlParameter("@ProductID", SqlDbType.Int) { Direction = ParameterDirection.Output });

                            Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmdInsert);

                            // A new row with identity 7 returns a productID of 7.
                            cmdInsert.GetValue(Variables.ProductID, ref productID);
                        }
                    }

                    //
                    // Check the status based on this update
                    //
                    if (productID == 0) {
                        // Zero after either branch means no id was found or created.
                        status = status_NoProductID;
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
        /// Positions 0 to 2 follow the StoredProcedure inputs after clientVersion.
        /// </summary>
        public struct Input {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)] public string ProductName;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)] public string ProductVendor;
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)] public string ProductVersion;

            public Input(string productName, string productVendor, string productVersion) {
                ProductName = productName;
                ProductVendor = productVendor;
                ProductVersion = productVersion;
            }
        }

        public struct Output {
            /// <summary>
            /// Positions 3 and 4 match the productID and status out parameters. The event
            /// definition procedure reads productID from here as the key for its category step.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, System.Data.SqlDbType.SmallInt)] public int productID;
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(4, System.Data.SqlDbType.SmallInt)] public short Status;
        }

        /// <summary>
        /// Variable names used in the built SQL; ProductID and Status are the outputs.
        /// </summary>
        public enum Variables {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] ProductName,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] ProductVendor,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Input)] ProductVersion,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Output)] ProductID,
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Common.SqlClr.Direction.Output)] Status
        }
        #endregion
    }
}
