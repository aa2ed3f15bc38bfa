/*
 * Extension helpers: a SqlCommand factory that applies the shared command timeout, a formatter
 * that spaces out enum names, and a converter that copies a string into a read-only SecureString.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.Common.Logic
{
    public static class ExtensionMethods
    {
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static SqlCommand CreateCommand(this SqlConnection connection, string sql)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            // Every command made here shares the one limit configured in SqlHelper.Settings
            // instead of the SqlCommand default of 30 seconds.
            command.CommandTimeout = SqlHelper.Settings.CommandTimeout;
            
            return command;
        }

        /// <summary>
        /// An enum value's name as words ("CollectorNotConnected" as "Collector not connected").
        /// </summary>
        public static string EnumToString(this System.Enum value)
        {
            string name = value.ToString();
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                // A break goes in only where a lowercase letter is followed by an uppercase one,
                // so runs of capitals stay together. For example, "SQLServerDown" becomes
                // "SQLServer down".
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                {
                    text.Append(' ').Append(char.ToLowerInvariant(name[i]));
                }
                else
                {
                    text.Append(name[i]);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The text as a new read-only SecureString; the one it replaces is disposed.
        /// </summary>
        public static SecureString ConvertToSecureString(this string text, SecureString previous)
        {
            if (previous != null)
            {
                // The previous instance is disposed first, so the caller must stop using it after
                // this call.
                previous.Dispose();
            }
            SecureString secure = new SecureString();
            // Null text yields an empty SecureString rather than throwing.
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            // After this, AppendChar throws, so a changed value needs a fresh call.
            secure.MakeReadOnly();
            return secure;
        }
    }
}
