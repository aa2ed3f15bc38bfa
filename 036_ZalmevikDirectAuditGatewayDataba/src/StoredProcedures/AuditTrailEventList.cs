/*
 * Lists audit trail events from the audit store database associated with this server by calling
 * that database's own AuditTrailEventList procedure. It checks the client version and the filter
 * arguments, looks up the store database through AuditTrailEventUtil, then passes locale, product
 * and category on and hands the command to Execute. Output describes the columns of the returned
 * rows, and a SqlException is passed to RaiseError.
 */
#region Using directives
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditTrailEventList : GatewayStoredProcedure<AuditTrailEventList, AuditTrailEventList.Input, AuditTrailEventList.Output, AuditTrailEventList.Variables>
    {
        [SqlProcedure(Name = "AuditTrailEventList")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
        ExecuteBy = "user")]
        public static void StoredProcedure(
        string clientVersion,
        [SqlFacet(IsNullable = true)]
        int locale,
        [SqlFacet(IsNullable = true)]
        string product,
        [SqlFacet(IsNullable = true)]
        string category)
        {
            CheckVersion(clientVersion);

            // Category filters only within a product. A category with a null or empty product is
            // rejected, while a product alone, or no filter at all, is accepted.
            if (string.IsNullOrEmpty(product) && !string.IsNullOrEmpty(category))
            {
                RaiseError(ErrorState.InvalidArgument,  "Requires product specification when category is specified.");
            }

            int databaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase();
            // 0 means GetAssociatedAuditStoreDatabase found no store database for this server.
            if (databaseId == 0)
            {
                RaiseError(ErrorState.OperationFails, "Cannot find any configured Audit Store database for this installation.");
            }

            // Only a SqlException from the store call goes to RaiseError; the store lookup above
            // lies outside this try.
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                const string insertProc = "AuditTrailEventList";

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = CreateCommand(connection, insertProc, true))
                    {
                        cmd.Parameters.Add(new SqlParameter("@Locale", locale));
                        // Only null becomes DBNull; an empty product or category string is sent as
                        // an empty string, not as NULL.
                        cmd.Parameters.Add(new SqlParameter("@Product", (object)product ?? DBNull.Value));
                        cmd.Parameters.Add(new SqlParameter("@Category", (object)category ?? DBNull.Value));

                        Execute(cmd);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }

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
                Locale = locale;
                Product = product;
                Category = category;
            }
        }

        public struct Output
        {
            [ColumnMapping()]
            public string Name;
            [ColumnMapping()]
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
            Locale,
            [Variable(Direction.Input)]
            Product,
            [Variable(Direction.Input)]
            Category,
        }
    }
}
