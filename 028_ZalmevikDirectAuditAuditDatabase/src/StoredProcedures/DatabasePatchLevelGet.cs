/*
 * Reports the database patch level, read from the extended property DatabasePatchLevel and
 * converted to an integer by the server.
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
    public class DatabasePatchLevelGet : AuditDatabaseStoredProcedure<DatabasePatchLevelGet, DatabasePatchLevelGet.Input, DatabasePatchLevelGet.Output, DatabasePatchLevelGet.Variables>
    {
        public struct Input { }
        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Int)]
            public int PatchLevel;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            PatchLevel
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(out int patchLevel)
        {
            // Returns 0 when no such property exists, because ExecuteScalar then yields null and
            // the assignment below is skipped.
            patchLevel = 0;

            using (var conn = new SqlConnection("context connection=true"))
            {
                conn.Open();

                // The conversion to INT happens in SQL, so a stored value such as '7' arrives as
                // the integer 7 and Convert.ToInt32 only converts the boxed number.
                var query = String.Format(@"SELECT CONVERT(INT, value) FROM sys.extended_properties WHERE name = '{0}'",
					"DatabasePatchLevel"
					);

                using (SqlCommand command = CreateCommand(conn, query))
                {
                    // Nothing here is caught, so a failing query or conversion reaches the caller
                    // as an exception.
                    object v = command.ExecuteScalar();

                    if (v != null)
                    {
                        patchLevel = System.Convert.ToInt32(v);
                    }
                }
            }
        }
    }
}
