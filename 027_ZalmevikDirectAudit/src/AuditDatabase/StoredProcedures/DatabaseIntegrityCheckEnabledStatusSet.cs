/*
 * Writes the on/off flag for the database integrity check into a database extended property. The
 * flag's text is encrypted with ENCRYPTBYPASSPHRASE, keyed on the current database name, and
 * stored as hex, so a reader must decrypt it with that same name.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Set whether the database integrity check is enabled.
    /// </summary>
    public class DatabaseIntegrityCheckEnabledStatusSet : AuditDatabaseStoredProcedure<DatabaseIntegrityCheckEnabledStatusSet, DatabaseIntegrityCheckEnabledStatusSet.Input, DatabaseIntegrityCheckEnabledStatusSet.Output, DatabaseIntegrityCheckEnabledStatusSet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(bool enabled)
        {
            using (SqlConnection sqlConnection = new SqlConnection("context connection=true"))
            {
                sqlConnection.Open();
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("DECLARE @VALUE VARCHAR(128)");
                // The bool formats as True or False, and CONVERT style 2 writes the encrypted
                // bytes as hex digits without a 0x prefix.
                sb.AppendLine(String.Format("SET @VALUE = CONVERT(VARCHAR(128), ENCRYPTBYPASSPHRASE(DB_NAME(), '{0}'), 2)\n", enabled));
                // The property is added on the first call and updated on later calls, so the
                // procedure can be run repeatedly; the existence check matches on the property
                // name alone.
                sb.AppendLine(String.Format("IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name = '{0}') BEGIN EXEC sp_addextendedproperty '{0}', @VALUE END ELSE EXEC sp_updateextendedproperty '{0}', @VALUE", "IntegrityCheckEnabled"));

                using (SqlCommand command = DatabaseIntegrityCheckEnabledStatusSet.CreateCommand(sqlConnection, sb.ToString()))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public struct Input
        {
            [InputMapping(InputNumber.N00)]
            public bool Enabled;
        }

        public enum Variables
        {
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Enabled
        }
    }
}
