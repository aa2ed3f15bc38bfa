/*
 * Returns the @Count output of RecordCountGet for an audit store database named by server and
 * database name, with additional connection parameters supplied by the caller. The three strings
 * go to GetAuditStoreDatabaseConnectionString, and the resulting connection decides which database
 * is counted. Apart from forwarding the third string instead of null, the steps match
 * AuditStoreDatabaseRecordCountGet.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Security.Principal;

    public class AuditStoreDatabaseRecordCountGetV1 : GatewayStoredProcedure<
        AuditStoreDatabaseRecordCountGetV1,
        AuditStoreDatabaseRecordCountGetV1.Input,
        AuditStoreDatabaseRecordCountGetV1.Output,
        AuditStoreDatabaseRecordCountGetV1.Variables
        >
    {
        /// <summary>
        /// The three string fields bind to Variables members 0, 1 and 2 by their int values, in the
        /// same order as the StoredProcedure arguments after clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.ServerName)]
            public string ServerName;

            [InputMapping((int)Variables.DatabaseName)]
            public string DatabaseName;

            [InputMapping((int)Variables.AdditionalConnectionParameters)]
            public string AdditionalConnectionParameters;

            public Input(string server, string database, string additionalConnectionParameters)
            {
                ServerName = server;
                DatabaseName = database;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// Count is member 3, the only Output-direction member, and the single Output field maps to
        /// it.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ServerName,

            [Variable(Direction.Input)]
            DatabaseName,

            [Variable(Direction.Input)]
            AdditionalConnectionParameters,

            [Variable(Direction.Output)]
            Count,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string additionalConnectionParameters, out Int32 count)
        {
            CheckVersion(clientVersion);
            // count is assigned before the try because an out parameter needs a value on every
            // path; a handled SqlException leaves 0.
            count = 0;
            try
            {
                // additionalConnectionParameters is passed through unchanged; the non-V1 variant
                // passes null in this position.
                string gatewayDBConnectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);
                using (SqlConnection connection = new SqlConnection(gatewayDBConnectionString))
                {
                    connection.Open();
                    // No input parameters are added, so the count depends only on which database
                    // the connection string reaches.
                    using (SqlCommand command = CreateCommand(connection, "RecordCountGet", true))
                    {
                        command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        command.ExecuteNonQuery();
                        // The @Count output is copied into count through the Variables.Count
                        // member.
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is handled; other exception types propagate to the caller.
                RaiseError(e);
            }
        }
    }
}
