/*
 * Finds the first terminal frame of a Unix session whose captured output matches any of a set of
 * keywords, starting after a given timestamp. After the version and permission checks, the keyword
 * bytes are deserialized into a string array and turned into a full-text predicate, with an extra
 * LIKE test for keywords that contain separator characters. That predicate goes into a query whose
 * MatchSet common table expression keeps one ranked row per screen line, and the outer query
 * returns at most one frame, the one with the lowest sequence. The nested Variables, Input, Output
 * and MatchSet types supply the parameter names, values and column layout the query-building
 * helpers use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /**
     * Search frames based on keywords list
     */
    public class UnixSessionSearchFramesByKeywords : GatewayStoredProcedure<UnixSessionSearchFramesByKeywords, UnixSessionSearchFramesByKeywords.Input, UnixSessionSearchFramesByKeywords.Output, UnixSessionSearchFramesByKeywords.Variables>
    {
        /**
         * Method to retrive raw data from audit store db
         */
        [SqlProcedure(Name = "UnixSessionSearchFramesByKeywords")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            long startTimeStamp,
            byte[] keywords,
            int auditDatabaseId
        )
        {
            // Runs before the permission check and before the keyword bytes are read.
            CheckVersion(clientVersion);

            // Permission is checked before any keyword is deserialized or any query text is built;
            // no existence probe comes first here.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                GatewayStoredProcedure<UnixSessionSearchFramesByKeywords, Input, Output, Variables>.RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            // Deserialize the keywords
            MemoryStream stream = new MemoryStream(keywords);
            // The formatter uses a SafeDeserializationBinder and the result is cast to string[],
            // so a payload that deserializes to any other type fails at the cast instead of
            // reaching a query.
            BinaryFormatter formatter = new BinaryFormatter() { Binder = new SafeDeserializationBinder() };
            string[] keywordsArray = (string[])formatter.Deserialize(stream);

            // containsPred gathers one clause per non-empty keyword, joined by OR.
            string containsPred = string.Empty;
            string likePred     = string.Empty;

            for (int i = 0; i < keywordsArray.Length; ++i)
            {
                string keyword = keywordsArray[i];
                // Empty keywords add nothing; an array holding only empty strings leaves
                // containsPred empty and reaches the ArgumentException below.
                if (keyword.Length > 0)
                {
                    if (containsPred.Length > 0)
                    {
                        containsPred += " OR ";
                    }

                    // For strings that could be parsed as words, use CONTAINS 
                    // For strings that could NOT be parsed as words, use LIKE
                    containsPred += string.Format("CONTAINS({0}, '\"{1}\"')",
                        ToSql(Tables.URawData.Tag),
                        StringPredicate.EscapeContainsString(keyword));

                    // Scans the keyword until the first whitespace, punctuation or symbol
                    // character; 'abc123' stays false, while 'rm -rf' stops at the space.
                    bool splittable = false;

                    CharEnumerator enumerator = keyword.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        char c = enumerator.Current;
                        // Whitespace, punctuation or symbol treated as word splitter 
                        if (char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsSymbol(c))
                        {
                            splittable = true;
                            break;
                        }
                    }

                    // Example: for { "error", "rm -rf" } the loop builds CONTAINS(tag,'"error"')
                    // OR CONTAINS(tag,'"rm -rf"') AND tag LIKE '%rm -rf%'; because AND binds
                    // tighter than OR, each LIKE applies only to its own CONTAINS.
                    if (splittable)
                    {
                        // Strings with whitespace, punctuation or symbol, could NOT be search by CONTAINS
                        containsPred += string.Format(" AND {0} LIKE '%{1}%'",
                            ToSql(Tables.URawData.Tag),
                            StringPredicate.EscapeLikeString(keyword));
                    }
                }
            }

            // Thrown outside the try, so this error does not go through RaiseError; it covers an
            // empty array as well as one whose keywords are all empty.
            if (string.IsNullOrEmpty(containsPred))
            {
                throw new ArgumentException("No search keyword is provided.");
            }

            try
            {
                string auditDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                Enum sessionIdProperty = Tables.RawData.SessionId;

                // The comparison is strict, so with a start of 1000 a frame stamped exactly 1000
                // is skipped and the search begins at the next later stamp.
                string filterPredicate = Build(Tables.RawData.TimeStamp, ">", Variables.StartTimeStamp);

                string timeStampSelectExpression = Build(Tables.RawData.TimeStamp);

                // query raw data table
                // if starttimestamp > 0, then we will start search from starttimestamp, else start from the first frame
                string commandText2 = Build(
                    "WITH",
                    typeof(MatchSet),
                    "AS", "(",
                    "SELECT",
                    List(
                        Tables.RawData.Id,
                        ToSql("RANK() OVER (PARTITION BY",
                                Tables.RawData.LineNumber, // partition by line
                                "ORDER BY",
                                // order by is enter command desc, command sequence asc
                                Tables.RawData.IsEnterCommand, "DESC,",
                                Tables.RawData.Sequence, "ASC) AS", MatchSet.RankResult.ToString())
                        ),
                    "FROM", typeof(Tables.RawData), "WITH (NOLOCK)",
                    "WHERE",
                    sessionIdProperty, "=", Variables.Session_Id,
                    "AND",
                    filterPredicate,
                    "AND",
                    Tables.RawData.TerminalData, "IS NOT NULL",
                    "AND",
                    Tables.RawData.Type, "=", PacketType.StandardOut,
                    "AND (",
                    containsPred,
                    ")",
                    string.IsNullOrEmpty(likePred)? string.Empty : ToSql("AND (", likePred, ")"),
                    ")",
                    "SELECT TOP(1)",
                    List(Tables.RawData.Sequence, Tables.RawData.CapturedTime, Tables.RawData.Type),
                    ",",
                    "ISNULL(", Tables.RawData.ScreenWidth, ",-1),", // screen width/height could be NULL in the rawdata table
                    "ISNULL(", Tables.RawData.ScreenHeight, ",-1),",
                    Tables.RawData.TerminalData, ",",
                    timeStampSelectExpression,
                    "FROM", typeof(Tables.RawData), "WITH (NOLOCK)",
                    "INNER JOIN", typeof(MatchSet), "WITH (NOLOCK)",
                    "ON", Tables.RawData.Id, "=", MatchSet.Id,
                    "WHERE", MatchSet.RankResult, "= 1",
                    "ORDER BY", Tables.RawData.Sequence
                    );

                using (SqlConnection connection2 = new SqlConnection(auditDatabaseConnectionString))
                {
                    connection2.Open();

                    using (SqlCommand command2 = CreateCommand(connection2, commandText2))
                    {
                        // Parameters is given an Input built from the same four arguments,
                        // including the raw keyword bytes.
                        command2.Parameters.AddRange(Parameters(new Input(sessionId, startTimeStamp, keywords, auditDatabaseId)));
                        Execute(command2);
                    }
                }
            }
            catch (SqlException se)
            {
                RaiseError(se);
            }
        }

        /// <summary>
        /// Internal table to keep filtered result set
        /// </summary>
        [Table("MatchSet", true)]
        enum MatchSet
        {
            /// <summary>
            /// Id carries the RawData row id used in the join, and RankResult the RANK value the
            /// outer query filters to 1.
            /// </summary>
            [Column(SqlDbType.BigInt)]
            Id,
            [Column(SqlDbType.BigInt)]
            RankResult,
        }

        /// <summary>
        /// The query text refers to these members directly, such as Session_Id and StartTimeStamp;
        /// Input fields map to them by attribute, so a field name like SessionId need not match its
        /// member name.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            StartTimeStamp,
            [Variable(Direction.Input)]
            Keywords,
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        // These fields cannot use Properties because stored procedure generator doesn't
        // allow referencing other classes.
        public struct Input
        {
            [InputMapping(Variables.Session_Id)]
            public Guid SessionId;
            [InputMapping(Variables.StartTimeStamp)]
            public long StartTimeStamp;
            [InputMapping(Variables.Keywords)]
            public byte[] Keywords;
            [InputMapping(Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, long startTimeStamp, byte[] keywords, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.StartTimeStamp = startTimeStamp;
                this.Keywords = keywords;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Fields follow the order of the outer SELECT list: sequence, captured time, type, width,
        /// height, terminal data, timestamp. Width and height arrive as -1 when the stored value is
        /// NULL because the ISNULL calls in the query replace it, which lets them fit non-nullable
        /// Int32 fields.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Tables.RawData), Tables.RawData.Sequence)]
            public Int32 Sequence;
            [ColumnMapping(typeof(Tables.RawData), Tables.RawData.CapturedTime)]
            public DateTime CapturedTime;
            [ColumnMapping(typeof(Tables.RawData), Tables.RawData.Type)]
            public PacketType Type;
            [ColumnMapping(typeof(Tables.RawData), Tables.RawData.ScreenWidth)]
            public Int32 ScreenWidth;
            [ColumnMapping(typeof(Tables.RawData), Tables.RawData.ScreenHeight)]
            public Int32 ScreenHeight;
            [ColumnMapping(typeof(Tables.RawData), Tables.RawData.TerminalData)]
            public Byte[] Data;
            [ColumnMapping(typeof(Tables.RawData), Tables.RawData.TimeStamp)]
            public Int64 TimeStamp;
        }
    }
}
