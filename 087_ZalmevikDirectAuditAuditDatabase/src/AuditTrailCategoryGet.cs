/*
 * Looks up the numeric ID of an audit trail category by product name and category name, joining
 * the category and product tables on ProductID. The ID comes back through an output variable. If
 * it is still zero afterward, the procedure raises the unsupported-product error instead of
 * returning normally.
 */
using System;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailCategoryGet : AuditDatabaseStoredProcedure<AuditTrailCategoryGet, AuditTrailCategoryGet.Input, AuditTrailCategoryGet.Output, AuditTrailCategoryGet.Variables>
    {
        public struct Input
        {
            [InputMapping( 0 )]
            public String Product;
            [InputMapping( 1 )]
            public String Category;

            public Input( String product, String category )
            {
                Product = product;
                Category = category;
            }
        }

        public struct Output
        {
            [ OutputMapping( 2, SqlDbType.Int ) ]
            public Int32 CategoryID;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]         Product,
            [Variable( Direction.Input )]       Category,
            [Variable( Direction.Output )]      CategoryID,
        }

        [ SqlProcedure( Name = "AuditTrailCategoryGet" ) ]
        [ StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector" ) ]
        public static void StoredProcedure( String clientVersion, String product, String category, out Int32 categoryID )
        {
            CheckVersion( clientVersion );
            // Zero is the marker checked after the query, so it is set before anything can
            // overwrite it.
            categoryID = 0;

            // The two tables in the FROM list are joined by the ProductID equality in WHERE. If
            // several rows matched, SQL Server's variable assignment would keep only one of them.
            string query = Build(
                "SELECT",
                Variables.CategoryID, "=", AuditTrailCategory.UniqueID,
                " FROM ",
                    List( typeof( AuditTrailCategory ), typeof( AuditTrailProduct ) ),
                " WHERE ",
                    AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                " AND ",
                    AuditTrailProduct.Name, "=", Variables.Product,
                    " AND ",
                    AuditTrailCategory.Category, "=", Variables.Category );

            using( var command = CreateCommand( query ) )
            {
                command.Parameters.AddRange(
                    Parameters(
                        new Input( product, category ) ) );

                SqlContext.Pipe.ExecuteAndSend( command );

                SqlHelper.GetValue( command, Variables.CategoryID, ref categoryID );
            }

            // A zero result is treated as no usable category and reported as an unsupported
            // product rather than returned.
            if( categoryID == 0 )
            {
                RaiseUnsupportedProductException();
            }
        }
    }
}
