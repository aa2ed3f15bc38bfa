/*
 * Returns the embedded database version to the caller as a one-row result set with a single
 * Version column. The Output struct maps that column to a string through the
 * DatabaseVersionGetResultset column definition.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DatabaseVersionGet:GatewayStoredProcedure<DatabaseVersionGet,
        DatabaseVersionGet.Input,DatabaseVersionGet.Output,DatabaseVersionGet.Variables>
    {
        public struct Output
        {
            [ColumnMapping(typeof(DatabaseVersion.DatabaseVersionGetResultset), (int)DatabaseVersion.DatabaseVersionGetResultset.Version)]
            public string Version;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure()
        {
            // The version constant is spliced into the SELECT as a string literal, so no table is
            // read and the row comes straight from the constant.
            string sql = string.Format("SELECT '{0}' AS Version", SqlHelper.EMBEDDED_DB_VERSION);
            using (SqlCommand cmd = CreateCommand(sql))
            {
                // ExecuteAndSend runs the command on the caller's context and streams the
                // resulting row directly back to the client.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
