using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Helpers for SqlConnection that apply shared settings.
    /// </summary>
    public static class ExtensionMethods
    {
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static SqlCommand CreateCommand(this SqlConnection connection, string sql)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            // Every command made through this helper gets the configured timeout instead of the
            // ADO.NET default.
            command.CommandTimeout = SqlHelper.Settings.CommandTimeout;
            
            return command;
        }

        /// <summary>
        /// The text as a new read-only SecureString; the one it replaces is disposed.
        /// </summary>
        public static SecureString ConvertToSecureString(this string text, SecureString previous)
        {
            if (previous != null)
            {
                previous.Dispose();
            }
            SecureString secure = new SecureString();
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }
    }
}
