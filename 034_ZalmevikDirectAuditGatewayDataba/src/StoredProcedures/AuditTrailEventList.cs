/*
 * Lists audit trail events by calling the AuditTrailEventList procedure in the audit store
 * database resolved by AuditTrailEventUtil, passing a locale and optional product and category
 * filters. The argument and store checks run before the remote call, and a SqlException from the
 * store is passed to RaiseError.
 */
using System;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Retrieves the list of available Audit Trail events matching all of the specified categories.
    /// If Category is specified, the Product cannot be empty.
    /// </summary>
    public class AuditTrailEventList : GatewayStoredProcedure<
        AuditTrailEventList, 
        AuditTrailEventList.Input,
        AuditTrailEventList.Output,
        AuditTrailEventList.Variables>
    {
        /// <summary>
        /// Retrieves the list of available Audit Trail events that the user has access to.
        /// </summary>
        /// <param name="category">If specified, only events from this category will be available.</param>
        /// <param name="product">If specified, only events from this product will be available.</param>
        [SqlProcedure(Name = "AuditTrailEventList")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, 
            [SqlFacet(IsNullable = true)] int locale,
            [SqlFacet(IsNullable = true)] string product, 
            [SqlFacet(IsNullable = true)] string category)
        {
            CheckVersion(clientVersion);

            // A category needs a product. For example, a null product with a category set fails
            // this check, while a product with no category, or neither filter, is accepted.
            if (string.IsNullOrEmpty(product) && !string.IsNullOrEmpty(category))
            {
                RaiseError(ErrorState.ProductSpecificationRequired, "Requires product specification when category is specified.");
            }

            // A store database id of 0 means no store was matched for this server by subnet or by
            // site.
            int storeDatabaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            if (storeDatabaseId == 0)
            {
                RaiseError(ErrorState.NoAuditStoreFound, "Cannot find any configured Audit Store database for this installation.");
            }

            try
            {
                string storeDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(storeDatabaseId);
                string queryText = "AuditTrailEventList";

                // The command runs on a new connection to the store database, which the using
                // blocks close when Execute returns or throws.
                using (SqlConnection connection = new SqlConnection(storeDatabaseConnectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, queryText, true))
                    {
                        command.Parameters.Add(new SqlParameter("@Locale", locale));
                        // Null filters go as DBNull.Value so the store procedure receives SQL
                        // NULL. An empty string is passed as given, so an empty product with no
                        // category reaches the store as an empty string, not as NULL.
                        command.Parameters.Add(new SqlParameter("@Product", product ?? (object)DBNull.Value));
                        command.Parameters.Add(new SqlParameter("@Category", category ?? (object)DBNull.Value));

                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Locale, Product and Category take indices 0 to 2, matching the Variables values of the
        /// same names and the parameter order after clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int Locale;
            [InputMapping(1)]
            public string Product;
            [InputMapping(2)]
            public string Category;

            public Input(int locale, string product, string category)
            {
                this.Locale = locale;
                this.Product = product;
                this.Category = category;
            }
        }

        /// <summary>
        /// Fields marked ColumnMapping describe the columns of each result row and carry no index,
        /// unlike the Input fields.
        /// </summary>
        public struct Output
        {
            [ColumnMapping]
            public string Name;
            [ColumnMapping]
            public string CategoryName;
            [ColumnMapping]
            public DateTime EventTime;
            [ColumnMapping]
            public string Machine;
            [ColumnMapping]
            public string Username;
            [ColumnMapping]
            public byte[] UserSid;
            [ColumnMapping]
            public Guid SessionID;
            [ColumnMapping]
            public string FormatString;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Locale = 0,
            [Variable(Direction.Input)]
            Product = 1,
            [Variable(Direction.Input)]
            Category = 2
        }
    }
}
