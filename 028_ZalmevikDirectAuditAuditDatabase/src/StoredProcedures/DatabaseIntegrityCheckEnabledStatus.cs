/*
 * Reads and writes an on/off flag kept in the database extended property IntegrityCheckEnabled,
 * stored in encrypted form. The Set procedure encrypts the text form of the boolean with
 * ENCRYPTBYPASSPHRASE, using the current database name as the passphrase. It stores the ciphertext
 * as a hex string and adds or updates the property. The Get procedure reverses each step: it turns
 * the hex string back into varbinary, decrypts it with DB_NAME(), converts it to text and parses
 * it as a bool. Both sides must use the same passphrase and hex style 2, or the value cannot be
 * read back.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
    ///  assumes the corresponding table and extended property is present. manage via .sql templates
	/// </summary>
    public class DatabaseIntegrityCheckEnabledStatusGet : AuditDatabaseStoredProcedure<DatabaseIntegrityCheckEnabledStatusGet, DatabaseIntegrityCheckEnabledStatusGet.Input, DatabaseIntegrityCheckEnabledStatusGet.Output, DatabaseIntegrityCheckEnabledStatusGet.Variables>
    {
        public struct Input { }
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

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user,collector")]
        public static void StoredProcedure(out bool enabled)
        {
            // Defaults to enabled. The value stays true when the property has no row, and also
            // when reading or parsing fails, because the catch below only traces the error.
            enabled = true;

            using (var conn = new SqlConnection("context connection=true"))
            {
                conn.Open();

                // DECRYPTBYPASSPHRASE function is used to unpack the data, make sure you check on the encrypting side
                var query = String.Format(@"SELECT CONVERT(VARCHAR, DECRYPTBYPASSPHRASE(DB_NAME(), CONVERT(VARBINARY(8000), value, 2))) FROM sys.extended_properties WHERE name = '{0}'",
                    "IntegrityCheckEnabled");

                // Style 2 in CONVERT reads the stored text as hex digits without a 0x prefix,
                // which matches how the Set procedure writes it.
                using (SqlCommand command = CreateCommand(conn, query))
                {
                    try
                    {
                        var o = command.ExecuteScalar();

                        // ExecuteScalar returns null only when no row matches. If the property
                        // exists but decryption yields NULL, for example after a rename makes
                        // DB_NAME() differ from the passphrase, the result is DBNull. Then o as
                        // string is null, bool.Parse throws, and the catch leaves enabled as true.
                        if (o != null)
                        {
                            // bool.Parse accepts True or False in any letter case, which covers
                            // the text the Set procedure encrypts.
                            enabled = bool.Parse(o as string);
                        }
                    }
                    catch (Exception e)
                    {
                        // The error is only traced on the connection and not rethrown, so callers
                        // get a value every time.
                        SqlTrace.Trace(conn, "Failed to retrieve database integrity check status. {0}", e.Message);
                    }
                }
            }
        }
    }

	/// <summary>
	/// assumes the corresponding table and extended property is present. manage via .sql templates
	/// </summary>
	public class DatabaseIntegrityCheckEnabledStatusSet : AuditDatabaseStoredProcedure<DatabaseIntegrityCheckEnabledStatusSet, DatabaseIntegrityCheckEnabledStatusSet.Input, DatabaseIntegrityCheckEnabledStatusSet.Output, DatabaseIntegrityCheckEnabledStatusSet.Variables>
    {
	    public struct Output { }
        public struct Input
        {
            [InputMapping(0)]
            public bool Enabled;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Enabled
        }

        /// <summary>
        /// Unlike the Get procedure, the ExecuteBy list here leaves out collector.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(bool enabled)
        {
            using (var conn = new SqlConnection("context connection=true"))
            {
                conn.Open();

                StringBuilder sb = new StringBuilder();

                sb.AppendLine("DECLARE @VALUE VARCHAR(128)");
                // Formatting a bool gives True or False. Style 2 turns the encrypted bytes into
                // hex text without 0x, which the Get procedure decodes with the same style.
                sb.AppendLine(String.Format("SET @VALUE = CONVERT(VARCHAR(128), ENCRYPTBYPASSPHRASE(DB_NAME(), '{0}'), 2)\n", enabled));

                // Make sure the key is present, if yes, just update otherwise add
                sb.AppendLine(
                    String.Format(@"IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name = '{0}') BEGIN EXEC sp_addextendedproperty '{0}', @VALUE END ELSE EXEC sp_updateextendedproperty '{0}', @VALUE",
                    "IntegrityCheckEnabled")
                    );

                // All three statements run as one batch, so @VALUE is still in scope when
                // sp_addextendedproperty or sp_updateextendedproperty reads it.
                using (SqlCommand command = CreateCommand(conn, sb.ToString()))
                {
                    // Don't really need a return here, SqlException will be thrown if any failures on the database side.
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
