/*
 * Tells whether the database carries the extended property serviceConnectionPoint. The result is
 * true only when exactly one such property is counted.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class IsV1DirectAuditDatabase : AuditDatabaseStoredProcedure<IsV1DirectAuditDatabase, IsV1DirectAuditDatabase.Input, IsV1DirectAuditDatabase.Output, IsV1DirectAuditDatabase.Variables>
    {
        public struct Input { }
        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Bit)]
            public bool Result;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Result
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector,managementdb,setup_user")]
        public static void StoredProcedure(out bool result)
        {
            result = false;

            using (var conn = new SqlConnection("context connection=true"))
            {
                conn.Open();

                // COUNT returns one row even when nothing matches, so ExecuteScalar yields a boxed
                // int here and the cast below receives 0 rather than null.
                var query = String.Format(@"SELECT COUNT(value) FROM sys.extended_properties WHERE name = '{0}'", "serviceConnectionPoint");

                using (SqlCommand command = CreateCommand(conn, query))
                {
                    var v = (int)command.ExecuteScalar();
                    // A count of 0 gives false. Properties on different objects can share a name
                    // in sys.extended_properties, so any count other than 1, such as 2, also gives
                    // false.
                    result = v == 1;
                }
            }
        }
    }
}
