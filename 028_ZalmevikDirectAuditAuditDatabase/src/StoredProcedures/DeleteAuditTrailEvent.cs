/*
 * Deletes the AuditTrailEvent rows with a given UniqueId and returns how many were removed, after
 * checking the client version. The T-SQL runs the delete inside an explicit transaction wrapped in
 * TRY/CATCH. On error it rolls back, resets @Count to 0 and executes RethrowError. Here the
 * parameters are built inline rather than through Parameters(Input).
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DeleteAuditTrailEvent : AuditDatabaseStoredProcedure<DeleteAuditTrailEvent, DeleteAuditTrailEvent.Input, DeleteAuditTrailEvent.Output, DeleteAuditTrailEvent.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, long auditTrailEventUniqueId, out int count)
        {
            CheckVersion(clientVersion);

            // count is assigned up front because it is passed by ref to GetValue below.
            count = 0;

            var query = new StringBuilder();
            query.AppendLine("BEGIN TRANSACTION");
            query.AppendLine("BEGIN TRY");
            query.AppendLine(" DELETE FROM [AuditTrailEvent] WHERE [AuditTrailEvent].[UniqueId] = @AuditTrailEventUniqueId");
            // @@ROWCOUNT is read right after the DELETE and before COMMIT, which would reset it.
            // It gives the number of rows that had that UniqueId, or 0 when there were none.
            query.AppendLine(" SET @Count = @@ROWCOUNT");
            query.AppendLine("COMMIT TRANSACTION");
            query.AppendLine("END TRY");
            query.AppendLine("BEGIN CATCH");
            // ROLLBACK runs before the count reset and RethrowError, so nothing from the failed
            // DELETE is kept.
            query.AppendLine("ROLLBACK TRANSACTION");
            query.AppendLine(" SET @Count = 0");
            query.AppendLine("EXEC RethrowError");
            query.AppendLine("END CATCH");

            using (var command = CreateCommand(query.ToString()))
            {
                // These names must match the @-names written into the query text above.
                command.Parameters.AddRange(new[]
                                                {
                                                    InputParameter("@AuditTrailEventUniqueId", typeof (long), auditTrailEventUniqueId),
                                                    OutputParameter("@Count", SqlDbType.Int, 0),
                                                });
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            public Input(long auditTrailEventUniqueId)
            {
                AuditTrailEventUniqueId = auditTrailEventUniqueId;
            }

            [InputMapping(0)]
            public Int64 AuditTrailEventUniqueId;
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditTrailEventUniqueId = 0,
            [Variable(Direction.Output)]
            Count = 1,
        }
    }
}
