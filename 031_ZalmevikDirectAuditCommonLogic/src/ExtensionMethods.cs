using System.Diagnostics.CodeAnalysis;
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
    }
}
