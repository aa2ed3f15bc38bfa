/*
 * Marks a comma-separated list of sessions as terminated with one UPDATE and reports how many
 * Session rows it changed. The string is split, each piece is parsed as a Guid and bound as its
 * own parameter, and the IN list is built from those parameter names. An @EndTime parameter and an
 * output @Count are added, and @@ROWCOUNT is copied into count after the batch runs.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SetSessionsTerminated : AuditDatabaseStoredProcedure<SetSessionsTerminated, SetSessionsTerminated.Input, SetSessionsTerminated.Output, SetSessionsTerminated.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string sessionIds, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            // Empty pieces are dropped, so "a,,b," yields two ids. A null or empty string, or one
            // made only of commas, returns with count 0 before any connection is opened.
            String[] guidStrings = !String.IsNullOrEmpty(sessionIds) ? sessionIds.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries) : null;
            if (guidStrings == null || guidStrings.Length == 0) {
                return;
            }
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                conn.Open();

                // The command starts with empty text because the IN list depends on how many ids
                // there are. The text is set only after all parameters exist.
                using (SqlCommand command = CreateCommand(conn, string.Empty))
                {
                    List<string> list = new List<string>();
                    for (int i = 0; i < guidStrings.Length; i++) {
                        // For three ids, the join below gives " @SessionId0 , @SessionId1 ,
                        // @SessionId2 ".
                        list.Add(" @SessionId" + i + " ");
                        // new Guid throws FormatException for a piece that is not a Guid. That
                        // happens before the UPDATE runs, so in that case no row is changed.
                        Guid sessionId = new Guid(guidStrings[i]);
                        command.Parameters.Add(new SqlParameter("@SessionId"+i, sessionId));
                    }
                    if (list.Count > 0) {
                        SqlParameter countParam = new SqlParameter("@Count", SqlDbType.Int);
                        countParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(countParam);

                        SqlParameter endTimeParam = new SqlParameter("@EndTime", SqlDbType.DateTime);
                        // EndTime takes the server's local clock at the moment of the call and is
                        // the same value for every row in the batch.
                        endTimeParam.Value = DateTime.Now;
                        command.Parameters.Add(endTimeParam);

                        // {0:D} writes the enum's numeric value into the SQL text. Rows that are
                        // already terminated still match the IN list, get a new EndTime and are
                        // counted. A duplicated id matches its row only once.
                        command.CommandText = String.Format(" UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[State]  = {0:D}, [Session].[EndTime]=@EndTime WHERE  [Session].[SessionId]  IN  ( "
                                                            + "{1} ) "
                                                            + ";  SET  @Count = @@ROWCOUNT ", SessionState.Terminated, String.Join(",", list.ToArray()));

                        SqlContext.Pipe.ExecuteAndSend(command);
                        // The output parameter is read after ExecuteAndSend has run the batch,
                        // when @Count holds the UPDATE's row count.
                        Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                    }
                }
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public string SessionIds;

            public Input(string sessionIds)
            {
                this.SessionIds = sessionIds;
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
            SessionIds,
            [Variable(Direction.Output)]
            Count
        }
    }
}
