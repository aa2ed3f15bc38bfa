/*
 * Deletes one AuditTrailEvent row by UniqueId inside a T-SQL transaction and reports the number of
 * rows removed. The batch is assembled as text with two parameters: the id as input and @Count as
 * an Int output. The batch is executed through SqlContext.Pipe.ExecuteAndSend. Afterwards
 * SqlHelper.GetValue copies @Count into the out argument, using Variables.Count as the key.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DeleteAuditTrailEvent : AuditDatabaseStoredProcedure<DeleteAuditTrailEvent, DeleteAuditTrailEvent.Input, DeleteAuditTrailEvent.Output, DeleteAuditTrailEvent.Variables>
    {
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, long auditTrailEventUniqueId, out int count)
        {
            CheckVersion(clientVersion);

            // count must be definitely assigned before it is passed by ref to SqlHelper.GetValue,
            // and 0 is its starting value.
            count = 0;

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("BEGIN TRANSACTION");
            sb.AppendLine("BEGIN TRY");
            sb.AppendLine(" DELETE FROM [AuditTrailEvent] WHERE [AuditTrailEvent].[UniqueId] = @AuditTrailEventUniqueId");
            // @@ROWCOUNT is read immediately after the DELETE, before any other statement can
            // reset it; when no row has that UniqueId it is 0.
            sb.AppendLine(" SET @Count = @@ROWCOUNT");
            sb.AppendLine("COMMIT TRANSACTION");
            sb.AppendLine("END TRY");
            // On an error the catch block rolls the transaction back, sets @Count to 0 and then
            // executes RethrowError.
            sb.AppendLine("BEGIN CATCH");
            sb.AppendLine("ROLLBACK TRANSACTION");
            sb.AppendLine(" SET @Count = 0");
            sb.AppendLine("EXEC RethrowError");
            sb.AppendLine("END CATCH");

            using (SqlCommand command = CreateCommand(sb.ToString()))
            {
                // These names must match the @-names in the batch text; @Count is an Int output
                // parameter so its value can be read once the batch finishes.
                command.Parameters.AddRange(new SqlParameter[] {
                    InputParameter("@AuditTrailEventUniqueId", typeof(long), auditTrailEventUniqueId),
                    OutputParameter("@Count", SqlDbType.Int),
                });
                SqlContext.Pipe.ExecuteAndSend(command);
                // GetValue comes after ExecuteAndSend, once the output parameter has been filled.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            [InputMappingAttribute(0)]
            public long AuditTrailEventUniqueId;

            public Input(long auditTrailEventUniqueId)
            {
                this.AuditTrailEventUniqueId = auditTrailEventUniqueId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Position 1 follows the single input at 0.
            /// </summary>
            [OutputMappingAttribute(1, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable]
            AuditTrailEventUniqueId,

            [Variable(Direction = Direction.Output)]
            Count,
        }
    }
}
