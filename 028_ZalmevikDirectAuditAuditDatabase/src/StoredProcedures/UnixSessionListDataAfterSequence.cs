/*
 * Reads one session's raw data records that come after a given sequence number, in ascending
 * sequence order, and sends them to the caller as a result set. Each row carries the record type,
 * the screen width and height, and the terminal bytes, and missing dimensions are replaced with 80
 * and 25 inside the query. A caller can pass the last sequence it already holds to fetch only
 * newer records.
 */
using System;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionListDataAfterSequence :
        AuditDatabaseStoredProcedure<UnixSessionListDataAfterSequence, UnixSessionListDataAfterSequence.Input,
            UnixSessionListDataAfterSequence.Output, UnixSessionListDataAfterSequence.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId = 0,
            [Variable(Direction.Input)] Sequence = 1
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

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
            /// The four fields follow the select list order (Type, ScreenWidth, ScreenHeight,
            /// TerminalData), and each is tied to its column number in RawData.
            /// </summary>
            [ColumnMapping(typeof (RawData), 5)] public Int32 Type;
            [ColumnMapping(typeof (RawData), 6)] public Int32 ScreenWidth;
            [ColumnMapping(typeof (RawData), 7)] public Int32 ScreenHeight;
            [ColumnMapping(typeof (RawData), 10)] public byte[] TerminalData;
        }

        /// <summary>
        /// Get the list of raw data records after the specified sequence #.
        /// </summary>
        /// <param name="sessionId">the session id </param>
        /// <param name="sequence">the sequence number </param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")
        ]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int sequence)
        {
            CheckVersion(clientVersion);

            // The comparison is strict, so a record whose Sequence equals @Sequence is left out:
            // passing 5 returns 6, 7 and so on. A record with NULL width and height comes back as
            // 80 by 25. ORDER BY keeps the stream in sequence order.
            string sql = string.Format(
                @" SELECT
  [RawData].[Type] ,
  ISNULL(
  [RawData].[ScreenWidth]
  ,
  {0}
  )
  ,
  ISNULL(
  [RawData].[ScreenHeight]
  ,
  {1}
  )
  ,
  [RawData].[TerminalData]
  FROM
  [RawData]  WITH(NOLOCK)
  WHERE
  [RawData].[SessionId]  =  @SessionId
  AND
  [RawData].[Sequence]  >  @Sequence
  ORDER BY
  [RawData].[Sequence]  ASC ",
                80,
                25);

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange
                    (new[]
                    {
                        InputParameter("@SessionId", typeof (Guid), sessionId),
                        InputParameter("@Sequence", typeof (Int32), sequence),
                    }
                    );
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
