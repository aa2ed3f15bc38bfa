/*
 * Returns the raw terminal records of one session whose sequence is above a given value, in
 * ascending sequence order. The query sends Type, screen width, screen height and terminal data
 * through the SQL pipe. The Output struct lists these fields in the same order as the selected
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionListDataAfterSequence : AuditDatabaseStoredProcedure<UnixSessionListDataAfterSequence, UnixSessionListDataAfterSequence.Input, UnixSessionListDataAfterSequence.Output, UnixSessionListDataAfterSequence.Variables>
    {
        #region StoredProcedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequence)
        {
            CheckVersion(clientVersion);

            // Rows with a missing screen size come back as 80 wide and 25 high. The strict
            // greater-than lets a caller pass the last sequence it has read and get only newer
            // rows; passing 0 returns every row with a positive sequence.
            string commandText = @" SELECT   [RawData].[Type] ,   ISNULL(  [RawData].[ScreenWidth]  ,  80  )  ,   ISNULL(  [RawData].[ScreenHeight]  ,  25  )  ,  [RawData].[TerminalData]   FROM  [RawData]  WITH(NOLOCK)  WHERE  [RawData].[SessionId]  =  @SessionId  AND  [RawData].[Sequence]  >  @Sequence  ORDER BY  [RawData].[Sequence]  ASC ";

            using (var command = CreateCommand(commandText))
            {
                // Both values are bound as parameters, so the query text carries no caller data.
                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@Sequence", typeof(int), sequence),
                });

                // Rows go to the caller as they are read; a session with no newer rows yields an
                // empty result set.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        #endregion StoredProcedure

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            /// <summary>
            /// Exclusive lower bound: a value of 5 returns only rows whose sequence is greater than
            /// 5.
            /// </summary>
            [InputMapping(1)]
            public int Sequence;

            public Input(Guid sessionId, int sequence)
            {
                SessionId = sessionId;
                Sequence = sequence;
            }
        }

        public struct Output
        {
            /// <summary>
            /// ScreenWidth and ScreenHeight can be plain ints because the query's ISNULL defaults
            /// mean they are never null in the result.
            /// </summary>
            [ColumnMapping(typeof(RawData), 5)]
            public int Type;

            [ColumnMapping(typeof(RawData), 6)]
            public int ScreenWidth;

            [ColumnMapping(typeof(RawData), 7)]
            public int ScreenHeight;

            [ColumnMapping(typeof(RawData), 10)]
            public byte[] TerminalData;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,

            [Variable(Direction.Input)]
            Sequence = 1,
        }
    }
}
