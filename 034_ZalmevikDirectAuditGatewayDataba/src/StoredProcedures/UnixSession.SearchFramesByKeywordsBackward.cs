/*
 * Two SQL CLR stored procedures that read recorded Unix session data from an audit store database
 * chosen by an audit database id. Each one checks the client version and replay permission, then
 * gets the store's connection string and layout type. It builds a T-SQL statement for that layout,
 * either a combined Windows-and-Unix schema or a Unix-only one, then opens a connection, binds the
 * Input struct as parameters and executes the statement. The keyword search deserializes a string
 * array, turns it into a full-text predicate and returns one matching frame recorded before a
 * given timestamp. The session lookup returns one session header row.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Common.SqlClr;
    using global::System;
    using global::System.Data;
    using global::System.Data.SqlClient;
    using global::System.Data.SqlTypes;
    using global::System.IO;
    using global::System.Runtime.Serialization;
    using global::System.Runtime.Serialization.Formatters.Binary;
    using global::System.Security.AccessControl;
    using global::System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Query;
    using Query.Predicates;
    using Tables;

    /// <summary>
    /// Unix session search frames by keywords in database, and pass out the latest matching row
    /// before the start time stamp.
    /// </summary>
    public class UnixSessionSearchFramesByKeywordsBackward :
        GatewayStoredProcedure<UnixSessionSearchFramesByKeywordsBackward,
            UnixSessionSearchFramesByKeywordsBackward.Input,
            UnixSessionSearchFramesByKeywordsBackward.Output,
            UnixSessionSearchFramesByKeywordsBackward.Variables>
    {
        /// <summary>
        /// Declares the name and columns of the common table expression used by the combined-store
        /// query, so Build can render typeof(MatchSet) and its members as SQL identifiers.
        /// </summary>
        [Table("MatchSet", true)]
        private enum MatchSet
        {
            /// <summary>
            /// Holds the RawData.Id of a matching frame and is the join key back to RawData in the
            /// outer query.
            /// </summary>
            [Column(SqlDbType.BigInt)]
            Id,

            /// <summary>
            /// Holds the RANK value computed within each line number; the outer query keeps only
            /// rows where it equals 1.
            /// </summary>
            [Column(SqlDbType.BigInt)]
            RankResult
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// SessionId input parameter.
            /// </summary>
            [InputMapping(0)]
            public System.Guid SessionId;

            /// <summary>
            /// Start time stamp.
            /// </summary>
            [InputMapping(1)]
            public Int64 StartTimeStamp;

            /// <summary>
            /// Keywords.
            /// </summary>
            [InputMapping(2)]
            public byte[] Keywords;

            /// <summary>
            /// AuditDatabaseId.
            /// </summary>
            [InputMapping(3)]
            public int AuditDatabaseId;

            /// <summary>
            /// Create a new input parameter.
            /// </summary>
            /// <param name="sessionId">Session id</param>
            /// <param name="startTimeStamp">Start time</param>
            /// <param name="keywords">Keywords.</param>
            /// <param name="auditDatabaseId">Audit Database Id.</param>
            public Input(System.Guid sessionId, Int64 startTimeStamp, byte[] keywords, int auditDatabaseId)
            {
                // The InputMapping indexes 0 to 3 on these fields follow the same order as the
                // entries of Variables.
                this.SessionId = sessionId;
                this.StartTimeStamp = startTimeStamp;
                this.Keywords = keywords;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Output columns.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Sequence in raw stream.
            /// </summary>
            [ColumnMapping(typeof(RawData), 2)]
            public int Sequence;

            /// <summary>
            /// Time of captured.
            /// </summary>
            [ColumnMapping(typeof(RawData), 3)]
            public System.DateTime CapturedTime;

            /// <summary>
            /// Raw data type.
            /// </summary>
            [ColumnMapping(typeof(RawData), 5)]
            public PacketType Type;

            /// <summary>
            /// Screen width in pixels.
            /// </summary>
            [ColumnMapping(typeof(RawData), 6)]
            public int ScreenWidth;

            /// <summary>
            /// Screen height in pixels.
            /// </summary>
            [ColumnMapping(typeof(RawData), 7)]
            public int ScreenHeight;

            /// <summary>
            /// Raw terminal data from session.
            /// </summary>
            [ColumnMapping(typeof(RawData), 10)]
            public byte[] Data;

            /// <summary>
            /// Timestamp base.
            /// </summary>
            [ColumnMapping(typeof(RawData), 4)]
            public long TimeStamp;
        }

        /// <summary>
        /// Enumeration of all variables used at run time
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Session id
            /// </summary>
            [Variable(Direction.Input)]
            Session_Id,

            /// <summary>
            /// Start time stamp
            /// </summary>
            [Variable(Direction.Input)]
            StartTimeStamp,

            /// <summary>
            /// Keywords.
            /// </summary>
            [Variable(Direction.Input)]
            Keywords,

            /// <summary>
            /// AuditDatabaseId.
            /// </summary>
            [Variable(Direction.Input)]
            AuditDatabaseId
        }

        /// <summary>
        /// Restricts deserialization of the keywords to string arrays.
        /// </summary>
        private sealed class KeywordsBinder : SerializationBinder
        {
            /// <summary>
            /// BinaryFormatter asks this method for each type named in the stream. It ignores
            /// assemblyName, maps only the full names of string[] and string to those types, and
            /// throws for any other name, so Deserialize fails instead of creating that type.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string[]).FullName)
                {
                    return typeof(string[]);
                }

                if (typeName == typeof(string).FullName)
                {
                    return typeof(string);
                }

                // Thrown outside the try block of the procedure, so it propagates to the caller
                // rather than going through RaiseError.
                throw new SerializationException("Unexpected type in keywords: " + typeName);
            }
        }

        /// <summary>
        /// Search Unix session frames by keywords.
        /// </summary>
        /// <param name="clientVersion">
        /// The version of the client software using the stored procedure
        /// </param>
        /// <param name="sessionId">
        /// Session id.
        /// </param>
        /// <param name="startTimeStamp">
        /// Start time.
        /// </param>
        /// <param name="keywords">
        /// Keywords.
        /// </param>
        /// <param name="auditDatabaseId">
        /// AuditDatabaseId.
        /// </param>
        [SqlProcedure(Name = "UnixSessionSearchFramesByKeywordsBackWard")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, Guid sessionId, long startTimeStamp, byte[] keywords, int auditDatabaseId)
        {
            // The version check comes first, so an unsupported client is rejected before any
            // permission lookup or store access.
            CheckVersion(clientVersion);
            // The replay permission is checked before the keywords are deserialized and before any
            // audit store connection is opened.
            if (false == CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            // A null keywords argument makes the MemoryStream constructor throw
            // ArgumentNullException before any deserialization.
            MemoryStream ms = new MemoryStream(keywords);
            BinaryFormatter formatter = new BinaryFormatter { Binder = new KeywordsBinder() };
            // A stream holding a single string passes the binder but fails this cast with
            // InvalidCastException; only a serialized string array gets past this line.
            string[] strKeywords = (string[])formatter.Deserialize(ms);

            // build search keyword filter for full-text
            string predFullText = string.Empty;
            // build search keyword filter for like
            string predLibe = string.Empty;
            // Each keyword becomes its own quoted CONTAINS phrase, and the phrases are joined with
            // OR, so a frame qualifies if it matches any keyword. For example, keywords "ls" and
            // "cd" give CONTAINS(tag, '"ls"') OR CONTAINS(tag, '"cd"').
            for (int i = 0; i < strKeywords.Length; ++i)
            {
                string strKeyword = strKeywords[i];
                // Empty keywords add nothing, so an array holding only empty strings leaves the
                // predicate empty.
                if (strKeyword.Length == 0)
                {
                    continue;
                }
                
                // The separator is added only when a term already exists, so the predicate never
                // begins with OR.
                if (predFullText.Length > 0)
                {
                    predFullText += " OR ";
                }
                // The keyword is escaped for CONTAINS and wrapped in double quotes inside the
                // single-quoted literal, so it is searched as a phrase. Both store layouts use the
                // URawData.Tag column here.
                predFullText += $"CONTAINS({ToSql(URawData.Tag)}, '\"{StringPredicate.EscapeContainsString(strKeyword)}\"')";

                // Looks for the first whitespace, punctuation or symbol character; keywords made
                // only of word characters get no LIKE term. Full-text matching works on word
                // tokens, so the LIKE makes the exact characters as typed required. For "rm -rf",
                // the space at index 2 triggers LIKE '%rm -rf%'.
                foreach (char c in strKeyword)
                {
                    if (!char.IsWhiteSpace(c) && !char.IsPunctuation(c) && !char.IsSymbol(c))
                    {
                        continue;
                    }

                    // The LIKE is ANDed with this keyword's own CONTAINS only. For example, with
                    // keywords "ls" and "a.b", a row matching only "ls" is still returned.
                    predFullText += $" AND {ToSql(URawData.Tag)} LIKE '%{StringPredicate.EscapeLikeString(strKeyword)}%'";
                    // Leaving the loop here adds the LIKE term once per keyword, even when the
                    // keyword holds several such characters.
                    break;
                }
            }

            // The predicate is empty when the array has no elements or holds only empty strings.
            // In that case the procedure throws ArgumentException before any connection is opened.
            if (string.IsNullOrEmpty(predFullText))
            {
                throw new ArgumentException("No search keyword is provided.");
            }

            try
            {
                // The connection string and the layout type are both looked up from the same audit
                // database id.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                AuditStoreDatabaseType auditStoreType = GetAuditStoreDatabaseTypeById(auditDatabaseId);

                string customSql = string.Empty;
                // These locals are assigned in both known branches, and the final else throws, so
                // they are always set before use.
                Enum sessionTableId;
                string filterTimestap, matchedPart;
                if (auditStoreType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    sessionTableId = RawData.SessionId;
                    // The combined layout stores a bigint TimeStamp, which is compared directly
                    // with @StartTimeStamp. The strict less-than excludes a frame at exactly the
                    // start, so passing back the TimeStamp of a returned frame moves the search to
                    // an earlier one.
                    filterTimestap = Build(
                        RawData.TimeStamp,
                        "<",
                        Variables.StartTimeStamp);

                    // Returns the stored TimeStamp as the last output column, which fills
                    // Output.TimeStamp.
                    matchedPart = Build(RawData.TimeStamp);

                    customSql = Build(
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
                                    MatchSet.RankResult.ToString())),
                        "FROM",
                        typeof(RawData),
                        "WITH (NOLOCK)",
                        "WHERE",
                        sessionTableId,
                        "=",
                        Variables.Session_Id,
                        "AND",
                        filterTimestap,
                        "AND",
                        RawData.TerminalData,
                        "IS NOT NULL",
                        "AND",
                        RawData.Type,
                        "=",
                        PacketType.StandardOut,
                        "AND (",
                        predFullText,
                        ")",
                        string.IsNullOrEmpty(predLibe)
                            ? string.Empty
                            : ToSql(
                                    "AND (",
                                    predLibe,
                                    ")"),
                        ")",
                        "SELECT TOP(1)",
                        List(
                            RawData.Sequence,
                            RawData.CapturedTime,
                            RawData.Type),
                        ",",
                        "ISNULL(",
                        RawData.ScreenWidth,
                        ",-1),",
                        "ISNULL(",
                        RawData.ScreenHeight,
                        ",-1),",
                        RawData.TerminalData,
                        ",",
                        matchedPart,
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
                        RawData.LineNumber,
                        "DESC,",
                        RawData.Sequence);
                }
                else if (auditStoreType == AuditStoreDatabaseType.Unix)
                {
                    // The Unix-only layout keys frames by URawData.Session_Id instead of
                    // RawData.SessionId.
                    sessionTableId = URawData.Session_Id;
                    // This layout compares CapturedTime, so the bigint start value is converted
                    // with BigIntToDateTime; the strict less-than works as in the combined branch.
                    filterTimestap = Build(
                        RawData.CapturedTime,
                        "<",
                        BigIntToDateTime(Variables.StartTimeStamp));

                    // Converts CapturedTime back to a bigint named [TimeStamp], so both layouts
                    // return the same column shape for Output.
                    matchedPart = Build(DateTimeToBigInt(RawData.CapturedTime),
                        "AS [TimeStamp]");

                    // This query has no ranking step and no packet-type filter. TOP(1) with ORDER
                    // BY Sequence DESC picks the highest-sequence matching frame before the start.
                    // Missing screen sizes are again reported as -1.
                    customSql = Build(
                        "SELECT TOP(1)",
                        List(
                            RawData.Sequence,
                            RawData.CapturedTime,
                            RawData.Type),
                        ",",
                        "ISNULL(",
                        RawData.ScreenWidth,
                        ",-1),",
                        "ISNULL(",
                        RawData.ScreenHeight,
                        ",-1),",
                        RawData.TerminalData,
                        ",",
                        matchedPart,
                        "FROM",
                        typeof(RawData),
                        "WITH (NOLOCK)",
                        "WHERE",
                        sessionTableId,
                        "=",
                        Variables.Session_Id,
                        "AND",
                        filterTimestap,
                        "AND",
                        RawData.TerminalData,
                        "IS NOT NULL",
                        "AND (",
                        predFullText,
                        ")",
                        string.IsNullOrEmpty(predLibe)
                            ? string.Empty
                            : ToSql(
                                    "AND (",
                                    predLibe,
                                    ")"), 
                        "ORDER BY",
                        RawData.Sequence,
                        "DESC");
                }
                else
                {
                    // A plain Exception is not a SqlException, so the catch below does not handle
                    // it and it propagates.
                    throw new Exception("Unknown Audit Store type");
                }

                // The using blocks dispose the command and the connection even when execution
                // throws.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, customSql))
                    {
                        // Parameters builds the SQL parameters from the Input struct, supplying
                        // values for the variables the statement refers to, such as Session_Id and
                        // StartTimeStamp.
                        command.Parameters.AddRange(
                            Parameters(new Input(
                                sessionId,
                                startTimeStamp,
                                keywords,
                                auditDatabaseId)));

                        // Execute runs the built statement; this method reads no result rows
                        // itself.
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is converted by RaiseError; every other exception leaves the
                // procedure unchanged.
                RaiseError(e);
            }
        }
    }

    /// <summary>
    /// Get Unix session data.
    /// </summary>
    public class UnixSessionGetSession : GatewayStoredProcedure<UnixSessionGetSession, UnixSessionGetSession.Input,
        UnixSessionGetSession.Output, UnixSessionGetSession.Variables>
    {
        #region Input/Output

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Session ID
            /// </summary>
            [InputMapping(0)]
            public System.Guid SessionId;

            /// <summary>
            /// AuditDatabaseId
            /// </summary>
            [InputMapping(1)]
            public int AuditDatabaseId;

            /// <summary>
            /// Create a new input parameter.
            /// </summary>
            /// <param name="sessionId">Session Id.</param>
            /// <param name="auditDatabaseId">AuditDatabaseId.</param>
            public Input(System.Guid sessionId, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Output columns.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The ordinals skip USession columns 5, 6 and 12. Both SELECT lists below return 16
            /// columns in the same order as these fields.
            /// </summary>
            [ColumnMapping(typeof(USession), 0)]
            public System.Guid Zone;

            [ColumnMapping(typeof(USession), 1)]
            public string MachineName;

            [ColumnMapping(typeof(USession), 2)]
            public Int64 MachineAddress;

            [ColumnMapping(typeof(USession), 3)]
            public string MachinePrincipal;

            [ColumnMapping(typeof(USession), 4)]
            public System.Guid Session_Id;

            [ColumnMapping(typeof(USession), 7)]
            public System.DateTime StartTime;

            [ColumnMapping(typeof(USession), 8)]
            public string UserName;

            [ColumnMapping(typeof(USession), 9)]
            public string UnixName;

            [ColumnMapping(typeof(USession), 10)]
            public string DisplayName;

            [ColumnMapping(typeof(USession), 11)]
            public bool IsAdUser;

            [ColumnMapping(typeof(USession), 13)]
            public string Tty;

            [ColumnMapping(typeof(USession), 14)]
            public string ClientName;

            [ColumnMapping(typeof(USession), 15)]
            public Int64 ClientAddress;

            [ColumnMapping(typeof(USession), 16)]
            public int State;

            [ColumnMapping(typeof(USession), 17)]
            public System.DateTime EndTime;

            [ColumnMapping(typeof(USession), 18)]
            public string Comment;
        }

        /// <summary>
        /// Enumeration of all variables used at run time
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Session ID
            /// </summary>
            [Variable(Direction.Input)]
            Session_Id,

            /// <summary>
            /// AuditDatabaseId
            /// </summary>
            [Variable(Direction.Input)]
            AuditDatabaseId
        }
        #endregion

        /// <summary>
        /// Entry point for Unix session retrieval
        /// </summary>
        /// <param name="clientVersion">
        /// The version of the client software using the stored procedure
        /// </param>	
        /// <param name="sessionId">
        /// The Session ID
        /// </param>		
        /// <param name="auditDatabaseId">
        /// The AuditDatabaseId
        /// </param>		
        [SqlProcedure(Name = "UnixSessionGetSession")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditDatabaseId)
        {
            CheckVersion(clientVersion);
            // As in the keyword search, the permission check runs before the store type is looked
            // up or any connection is opened.
            if (false == CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                AuditStoreDatabaseType auditStoreType = GetAuditStoreDatabaseTypeById(auditDatabaseId);

                // Starts as null; each known branch assigns it, and the else branch throws.
                string customSql = null;

                if (auditStoreType == AuditStoreDatabaseType.WindowsAndUnix)
                {
                    // In the combined store the comment lives in SessionDetail. The LEFT JOIN
                    // still returns a session that has no detail row, with a NULL comment. The
                    // alias takes the USession.Comment name, so the column is named as in the
                    // Unix-only query. TOP(1) limits the result to one row even if the join yields
                    // several.
                    customSql =
                        Build(
                            "SELECT TOP(1)",
                             List(
                                Session.Zone,
                                Session.MachineName,
                                Session.MachineAddress,
                                Session.MachinePrincipal,
                                Session.SessionId,
                                Session.StartTime,
                                Session.UserName,
                                Session.UnixName,
                                Session.DisplayName,
                                Session.IsAdUser,
                                Session.Tty,
                                Session.ClientName,
                                Session.ClientAddress,
                                Session.State,
                                Session.EndTime,
                                ToSql(
                                    SessionDetail.Comment,
                                    "AS",
                                    USession.Comment.ToString())),
                            "FROM",
                            typeof(Session),
                            "WITH (NOLOCK)",
                            "LEFT JOIN",
                            typeof(SessionDetail),
                            "WITH (NOLOCK)",
                            "ON",
                            Session.SessionId,
                            "=",
                            SessionDetail.SessionId,
                            "WHERE",
                            Session.SessionId,
                            "=",
                            Variables.Session_Id);
                }
                else if (auditStoreType == AuditStoreDatabaseType.Unix)
                {
                    // The Unix-only store keeps the comment in USession itself, so no join is
                    // needed and the session is matched on USession.Id.
                    customSql =
                        Build(
                            "SELECT TOP(1)",
                             List(
                                USession.Zone,
                                USession.MachineName,
                                USession.MachineAddress,
                                USession.MachinePrincipal,
                                USession.Id,
                                USession.StartTime,
                                USession.UserName,
                                USession.UnixName,
                                USession.DisplayName,
                                USession.IsAdUser,
                                USession.Tty,
                                USession.ClientName,
                                USession.ClientAddress,
                                USession.State,
                                USession.EndTime,
                                USession.Comment),
                            "FROM",
                            typeof(USession),
                            "WITH (NOLOCK)",
                            "WHERE",
                            USession.Id,
                            "=",
                            Variables.Session_Id);
                }
                else
                {
                    // Like the search procedure, an unknown layout ends in a plain Exception that
                    // the SqlException handler does not catch.
                    throw new Exception("Unknown Audit Store type");
                }

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, customSql))
                    {
                        // Only the session id and audit database id are bound; the statement
                        // refers to Session_Id.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));

                        // Execute runs the statement; a session id with no row yields no result
                        // row.
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Store-side SQL errors are passed to RaiseError; other exceptions propagate
                // unchanged.
                RaiseError(e);
            }
        }
    }
}
