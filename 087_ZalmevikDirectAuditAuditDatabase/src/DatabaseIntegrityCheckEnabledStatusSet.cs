/*
 * Stores the integrity-check flag in the current database's 'IntegrityCheckEnabled' extended
 * property. The flag is encrypted with the database name as passphrase and kept as hex text, so
 * the Get procedure can convert and decrypt it back. One batch adds the property or updates it,
 * and errors are not caught here.
 */
using System.Text;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	// Name:        DatabaseIntegrityCheckEnabledStatusSet
	// Purpose:     Enables and disables database integrity check 
	public class DatabaseIntegrityCheckEnabledStatusSet : AuditDatabaseStoredProcedure<DatabaseIntegrityCheckEnabledStatusSet, DatabaseIntegrityCheckEnabledStatusSet.Input, DatabaseIntegrityCheckEnabledStatusSet.Output, DatabaseIntegrityCheckEnabledStatusSet.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
		public static void StoredProcedure
		(
			bool enabled
		)
		{
			using (SqlConnection connection = new SqlConnection("context connection=true"))
			{
				connection.Open();

				// Set integrity check enabled status
				var query = new StringBuilder();
				query.AppendLine("DECLARE @VALUE VARCHAR(128)");
				// The C# bool interpolates as "True" or "False", which bool.Parse on the read side
				// accepts. Style 2 writes the ciphertext as hex without a "0x" prefix, matching
				// the style 2 conversion in the Get query.
				query.AppendLine($"SET @VALUE = CONVERT(VARCHAR(128), ENCRYPTBYPASSPHRASE(DB_NAME(), '{enabled}'), 2)\n");
				// The procedure picks add or update by existence because sp_addextendedproperty
				// fails on an existing property and sp_updateextendedproperty fails on a missing
				// one.
				query.AppendLine("IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name = 'IntegrityCheckEnabled') BEGIN EXEC sp_addextendedproperty 'IntegrityCheckEnabled', @VALUE END ELSE EXEC sp_updateextendedproperty 'IntegrityCheckEnabled', @VALUE");

				using (var command = CreateCommand(connection, query.ToString()))
				{
					command.ExecuteNonQuery();
				}
			}
		}

		public struct Input
		{
			/// <summary>
			/// The position matches the procedure's single enabled parameter.
			/// </summary>
			[InputMapping(0)]
			public bool Enabled;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			Enabled
		}
	}
}
