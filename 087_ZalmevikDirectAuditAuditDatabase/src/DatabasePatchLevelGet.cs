/*
 * Returns the database patch level kept in the 'DatabasePatchLevel' extended property, converted
 * to INT on the server. The result is 0 when the property does not exist. Conversion and query
 * errors are not caught and reach the caller.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	// Name:        DatabasePatchLevelGet
	// Purpose:     Reads database patch level from extended properties
	public class DatabasePatchLevelGet : AuditDatabaseStoredProcedure<DatabasePatchLevelGet, DatabasePatchLevelGet.Input, DatabasePatchLevelGet.Output, DatabasePatchLevelGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure
        (
			out int patchLevel
        )
        {
			// This value is returned when no property row exists.
			patchLevel = 0;

			using (SqlConnection connection = new SqlConnection("context connection=true"))
			{
				connection.Open();

				// Read patch level
				string query =
					@"SELECT CONVERT(INT, value) FROM sys.extended_properties WHERE name = 'DatabasePatchLevel'";
				using (var command = CreateCommand(connection, query))
				{
					var patchLevelText = command.ExecuteScalar();
					if (patchLevelText != null)
					{
						// The INT conversion happens in SQL, so this call only unboxes the scalar
						// into the output.
						patchLevel = Convert.ToInt32(patchLevelText);
					}
				}
			}
        }

        public struct Output
        {
			/// <summary>
			/// Maps the output to position 0 as an INT column.
			/// </summary>
			[OutputMapping(0, System.Data.SqlDbType.Int)]
			public int PatchLevel;
		}

		public enum Variables
        {
            [Variable(Direction.Output)]
            PatchLevel
        }
    }
}
