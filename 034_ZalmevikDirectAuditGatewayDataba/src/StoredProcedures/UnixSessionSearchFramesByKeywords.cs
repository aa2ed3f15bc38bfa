/*
 * Finds the earliest recorded terminal output frame of one Unix session, after a start timestamp,
 * whose captured data matches any of a list of keywords. The entry point checks the client version
 * and replay permission, then deserializes the keyword array and turns it into an OR-joined
 * full-text predicate. Which of two query shapes is built depends on the audit store database
 * type. The query runs through the base class's CreateCommand, Parameters and Execute. Input
 * supplies parameter values in mapping order, Variables names the SQL variables the query text
 * refers to, and Output describes the returned columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// The generic base class is given this class together with its Input, Output and Variables
    /// types, which tie parameter values, SQL variable names and result columns together.
    /// </summary>
    public class UnixSessionSearchFramesByKeywords : GatewayStoredProcedure<UnixSessionSearchFramesByKeywords, UnixSessionSearchFramesByKeywords.Input, UnixSessionSearchFramesByKeywords.Output, UnixSessionSearchFramesByKeywords.Variables>
    {
        [global::Microsoft.SqlServer.Server.SqlProcedure(Name = "UnixSessionSearchFramesByKeywords"), global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, long startTimeStamp, byte[] keywords, int auditDatabaseId)
        {
            // The version check comes first, ahead of the permission lookup, the keyword parsing
            // and any connection to the audit store.
            CheckVersion(clientVersion);

            // Permission is judged for this session in the given audit store database, before the
            // keyword payload is read.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            // The keywords arrive as a BinaryFormatter payload of a string array, and the binder
            // limits type resolution to string[] and string. A null byte array makes the
            // MemoryStream constructor throw before any query is built.
            MemoryStream stream = new MemoryStream(keywords);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new KeywordArrayBinder();
            string[] keywordArray = (string[])formatter.Deserialize(stream);
            string strContains = string.Empty;
            string strLike = string.Empty;
            for (int i = 0; i < keywordArray.Length; i++)
            {
                string keyword = keywordArray[i];
                // Empty keywords are skipped, so ["", "ls"] yields only CONTAINS(col, '"ls"'). If
                // every keyword is empty, or the array is empty, strContains stays empty and the
                // check below throws.
                if (keyword.Length > 0)
                {
                    if (strContains.Length > 0)
                    {
                        strContains += " OR ";
                    }
                    // Each keyword goes inside double quotes within the single-quoted literal, so
                    // full-text search treats it as one phrase. For example, ["ls", "rm -rf"]
                    // builds CONTAINS(col,'"ls"') OR CONTAINS(col,'"rm -rf"'), with the LIKE
                    // clause appended after the second term.
                    strContains += string.Format("CONTAINS({0}, '\"{1}\"')", ToSql(URawData.Tag), Query.Predicates.StringPredicate.EscapeContainsString(keyword));
                    // Check if we need to follow up with a 'LIKE' search
                    var allowedChar = keyword.Any(c =>
                         char.IsWhiteSpace(c) ||
                         char.IsPunctuation(c) ||
                         char.IsSymbol(c));
                    // A keyword with whitespace, punctuation or a symbol also gets a LIKE
                    // substring test. The LIKE is ANDed with that keyword's own CONTAINS, and
                    // AND binds tighter than OR. In the example above this gives
                    // CONTAINS(...,'"rm -rf"') AND [col] LIKE '%rm -rf%', so a row that only
                    // matched "ls" through CONTAINS still qualifies.
                    if (allowedChar)
                    {
                        strContains += string.Format(" AND {0} LIKE '%{1}%'", ToSql(URawData.Tag), Query.Predicates.StringPredicate.EscapeLikeString(keyword));
                    }
                }
            }
            // This throw sits outside the try block, and it is not a SqlException, so it never
            // passes through RaiseError.
            if (string.IsNullOrEmpty(strContains))
            {
                throw new ArgumentException("No search keyword is provided.");
            }

            try
            {
                // The connection string and the store type are both resolved from the same
                // auditDatabaseId.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                var databaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
                // In this branch RawData has a TimeStamp column. The query compares it directly
                // with @StartTimeStamp and returns it unchanged.
                if (databaseType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    Enum sessionColumn = RawData.SessionId;
                    string sessionFilter = Build(RawData.TimeStamp, ">", Variables.StartTimeStamp);
                    string selectClause = Build(RawData.TimeStamp);
                    string sql = string.Empty;

                    //
                    // Select the earliest frame that matches keywords.
                    //
                    sql = Build(
                        "WITH",
                        typeof(MatchSet),
                        "AS",
                        "(",
                        "SELECT",
                        List(
                            RawData.Id,
                            ToSql(
                                "RANK() OVER (PARTITION BY",
                                RawData.LineNumber,
                                "ORDER BY",
                                RawData.IsEnterCommand,
                                "DESC,",
                                RawData.Sequence,
                                "ASC) AS",
                                MatchSet.RankResult.ToString())
                            ),
                        "FROM",
                        typeof(RawData),
                        "WITH (NOLOCK)",
                        "WHERE",
                        sessionColumn,
                        "=",
                        Variables.Session_Id,
                        "AND",
                        sessionFilter,
                        "AND",
                        RawData.TerminalData,
                        "IS NOT NULL",
                        "AND",
                        RawData.Type,
                        "=",
                        PacketType.StandardOut,
                        "AND (",
                        strContains,
                        ")",
                        string.IsNullOrEmpty(strLike) ? string.Empty : ToSql("AND (", strLike, ")"),
                        ")",
                        "SELECT TOP(1)",
                        List(RawData.Sequence, RawData.CapturedTime, RawData.Type),
                        ",",
                        "ISNULL(",
                        RawData.ScreenWidth,
                        ",-1),",
                        "ISNULL(",
                        RawData.ScreenHeight,
                        ",-1),",
                        RawData.TerminalData,
                        ",",
                        selectClause,
                        "FROM",
                        typeof(RawData),
                        "WITH (NOLOCK)",
                        "INNER JOIN",
                        typeof(MatchSet),
                        "WITH (NOLOCK)",
                        "ON",
                        RawData.Id,
                        "=",
                        MatchSet.Id,
                        "WHERE",
                        MatchSet.RankResult,
                        "= 1",
                        "ORDER BY",
                        RawData.Sequence
                        );

                    // Each call opens its own connection to the audit store, and the using block
                    // disposes it even when the command throws.
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        using (SqlCommand command = CreateCommand(connection, sql))
                        {
                            // Parameters maps the Input fields by their InputMapping ordinals. The
                            // keyword text itself is already embedded in the query string.
                            command.Parameters.AddRange(Parameters(new Input(
                                        sessionId,
                                        startTimeStamp,
                                        keywords,
                                        auditDatabaseId)));
                            // Execute runs the command. The TOP(1) query returns at most one row,
                            // shaped as described by Output.
                            Execute(command);
                        }
                    }
                }
                else if (databaseType == AuditStoreDatabaseType.Unix)
                {
                    // Here the start filter converts @StartTimeStamp from bigint to datetime and
                    // compares it with CapturedTime. The returned TimeStamp is rebuilt from
                    // CapturedTime and aliased [TimeStamp], so this branch returns the same column
                    // set as the other one.
                    Enum sessionColumn = URawData.Session_Id;
                    string sessionFilter = Build(RawData.CapturedTime, ">", BigIntToDateTime(Variables.StartTimeStamp));
                    string selectClause = Build(DateTimeToBigInt(RawData.CapturedTime), "AS [TimeStamp]");
                    // Unlike the other branch, this query has no ranking CTE and no packet-type
                    // filter. It simply takes the first matching row by Sequence.
                    string sql = string.Empty;

                    //
                    // Select the earliest frame that matches keywords.
                    //
                    sql = Build(
                        "SELECT TOP(1)",
                        List(RawData.Sequence, RawData.CapturedTime, RawData.Type),
                        ",",
                        "ISNULL(",
                        RawData.ScreenWidth,
                        ",-1),",
                        "ISNULL(",
                        RawData.ScreenHeight,
                        ",-1),",
                        RawData.TerminalData,
                        ",",
                        selectClause,
                        "FROM",
                        typeof(RawData),
                        "WITH (NOLOCK)",
                        "WHERE",
                        sessionColumn,
                        "=",
                        Variables.Session_Id,
                        "AND",
                        sessionFilter,
                        "AND",
                        RawData.TerminalData,
                        "IS NOT NULL",
                        "AND (",
                        strContains,
                        ")",
                        string.IsNullOrEmpty(strLike) ? string.Empty : ToSql("AND (", strLike, ")"),
                        "ORDER BY",
                        RawData.Sequence
                        );

                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        using (SqlCommand command = CreateCommand(connection, sql))
                        {
                            command.Parameters.AddRange(Parameters(new Input(
                                        sessionId,
                                        startTimeStamp,
                                        keywords,
                                        auditDatabaseId)));
                            Execute(command);
                        }
                    }
                }
                else
                {
                    // Any other store type ends in a plain Exception, which the SqlException
                    // handler below does not catch.
                    throw new Exception("Unknown Audit Store type");
                }

             
            }
            catch (SqlException exception)
            {
                // Only SqlException is passed to RaiseError. Other exceptions, including those
                // from parsing and the unknown-type branch, propagate unchanged.
                RaiseError(exception);
            }
        }

        //
        // Input/Output structures
        //
        public struct Input
        {
            /// <summary>
            /// The ordinals 0 to 3 follow the stored procedure's parameters after clientVersion, in
            /// the same order as the Variables members.
            /// </summary>
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public long StartTimeStamp;
            [InputMapping(2)]
            public byte[] Keywords;
            [InputMapping(3)]
            public int AuditDatabaseId;
    
            /// <summary>
            /// The constructor copies the four arguments in parameter order. The keyword bytes are
            /// stored as the same array reference.
            /// </summary>
            public Input(Guid sessionId, long startTimeStamp, byte[] keywords, int auditDatabaseId)
            {
                SessionId = sessionId;
                StartTimeStamp = startTimeStamp;
                Keywords = keywords;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// This enum describes the CTE that the WindowsAndUnix query builds, so Build can write its
        /// name and columns. Id joins back to RawData.Id, and RankResult holds the RANK value
        /// filtered to 1.
        /// </summary>
        [Table("MatchSet", true)]
        private enum MatchSet
        {
            [Column(SqlDbType.BigInt)]
            Id = 0,
            [Column(SqlDbType.BigInt)]
            RankResult,
        }

        public struct Output
        {
            /// <summary>
            /// The ColumnMapping ordinals index RawData columns. TimeStamp is declared last,
            /// matching selectClause as the last item in both SELECT lists.
            /// </summary>
            [ColumnMapping(typeof(RawData), 2)]
            public int Sequence;
            [ColumnMapping(typeof(RawData), 3)]
            public DateTime CapturedTime;
            [ColumnMapping(typeof(RawData), 5)]
            public PacketType Type;
            [ColumnMapping(typeof(RawData), 6)]
            public int ScreenWidth;
            [ColumnMapping(typeof(RawData), 7)]
            public int ScreenHeight;
            [ColumnMapping(typeof(RawData), 10)]
            public byte[] Data;
            [ColumnMapping(typeof(RawData), 4)]
            public long TimeStamp;
        }

        public enum Variables {
            /// <summary>
            /// Session_Id and StartTimeStamp are referenced by name in both query texts.
            /// </summary>
            [Variable(Direction.Input)]
            Session_Id,
            [Variable(Direction.Input)]
            StartTimeStamp,
            [Variable(Direction.Input)]
            Keywords,
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        //
        // Only lets the keyword list's own types be deserialized.
        //
        private sealed class KeywordArrayBinder : SerializationBinder
        {
            /// <summary>
            /// Only the type name is compared, and assemblyName is ignored. Any type other than
            /// string[] or string raises SerializationException, which stops deserialization before
            /// any SQL is built.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string[]).FullName)
                    return typeof(string[]);
                if (typeName == typeof(string).FullName)
                    return typeof(string);
                throw new SerializationException("Unexpected type in keyword list: " + typeName);
            }
        }
    }
}
