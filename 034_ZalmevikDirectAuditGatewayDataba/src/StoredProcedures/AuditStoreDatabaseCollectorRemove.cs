#pragma warning disable 1591

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    public class AuditStoreDatabaseCollectorRemove:GatewayStoredProcedure<AuditStoreDatabaseCollectorRemove, AuditStoreDatabaseCollectorRemove.Input, AuditStoreDatabaseCollectorRemove.Output, AuditStoreDatabaseCollectorRemove.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Int32 DatabaseId;

            [InputMapping(1)]
            public Byte[] CollectorSid;

            public Input(Int32 databaseId, Byte[] collectorSid)
            {
                this.DatabaseId = databaseId;
                this.CollectorSid = collectorSid;
            }
        }

        /// <summary>
        /// Count maps to ordinal 2, the only output slot in Variables.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,

            [Variable(Direction.Input)]
            CollectorSid,

            [Variable(Direction.Output)]
            Count,
        }

        [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion,
            Int32 databaseId,
            Byte[] collectorSid,
            out Int32 count)
        {
            // CheckVersion runs before the permission test, so a version mismatch is handled
            // before any permission check takes place.
            AuditStoreDatabaseCollectorRemove.CheckVersion(clientVersion);

            // Because of short-circuiting, CanManageAuditStoreDatabaseCollector(databaseId) is
            // evaluated only when CanManageCollector is false. Either one being true lets the call
            // continue.
            if (!(CanManageCollector || CanManageAuditStoreDatabaseCollector(databaseId)))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseCollectorRemove stored procedure.");
            }

            // count is assigned here rather than at the top, and it is assigned on every path that
            // returns after the permission test.
            count = 0;
            string connectionString;

            try
            {
                connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection gmcon = new SqlConnection(connectionString))
                {
                    gmcon.Open();
                    using (SqlCommand lccmd = CreateCommand(gmcon, "CollectorRemove", true))
                    {
                        // As in the get procedures, only the SID is sent. databaseId is used only
                        // to pick the connection string.
                        lccmd.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));

                        SqlParameter countParameter = new SqlParameter("@Count", System.Data.SqlDbType.Int);
                        countParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(countParameter);

                        lccmd.ExecuteNonQuery();

                        // After ExecuteNonQuery, count receives the value from the @Count output
                        // parameter.
                        SqlHelper.GetValue(lccmd, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handed to RaiseError. Any other exception type propagates
                // out of the method.
                AuditStoreDatabaseCollectorRemove.RaiseError(ex);
            }
        }
    }
}

#pragma warning restore 1591
