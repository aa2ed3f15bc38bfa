/*
 * Deletes one audit session and all of its rows. The generated batch first clears the session's
 * rows from RawData, Snapshot, Command, WashEvent and WashData in fixed-size chunks. It then
 * removes the Session, Status and WashSession rows inside one transaction. Count reports how many
 * Session rows that transactional delete removed, and is 0 if that part fails and rolls back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using StringBuilder = System.Text.StringBuilder;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DeleteSession : AuditDatabaseStoredProcedure<DeleteSession, DeleteSession.Input, DeleteSession.Output, DeleteSession.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            StringBuilder builder = new StringBuilder();
            // The batch declares its own @id and @flag locals. @flag is reused as the
            // remaining-row counter for each of the five tables in turn.
            builder.AppendLine("DECLARE @id UNIQUEIDENTIFIER");
            builder.AppendLine("DECLARE @flag INT");
            // @id holds a copy of the session id parameter, and every chunked delete below filters
            // on it.
            builder.AppendLine(ToSql("SET @id =",Variables.SessionId));
            //RawData减5000，最后一趟删除小于5000
            builder.AppendLine(ToSql("SET @flag = (SELECT COUNT(*) FROM",typeof(RawData),"WITH(NOLOCK) WHERE",RawData.SessionId,"=@id)"));
            // Each loop counts the matching rows once, without locks, then runs ceil(count /
            // chunk) deletes. For 12000 RawData rows the counter goes 12000, 7000, 2000, -3000,
            // which gives three deletes of 5000, 5000 and 2000 rows.
            builder.AppendLine("WHILE (@flag > 0)");
            builder.AppendLine("BEGIN");
            // DELETE TOP(n) removes at most n rows per statement, so each statement stays small
            // instead of deleting the whole session at once.
            builder.AppendLine(ToSql("DELETE TOP(5000) FROM",typeof(RawData),"WHERE",RawData.SessionId,"=@id"));
            builder.AppendLine("SET @flag = @flag - 5000");
            builder.AppendLine("END");
            //SnapShot减500，最后一趟删除小于500
            builder.AppendLine(ToSql("SET @flag = (SELECT COUNT(*) FROM",typeof(Snapshot),"WITH(NOLOCK) WHERE",Snapshot.SessionId,"=@id)"));
            builder.AppendLine("WHILE (@flag > 0)");
            builder.AppendLine("BEGIN");
            builder.AppendLine(ToSql("DELETE TOP(500) FROM",typeof(Snapshot),"WHERE",Snapshot.SessionId,"=@id"));
            builder.AppendLine("SET @flag = @flag - 500");
            builder.AppendLine("END");
            //Comand删除1000，最后一趟删除小于1000
            builder.AppendLine(ToSql("SET @flag = (SELECT COUNT(*) FROM",typeof(Tables.Command),"WITH(NOLOCK) WHERE",Tables.Command.SessionId,"=@id)"));
            builder.AppendLine("WHILE (@flag > 0)");
            builder.AppendLine("BEGIN");
            builder.AppendLine(ToSql("DELETE TOP(1000) FROM",typeof(Tables.Command),"WHERE",Tables.Command.SessionId,"=@id"));
            builder.AppendLine("SET @flag = @flag - 1000");
            builder.AppendLine("END");
            //WashEvent减5000，最后一趟删除小于5000
            builder.AppendLine(ToSql("SET @flag = (SELECT COUNT(*) FROM",typeof(WashEvent),"WITH(NOLOCK) WHERE",WashEvent.SessionId,"=@id)"));
            builder.AppendLine("WHILE (@flag > 0)");
            builder.AppendLine("BEGIN");
            builder.AppendLine(ToSql("DELETE TOP(5000) FROM",typeof(WashEvent),"WHERE",WashEvent.SessionId,"=@id"));
            builder.AppendLine("SET @flag = @flag - 5000");
            builder.AppendLine("END");
            //WashData减500，最后一趟删除小于500
            builder.AppendLine(ToSql("SET @flag = (SELECT COUNT(*) FROM",typeof(WashData),"WITH(NOLOCK) WHERE",WashData.SessionId,"=@id)"));
            builder.AppendLine("WHILE (@flag > 0)");
            builder.AppendLine("BEGIN");
            builder.AppendLine(ToSql("DELETE TOP(500) FROM",typeof(WashData),"WHERE",WashData.SessionId,"=@id"));
            builder.AppendLine("SET @flag = @flag - 500");
            builder.AppendLine("END");
            builder.AppendLine(ToSql("SET",Variables.Count,"= 0"));
            // The chunked deletes above run outside this transaction, so a failure here rolls back
            // only the Session, Status and WashSession deletes. Child rows already removed stay
            // removed.
            builder.AppendLine("BEGIN TRANSACTION");
            builder.AppendLine("BEGIN TRY");
            builder.AppendLine(ToSql("DELETE FROM",typeof(Session),"WHERE",Session.SessionId,"=",Variables.SessionId));
            // Count takes @@ROWCOUNT straight after the Session delete, so it counts only Session
            // rows, not Status or WashSession rows.
            builder.AppendLine(ToSql("SET",Variables.Count,"= @@ROWCOUNT"));
            builder.AppendLine(ToSql("DELETE FROM",typeof(Status),"WHERE",Status.SessionId,"=",Variables.SessionId));
            builder.AppendLine(ToSql("DELETE FROM",typeof(WashSession),"WHERE",WashSession.SessionId,"=",Variables.SessionId));
            builder.AppendLine("COMMIT TRANSACTION");
            builder.AppendLine("END TRY");
            builder.AppendLine("BEGIN CATCH");
            builder.AppendLine("ROLLBACK TRANSACTION");
            // On error the transaction is rolled back and Count is reset to 0 before RethrowError
            // is executed.
            builder.AppendLine(ToSql("SET",Variables.Count,"= 0"));
            builder.AppendLine("EXEC RethrowError");
            builder.AppendLine("END CATCH");
            string sql = builder.ToString();
            using(SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(sessionId)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // count keeps the 0 assigned at the start if GetValue does not overwrite it.
                SqlHelper.GetValue(command,Variables.Count,ref count);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

            [Variable(Direction.Output)]
            Count
        }
    }
}
