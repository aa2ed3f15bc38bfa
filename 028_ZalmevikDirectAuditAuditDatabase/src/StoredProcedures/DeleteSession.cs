/*
 * Removes a session and the rows tied to it by SessionId in RawData, Snapshot, Command,
 * SyscallCommand, WashEvent and WashData, then the Session, Status and WashSession rows. It
 * returns how many Session rows were deleted. The child tables are emptied in bounded batches
 * outside any explicit transaction; only the last three deletes share a TRY/CATCH transaction. The
 * C# side builds the whole batch as text, binds @SessionId and @Count, and reads @Count back.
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
    public class DeleteSession : AuditDatabaseStoredProcedure<DeleteSession, DeleteSession.Input, DeleteSession.Output, DeleteSession.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int count)
        {
            CheckVersion(clientVersion);

            // count is assigned first because it is passed by ref to GetValue below.
            count = 0;

            var query = new StringBuilder();
            query.AppendLine("DECLARE @id UNIQUEIDENTIFIER");
            query.AppendLine("DECLARE @flag INT");
            //delete RawData
            query.AppendLine(" SET @id =  @SessionId ");
            // The count is taken WITH(NOLOCK) and is used only to size the loop, setting how many
            // batches run.
            query.AppendLine(" SET @flag = (SELECT COUNT(*) FROM  [RawData]  WITH(NOLOCK) WHERE  [RawData].[SessionId]  =@id) ");      
            // Each pass deletes up to 5000 rows and subtracts 5000 from @flag, so the loop runs
            // ceiling(count/5000) times. For example, 12000 rows give @flag values of 12000, 7000,
            // 2000 and then -3000, which is three DELETEs. No single DELETE touches more than 5000
            // rows.
            query.AppendLine("WHILE (@flag > 0)");     
            query.AppendLine("BEGIN");
            query.AppendLine(" DELETE TOP(5000) FROM  [RawData]  WHERE  [RawData].[SessionId]  =@id ");
            query.AppendLine("SET @flag = @flag - 5000");
            query.AppendLine("END");
            //delete SnapShot
            query.AppendLine(" SET @flag = (SELECT COUNT(*) FROM  [Snapshot]  WITH(NOLOCK) WHERE  [Snapshot].[SessionId]  =@id) ");
            query.AppendLine("WHILE (@flag > 0)");
            query.AppendLine("BEGIN");
            // Batch sizes differ by table: 500 here and for WashData, 1000 for Command and
            // SyscallCommand, and 5000 for RawData and WashEvent. In each loop the subtraction
            // must equal the TOP value, or the number of passes stops matching the rows counted.
            query.AppendLine(" DELETE TOP(500) FROM  [Snapshot]  WHERE  [Snapshot].[SessionId]  =@id ");
          
            query.AppendLine("SET @flag = @flag - 500");
            query.AppendLine("END");
            //delete Command
            query.AppendLine(" SET @flag = (SELECT COUNT(*) FROM  [Command]  WITH(NOLOCK) WHERE  [Command].[SessionId]  =@id) ");
            query.AppendLine("WHILE (@flag > 0)");
            query.AppendLine("BEGIN");
            query.AppendLine(" DELETE TOP(1000) FROM  [Command]  WHERE  [Command].[SessionId]  =@id ");
            query.AppendLine("SET @flag = @flag - 1000");
            query.AppendLine("END");
            //delete syscallCommand
            query.AppendLine(" SET @flag = (SELECT COUNT(*) FROM  [SyscallCommand]  WITH(NOLOCK) WHERE [SyscallCommand].[IsMonitored] = 0 AND [SyscallCommand].[SessionId]  =@id) ");
            // Only SyscallCommand rows with IsMonitored = 0 are counted and deleted; monitored
            // rows for the session are left in place.
            query.AppendLine("WHILE (@flag > 0)");
            query.AppendLine("BEGIN");
            query.AppendLine(" DELETE TOP(1000) FROM  [SyscallCommand]  WHERE [SyscallCommand].[IsMonitored] = 0 AND [SyscallCommand].[SessionId]  =@id ");
            query.AppendLine("SET @flag = @flag - 1000");
            query.AppendLine("END");
            //delete WashEvent
            query.AppendLine(" SET @flag = (SELECT COUNT(*) FROM  [WashEvent]  WITH(NOLOCK) WHERE  [WashEvent].[SessionId]  =@id) ");
            query.AppendLine("WHILE (@flag > 0)");
            query.AppendLine("BEGIN");
            query.AppendLine(" DELETE TOP(5000) FROM  [WashEvent]  WHERE  [WashEvent].[SessionId]  =@id ");
            query.AppendLine("SET @flag = @flag - 5000");
            query.AppendLine("END");
            //delete WashData
            query.AppendLine(" SET @flag = (SELECT COUNT(*) FROM  [WashData]  WITH(NOLOCK) WHERE  [WashData].[SessionId]  =@id) ");
            query.AppendLine("WHILE (@flag > 0)");
            query.AppendLine("BEGIN");
            query.AppendLine(" DELETE TOP(500) FROM  [WashData]  WHERE  [WashData].[SessionId]  =@id ");
            query.AppendLine("SET @flag = @flag - 500");
            query.AppendLine("END");

            //delete Session
            query.AppendLine(" SET  @Count  = 0 ");
            // Only the Session, Status and WashSession deletes are inside this transaction. The
            // batched child deletes above have already run outside it, and a ROLLBACK here does
            // not restore them.
            query.AppendLine("BEGIN TRANSACTION");
            query.AppendLine("BEGIN TRY");
            query.AppendLine(" DELETE FROM  [Session]  WHERE  [Session].[SessionId]  =  @SessionId ");
            // @@ROWCOUNT is captured right after the Session delete, so the result counts only
            // Session rows, not Status or WashSession rows.
            query.AppendLine(" SET  @Count  = @@ROWCOUNT ");
            query.AppendLine(" DELETE FROM  [Status]  WHERE  [Status].[SessionId]  =  @SessionId ");
            query.AppendLine(" DELETE FROM  [WashSession]  WHERE  [WashSession].[SessionId]  =  @SessionId ");
            query.AppendLine("COMMIT TRANSACTION");
            query.AppendLine("END TRY");
            query.AppendLine("BEGIN CATCH");
            query.AppendLine("ROLLBACK TRANSACTION");
            // On error the count is reset after the rollback, and RethrowError is executed as the
            // last step.
            query.AppendLine(" SET  @Count  = 0 ");
            query.AppendLine("EXEC RethrowError");
            query.AppendLine("END CATCH");

            var stmt= query.ToString();

            using (var command = CreateCommand(stmt))
            {
                command.Parameters.AddRange(new[]
                                                {
                                                    InputParameter("@SessionId", typeof (Guid), sessionId),
                                                    OutputParameter("@Count", SqlDbType.Int, 0),
                                                });
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        public struct Input
        {
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }

            [InputMapping(0)]
            public Guid SessionId;
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,
            [Variable(Direction.Output)]
            Count = 1,
        }
    }
}
