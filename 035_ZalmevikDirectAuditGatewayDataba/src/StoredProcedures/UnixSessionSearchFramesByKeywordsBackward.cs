/*
 * Searches a recorded Unix session backward from a given time stamp for one terminal output frame
 * whose tag matches any of the caller's keywords, and returns that frame's data. The keywords
 * arrive as a serialized string array and are turned into a full-text predicate before any
 * connection is opened. An empty predicate stops the call with ArgumentException. The query ranks
 * matching frames within each terminal line in a common table expression named by MatchSet, then
 * returns the top-ranked frame of the highest matching line. Version and replay-permission checks
 * come first, and SQL errors go to RaiseError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionSearchFramesByKeywordsBackward : GatewayStoredProcedure<UnixSessionSearchFramesByKeywordsBackward, UnixSessionSearchFramesByKeywordsBackward.Input, UnixSessionSearchFramesByKeywordsBackward.Output, UnixSessionSearchFramesByKeywordsBackward.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public Int64 StartTimeStamp;
            [InputMapping(2)]
            public Byte[] Keywords;
            [InputMapping(3)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, Int64 startTimeStamp, Byte[] keywords, int auditDatabaseId)
            {
                SessionId = sessionId;
                StartTimeStamp = startTimeStamp;
                Keywords = keywords;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Gives the common table expression its name and columns. RankResult is BigInt because
        /// RANK() returns bigint.
        /// </summary>
        [Table("MatchSet", true)]
        private enum MatchSet
        {
            [Column(SqlDbType.BigInt)]
            Id,
            [Column(SqlDbType.BigInt)]
            RankResult
        }

        public struct Output
        {
            [ColumnMapping(typeof (RawData), 2)]
            public int Sequence;
            [ColumnMapping(typeof (RawData), 3)]
            public DateTime CapturedTime;
            [ColumnMapping(typeof (RawData), 5)]
            public PacketType Type;
            /// <summary>
            /// Width and height come back as -1 when the stored value is NULL, because the query
            /// wraps both in ISNULL.
            /// </summary>
            [ColumnMapping(typeof (RawData), 6)]
            public int ScreenWidth;
            [ColumnMapping(typeof (RawData), 7)]
            public int ScreenHeight;
            [ColumnMapping(typeof (RawData), 10)]
            public Byte[] Data;
            /// <summary>
            /// This field is declared last although its column index is 4, because the query
            /// selects the time stamp after the terminal data. Field order follows the select list,
            /// not the index.
            /// </summary>
            [ColumnMapping(typeof (RawData), 4)]
            public Int64 TimeStamp;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            StartTimeStamp,
            [Variable(Direction.Input)]
            Keywords,
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        [SqlProcedure(Name = "UnixSessionSearchFramesByKeywordsBackWard"), StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Guid sessionId, Int64 startTimeStamp, Byte[] keywords, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            //deserialize to string[]
            System.IO.Stream stream = new System.IO.MemoryStream(keywords);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new SafeDeserializationBinder();
            BinaryFormatter deserializer = formatter;
            // The payload must deserialize to a string array, or this cast throws
            // InvalidCastException.
            string[] strs = (string[])deserializer.Deserialize(stream);
            string arguments = string.Empty;
            string arguments2 = string.Empty;
            // Each non-empty keyword becomes one CONTAINS phrase term on Tag, and the terms are
            // joined with OR. Empty strings add nothing.
            for (int i = 0; i < strs.Length; i++)
            {
                string keyword = strs[i];
                if (keyword.Length > 0)
                {
                    if (arguments.Length > 0)
                    {
                        arguments += " OR ";
                    }
                    arguments += string.Format("CONTAINS({0}, '\"{1}\"')",
                                               ToSql(URawData.Tag), StringPredicate.EscapeContainsString(keyword));
                    // On the first whitespace, punctuation or symbol character, a LIKE on the
                    // whole keyword is ANDed to that keyword's term and the scan stops. For {"ls
                    // -l", "cat"} the result is CONTAINS(Tag,'"ls -l"') AND Tag LIKE '%ls -l%' OR
                    // CONTAINS(Tag,'"cat"'). SQL binds AND tighter than OR, so each LIKE only
                    // narrows its own keyword.
                    CharEnumerator enumerator = keyword.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        char c = enumerator.Current;
                        if (char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsSymbol(c))
                        {
                            arguments += string.Format(" AND {0} LIKE '%{1}%'",
                                                        ToSql(URawData.Tag), StringPredicate.EscapeLikeString(keyword));
                            break;
                        }
                    }
                }
            }

            // This is reached when the array is empty or holds only empty strings, before any
            // connection is opened.
            if (string.IsNullOrEmpty(arguments))
            {
                throw new ArgumentException("No search keyword is provided.");
            }

            // Select
            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                Enum sessionIdName = RawData.SessionId;
                // Uses a strict less-than, so a frame stamped exactly at the start time is never
                // matched and the search only moves to earlier frames.
                String timeStamp = Build(RawData.TimeStamp, "<", Variables.StartTimeStamp);
                // Selected last in the outer query, so the matched frame's own time stamp is
                // returned in Output.TimeStamp.
                String frameTimeStamp = Build(RawData.TimeStamp);
                string text =
                    Build("WITH", typeof (MatchSet), "AS", "(", 
                        // partition by line number, and the matches in each partition are ranked by enter command and sequence
                        "SELECT", List(RawData.Id, ToSql("RANK() OVER (PARTITION BY", RawData.LineNumber,
                                                          "ORDER BY", RawData.IsEnterCommand, "DESC,",
                                                          RawData.Sequence, "ASC) AS", MatchSet.RankResult.ToString())),
                        "FROM", typeof (RawData), "WITH (NOLOCK)", 
                        "WHERE", sessionIdName, "=", Variables.Session_Id, "AND", timeStamp, "AND", RawData.TerminalData, "IS NOT NULL", "AND",
                        RawData.Type, "=", PacketType.StandardOut,
                        "AND (", arguments, ")", string.IsNullOrEmpty(arguments2) ? string.Empty : ToSql("AND (", arguments2, ")"), ")",

                        // second select statement
                        "SELECT TOP(1)", List(RawData.Sequence, RawData.CapturedTime, RawData.Type), ",", "ISNULL(",
                        RawData.ScreenWidth, ",-1),", "ISNULL(", RawData.ScreenHeight, ",-1),", RawData.TerminalData, ",",
                        frameTimeStamp, "FROM", typeof (RawData), "WITH (NOLOCK)",
                        "INNER JOIN", typeof (MatchSet), "WITH (NOLOCK)", 
                        "ON", RawData.Id, "=", MatchSet.Id, 
                        "WHERE", MatchSet.RankResult, "= 1",
                        "ORDER BY", RawData.LineNumber, "DESC,", RawData.Sequence);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, text))
                    {
                        command.Parameters.AddRange(Parameters(new Input(sessionId, startTimeStamp, keywords, auditDatabaseId)));
                        Execute(command);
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
