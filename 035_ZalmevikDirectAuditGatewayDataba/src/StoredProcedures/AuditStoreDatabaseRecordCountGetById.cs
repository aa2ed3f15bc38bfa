/*
 * Returns the @Count output of RecordCountGet for an audit store database chosen by id. It is the
 * id-based counterpart of the server-and-name variants: the connection string comes from
 * GetAuditStoreDatabaseConnectionString(databaseId), the same lookup the collector account
 * procedures use.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Security.Principal;
    public class AuditStoreDatabaseRecordCountGetById : GatewayStoredProcedure<
        AuditStoreDatabaseRecordCountGetById,
        AuditStoreDatabaseRecordCountGetById.Input,
        AuditStoreDatabaseRecordCountGetById.Output,
        AuditStoreDatabaseRecordCountGetById.Variables
        >
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public Int32 DatabaseId;

            public Input(Int32 databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// DatabaseId is member 0 and Count is member 1; the mapping attributes on Input and Output
        /// refer to these numbers.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,

            [Variable(Direction.Output)]
            Count,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 databaseId, out Int32 count)
        {
            CheckVersion(clientVersion);
            // count is assigned before the try so it has a value when a SqlException is handled;
            // in that case the caller gets 0.
            count = 0;
            try
            {
                string gatewayDBConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(gatewayDBConnectionString))
                {
                    connection.Open();
                    // RecordCountGet gets no inputs; the database is picked only by the connection
                    // string built from the id.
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
                RaiseError(e);
            }
        }
    }
}
