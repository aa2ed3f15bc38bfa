/*
 * Reports whether the integrity check is on by reading the current database's
 * 'IntegrityCheckEnabled' extended property, decrypting it with the database name as passphrase
 * and parsing the text as a boolean. It reads the value that
 * DatabaseIntegrityCheckEnabledStatusSet writes. The result starts as true, and any query or parse
 * failure is traced rather than thrown.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	// Name:        DatabaseIntegrityCheckEnabledStatusGet
	// Purpose:     Indicates if database integrity check is enabled or not
	public class DatabaseIntegrityCheckEnabledStatusGet : AuditDatabaseStoredProcedure<DatabaseIntegrityCheckEnabledStatusGet, DatabaseIntegrityCheckEnabledStatusGet.Input, DatabaseIntegrityCheckEnabledStatusGet.Output, DatabaseIntegrityCheckEnabledStatusGet.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user,collector")]
		public static void StoredProcedure
		(
			out bool enabled
		)
		{
			// Default used when the property is absent or cannot be read.
			enabled = true;

			using (SqlConnection connection = new SqlConnection("context connection=true"))
			{
				connection.Open();

				// Read integrity check enabled status
				string query =
					@"SELECT CONVERT(VARCHAR, DECRYPTBYPASSPHRASE(DB_NAME(), CONVERT(VARBINARY(8000), value, 2))) FROM sys.extended_properties WHERE name = 'IntegrityCheckEnabled'";

				using (var command = CreateCommand(connection, query))
				{
					try
					{
						var enableValue = command.ExecuteScalar();
						// ExecuteScalar gives null only when no row matches.
						if (enableValue != null)
						{
							// A NULL from decryption arrives as DBNull, so the 'as string' cast
							// gives null. bool.Parse then throws, and the catch below keeps the
							// value true.
							enabled = bool.Parse(enableValue as string);
						}
					}
					catch (Exception ex)
					{
						// The error is swallowed, so the caller sees the true default.
						SqlTrace.Trace(connection, "Failed to retrieve database integrity check status. {0}", ex.Message);
					}
				}
			}
		}

		public struct Output
		{
			[OutputMapping(0, System.Data.SqlDbType.Bit)]
			public bool Enabled;
		}

		public enum Variables
		{
			[Variable(Direction.Output)]
			Enabled
		}
	}
}
