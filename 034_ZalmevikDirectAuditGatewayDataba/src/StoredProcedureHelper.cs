using System;
using System.Diagnostics.CodeAnalysis;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// The client version check and the error raised to the client (RAISERROR with the
    /// ErrorState as state), for the procedure classes that do not derive from
    /// GatewayStoredProcedure.
    /// </summary>
    public static class StoredProcedureHelper
    {
        public static void CheckVersion(string clientVersion)
        {
            if (!string.IsNullOrEmpty(clientVersion))
            {
                var client = new Version(clientVersion);
                var server = new Version(SqlHelper.GetDatabaseVersion());
                var compare = client.CompareTo(server);
                if (compare > 0)
                {
                    //Client is newer than server
                    if (client.Major > server.Major)
                    {
                        RaiseError(ErrorState.IncompatibleMajorNewerClientVersion,
                            string.Format("Client version '{0}' is major newer than the database version '{1}'",
                            client, server));
                    }
                    else
                    {
                        RaiseError(ErrorState.IncompatibleMinorNewerClientVersion,
                            string.Format("Client version '{0}' is minor newer than the database version '{1}'",
                            client, server));
                    }
                }
                else if (compare < 0)
                {
                    //Client is older than server
                    if (client.Major < server.Major)
                    {
                        RaiseError(ErrorState.IncompatibleMajorOlderClientVersion,
                            string.Format("Client version '{0}' is older than the database version '{1}'",
                            client, server));
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities")]
        public static void RaiseError(ErrorState error, string msg)
        {
            string sError;
            string sMessage;
            string sCommand;

            sError = ((byte)error).ToString();
            sMessage = string.Format("'{0}'", msg.Replace("'", "''"));
            sCommand = SqlHelper.Build("RAISERROR (", sMessage, ",16,", sError, ")");

            using (var cmd = SqlHelper.CreateCommand(sCommand))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
