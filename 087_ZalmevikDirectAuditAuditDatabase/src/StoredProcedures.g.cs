namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    /// <summary>
    /// Represents the stored procedure <c>X11SessionAddEvent</c>.
    /// </summary>
    public class X11SessionAddEvent :
        Zalmevik.DirectAudit.AuditDatabase.AuditDatabaseStoredProcedure<StoredProcedures.X11SessionAddEvent, StoredProcedures.X11SessionAddEvent.Input, StoredProcedures.X11SessionAddEvent.Output, StoredProcedures.X11SessionAddEvent.Variables>
    {
        public struct Output { }
        /// <summary>
        /// SQL stored procedure "X11SessionAddEvent".
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="sessionId">Session Id.</param>
        /// <param name="sequenceNumber">Sequence Number.</param>
        /// <param name="systemTime">System Time.</param>
        /// <param name="timeStamp">Time Stamp.</param>
        /// <param name="eventType">Event.</param>
        /// <param name="pid">Pid.</param>
        /// <param name="module">Module.</param>
        /// <param name="text">Text.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, System.Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, short eventType, int pid, string module, string text)
        {
            CheckVersion(clientVersion);

            string thumbprint = Zalmevik.DirectAudit.Common.SqlClr.SqlInstance.Current.ComputeHash(new object[] {
 sessionId , sequenceNumber , systemTime , timeStamp , eventType , pid , module , text
 });

            int size = (thumbprint == null ? 57 : 137) + (text != null ? text.Length * sizeof(char) : 0) + (module != null ? module.Length * sizeof(char) : 0);
            
            const string SqlSentence = "INSERT INTO " +
   " [X11Event] " +
   " ( " +
   "  [X11Event].[SessionId] , " +
   "  [X11Event].[SequenceNumber] , " +
   "  [X11Event].[SystemTime] , " +
   "  [X11Event].[TimeStamp] , " +
   "  [X11Event].[Event] , " +
   "  [X11Event].[Pid] , " +
   "  [X11Event].[Module] , " +
   "  [X11Event].[Text] , " +
   "  [X11Event].[Size], " +
   "  [X11Event].[Thumbprint] " +
   "  ) " +
   "VALUES" +
   " ( " +
   "  @SessionId , " +
   "  @SequenceNumber , " +
   "  @SystemTime , " +
   "  @TimeStamp , " +
   "  @Event , " +
   "  @Pid , " +
   "  @Module , " +
   "  @Text , " +
   "  {0} , " +
   "  @Thumbprint " +
   "  );";

            string finalSqlSentence = string.Format(SqlSentence, size);

            try
            {
                using (System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection("context connection=true"))
                {
                    sqlConnection.Open();

                    using (System.Data.SqlClient.SqlCommand cmd = CreateCommand(sqlConnection, finalSqlSentence))
                    {
                        // Parameters.
                        cmd.Parameters.AddRange(
                            Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.DefineReferenceTableColumn(
                                Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.DefineReferenceTableColumn(
                                new[]
                            {
                            InputParameter("@SessionId", typeof(System.Guid), sessionId), 
                            InputParameter("@SequenceNumber", typeof(int), sequenceNumber), 
                            InputParameter("@SystemTime", typeof(long), systemTime), 
                            InputParameter("@TimeStamp", typeof(long), timeStamp), 
                            InputParameter("@Event", typeof(short), eventType), 
                            InputParameter("@Pid", typeof(int), pid), 
                            InputParameter("@Module", typeof(string), module), 
                            InputParameter("@Text", typeof(string), text), 
                            InputParameter("@Thumbprint", typeof(string), thumbprint)
                        }, Variables.Module, 512)
                        , Variables.Text, -1)
                            );

                        // Execute
                        cmd.ExecuteNonQuery();
                    }
                }                
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                HandleSessionOperationException(ex, sessionId, SessionType.X11);
            }
        }

        /// <summary>
        /// Options that specify parameters for <c>X11SessionAddEvent</c>.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Type of the input column <c>@SessionId</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(0)]
            public System.Guid SessionId;
            /// <summary>
            /// Type of the input column <c>@SequenceNumber</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(1)]
            public int SequenceNumber;
            /// <summary>
            /// Type of the input column <c>@SystemTime</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(2)]
            public long SystemTime;
            /// <summary>
            /// Type of the input column <c>@TimeStamp</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(3)]
            public long TimeStamp;
            /// <summary>
            /// Type of the input column <c>@Event</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(4)]
            public short Event;
            /// <summary>
            /// Type of the input column <c>@Pid</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(5)]
            public int Pid;
            /// <summary>
            /// Type of the input column <c>@Module</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(6)]
            public string Module;
            /// <summary>
            /// Type of the input column <c>@Text</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(7)]
            public string Text;

            /// <summary>
            /// Initializes a new instance of "Input".
            /// </summary>
            public Input(System.Guid sessionId, int sequenceNumber, long systemTime, long timeStamp, short eventType, int pid, string module, string text)
            {
                SessionId = sessionId;
                SequenceNumber = sequenceNumber;
                SystemTime = systemTime;
                TimeStamp = timeStamp;
                Event = eventType;
                Pid = pid;
                Module = module;
                Text = text;
            }
        }

        /// <summary>
        /// Local variables for <c>X11SessionAddEvent</c>.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Variable for the input column <c>@SessionId</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            SessionId,
            /// <summary>
            /// Variable for the input column <c>@SequenceNumber</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            SequenceNumber,
            /// <summary>
            /// Variable for the input column <c>@SystemTime</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            SystemTime,
            /// <summary>
            /// Variable for the input column <c>@TimeStamp</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            TimeStamp,
            /// <summary>
            /// Variable for the input column <c>@Event</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            Event,
            /// <summary>
            /// Variable for the input column <c>@Pid</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            Pid,
            /// <summary>
            /// Variable for the input column <c>@Module</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            Module,
            /// <summary>
            /// Variable for the input column <c>@Text</c> in the stored procedure "X11SessionAddEvent".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            Text,
        }
    }
}
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    /// <summary>
    /// Represents the stored procedure <c>X11SessionExists</c>.
    /// </summary>
    public class X11SessionExists :
        Zalmevik.DirectAudit.AuditDatabase.AuditDatabaseStoredProcedure<StoredProcedures.X11SessionExists, StoredProcedures.X11SessionExists.Input, StoredProcedures.X11SessionExists.Output, StoredProcedures.X11SessionExists.Variables>
    {
        /// <summary>
        /// SQL stored procedure "X11SessionExists".
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="sessionId">Session Id.</param>
        /// <param name="exists">Exists.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, System.Guid sessionId, out bool exists)
        {
            CheckVersion(clientVersion);

            const string SqlSentence = "IF EXISTS" +
   "(" +
   "SELECT" +
   " 1" +
   " FROM " +
   " [Session] " +
   " WHERE " +
   " [Session].[SessionId] " +
   " = " +
   " @SessionId" +
   " AND [Session].[SessionType] = {0} " +
   ") " +
   " SET " +
   " @Exists " +
   " = " +
   " 1 " +
   " ELSE " +
   " SET " +
   " @Exists " +
   " = " +
   " 0" +
   " ";

            string finalSqlSentence = string.Format(SqlSentence, (byte)SessionType.X11);

            using (System.Data.SqlClient.SqlCommand cmd = CreateCommand(finalSqlSentence))
            {
                // Parameters.
                cmd.Parameters.AddRange(new[]
                {
                InputParameter("@SessionId", typeof(System.Guid), sessionId), 
                OutputParameter("@Exists", System.Data.SqlDbType.Bit, 0), 
            });

                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmd);
                exists = default(bool);
                Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.GetValue<bool>(cmd, Variables.Exists, ref exists);
            }
        }

        /// <summary>
        /// Options that specify parameters for <c>X11SessionExists</c>.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Type of the input column <c>@SessionId</c> in the stored procedure "X11SessionExists".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(0)]
            public System.Guid SessionId;

            /// <summary>
            /// Initializes a new instance of "Input".
            /// </summary>
            public Input(System.Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Parameters for <c>X11SessionExists</c>.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Type of the output column <c>@Exists</c> in the stored procedure "X11SessionExists".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMappingAttribute(1, System.Data.SqlDbType.Bit)]
            public bool Exists;
        }

        /// <summary>
        /// Local variables for <c>X11SessionExists</c>.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Variable for the input column <c>@SessionId</c> in the stored procedure "X11SessionExists".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            SessionId,
            /// <summary>
            /// Variable for the output column <c>@Exists</c> in the stored procedure "X11SessionExists".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Output)]
            Exists,
        }
    }
}
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    /// <summary>
    /// Represents the stored procedure <c>X11SessionGetLastSequences</c>.
    /// </summary>
    public class X11SessionGetLastSequences :
        Zalmevik.DirectAudit.AuditDatabase.AuditDatabaseStoredProcedure<StoredProcedures.X11SessionGetLastSequences, StoredProcedures.X11SessionGetLastSequences.Input, StoredProcedures.X11SessionGetLastSequences.Output, StoredProcedures.X11SessionGetLastSequences.Variables>
    {
        /// <summary>
        /// SQL stored procedure "X11SessionGetLastSequences".
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="sessionId">Session Id.</param>
        /// <param name="dataSequence">Data Sequence.</param>
        /// <param name="eventSequence">Event Sequence.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, System.Guid sessionId, out int dataSequence, out int eventSequence)
        {
            CheckVersion(clientVersion);

            const string SqlSentence = "SELECT @DataSequence = ISNULL(MAX([X11Data].[SequenceNumber]), -1) " +
   "FROM [X11Data] WITH(NOLOCK)" +
   " WHERE [X11Data].[SessionId] = @SessionId " +
   "SELECT @EventSequence = ISNULL(MAX([X11Event].[SequenceNumber]), -1) " +
   "FROM [X11Event] WITH(NOLOCK)" +
   " WHERE [X11Event].[SessionId] " +
   " = " +
   " @SessionId" +
   "";

            using (System.Data.SqlClient.SqlCommand cmd = CreateCommand(SqlSentence))
            {
                // Parameters.
                cmd.Parameters.AddRange(new[]
                {
                InputParameter("@SessionId", typeof(System.Guid), sessionId), 
                OutputParameter("@DataSequence", System.Data.SqlDbType.Int, 0), 
                OutputParameter("@EventSequence", System.Data.SqlDbType.Int, 0), 
            });

                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmd);
                dataSequence = -1;
                eventSequence = -1;
                Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.GetValue<int>(cmd, Variables.DataSequence, ref dataSequence);
                Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.GetValue<int>(cmd, Variables.EventSequence, ref eventSequence);
            }
        }

        /// <summary>
        /// Options that specify parameters for <c>X11SessionGetLastSequences</c>.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Type of the input column <c>@SessionId</c> in the stored procedure "X11SessionGetLastSequences".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(0)]
            public System.Guid SessionId;

            /// <summary>
            /// Initializes a new instance of "Input".
            /// </summary>
            public Input(System.Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Parameters for <c>X11SessionGetLastSequences</c>.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Type of the output column <c>@DataSequence</c> in the stored procedure "X11SessionGetLastSequences".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMappingAttribute(1, System.Data.SqlDbType.Int)]
            public int DataSequence;
            /// <summary>
            /// Type of the output column <c>@EventSequence</c> in the stored procedure "X11SessionGetLastSequences".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMappingAttribute(2, System.Data.SqlDbType.Int)]
            public int EventSequence;
        }

        /// <summary>
        /// Local variables for <c>X11SessionGetLastSequences</c>.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Variable for the input column <c>@SessionId</c> in the stored procedure "X11SessionGetLastSequences".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            SessionId,
            /// <summary>
            /// Variable for the output column <c>@DataSequence</c> in the stored procedure "X11SessionGetLastSequences".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Output)]
            DataSequence,
            /// <summary>
            /// Variable for the output column <c>@EventSequence</c> in the stored procedure "X11SessionGetLastSequences".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Output)]
            EventSequence,
        }
    }
}
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    /// <summary>
    /// Represents the stored procedure <c>X11SessionSetState</c>.
    /// </summary>
    public class X11SessionSetState :
        Zalmevik.DirectAudit.AuditDatabase.AuditDatabaseStoredProcedure<StoredProcedures.X11SessionSetState, StoredProcedures.X11SessionSetState.Input, StoredProcedures.X11SessionSetState.Output, StoredProcedures.X11SessionSetState.Variables>
    {
        /// <summary>
        /// SQL stored procedure "X11SessionSetState".
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="sessionIds">Session Ids.</param>
        /// <param name="fromState">From State.</param>
        /// <param name="toState">To State.</param>
        /// <param name="count">Count.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, string sessionIds, short fromState, short toState, out int count)
        {
            CheckVersion(clientVersion);
            count = default(int);
            if (string.IsNullOrEmpty(sessionIds))
            {
                return;
            }

            string[] _sessionIds = sessionIds.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] impSessionIds = new string[_sessionIds.Length];

            for (int impCount = 0; impCount < _sessionIds.Length; impCount++)
            {
                impSessionIds[impCount] = string.Format("@{0}{1}", "SessionId", impCount);
            }   

            const string SqlSentence = " UPDATE " +
   " [Session] " +
   " WITH (ROWLOCK)" +
   " SET " +
   " [Session].[State] " +
   " = " +
   " @ToState" +
   ", " +
   " [Session].[Signature] = NULL " +
   " WHERE " +
   " [Session].[SessionId] IN" +
   " (" +
   " {0}" +
   " ) " +
   " AND " +
   " [Session].[State] " +
   " = " +
   " @FromState" +
   " AND [Session].[SessionType]  = {1} " +
   "  " +
   " SET " +
   " @Count " +
   " =@@ROWCOUNT" +
   " ";
            string finalSqlSentence = string.Format(SqlSentence, string.Join(" , ", impSessionIds), SessionType.X11.ToString("D"));
            using (System.Data.SqlClient.SqlCommand cmd = CreateCommand(finalSqlSentence))
            {
                for (int impCount = 0; impCount < _sessionIds.Length; impCount++)
                {
                    cmd.Parameters.Add(InputParameter(string.Format("@{0}{1}", "SessionId", impCount), typeof(System.Guid), new System.Guid(_sessionIds[impCount])));
                }

                // Parameters.
                cmd.Parameters.AddRange(new[]
                {
                InputParameter("@FromState", typeof(SessionState), (SessionState)fromState), 
                InputParameter("@ToState", typeof(SessionState), (SessionState)toState), 
                OutputParameter("@Count", System.Data.SqlDbType.Int, 0), 
            });

                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmd);
                Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Options that specify parameters for <c>X11SessionSetState</c>.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Type of the input column <c>@SessionIds</c> in the stored procedure "X11SessionSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(0)]
            public string SessionIds;
            /// <summary>
            /// Type of the input column <c>@FromState</c> in the stored procedure "X11SessionSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(1)]
            public SessionState FromState;
            /// <summary>
            /// Type of the input column <c>@ToState</c> in the stored procedure "X11SessionSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(2)]
            public SessionState ToState;

            /// <summary>
            /// Initializes a new instance of "Input".
            /// </summary>
            public Input(string sessionIds, SessionState fromState, SessionState toState)
            {
                SessionIds = sessionIds;
                FromState = fromState;
                ToState = toState;
            }
        }

        /// <summary>
        /// Parameters for <c>X11SessionSetState</c>.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Type of the output column <c>@Count</c> in the stored procedure "X11SessionSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMappingAttribute(3, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Local variables for <c>X11SessionSetState</c>.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Variable for the input column <c>@SessionIds</c> in the stored procedure "X11SessionSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            SessionIds,
            /// <summary>
            /// Variable for the input column <c>@FromState</c> in the stored procedure "X11SessionSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            FromState,
            /// <summary>
            /// Variable for the input column <c>@ToState</c> in the stored procedure "X11SessionSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            ToState,
            /// <summary>
            /// Variable for the output column <c>@Count</c> in the stored procedure "X11SessionSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Output)]
            Count,
        }
    }
}
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    /// <summary>
    /// Represents the stored procedure <c>X11SessionBulkSetState</c>.
    /// </summary>
    public class X11SessionBulkSetState :
        Zalmevik.DirectAudit.AuditDatabase.AuditDatabaseStoredProcedure<StoredProcedures.X11SessionBulkSetState, StoredProcedures.X11SessionBulkSetState.Input, StoredProcedures.X11SessionBulkSetState.Output, StoredProcedures.X11SessionBulkSetState.Variables>
    {
        /// <summary>
        /// SQL stored procedure "X11SessionBulkSetState".
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="machinePrincipal">Machine Principal.</param>
        /// <param name="excludedSessionIds">Excluded Session Ids.</param>
        /// <param name="fromStateA">From State A.</param>
        /// <param name="fromStateB">From State B.</param>
        /// <param name="toState">To State.</param>
        /// <param name="count">Count.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, [Microsoft.SqlServer.Server.SqlFacet(IsNullable = true)] System.Data.SqlTypes.SqlString machinePrincipal, string excludedSessionIds, short fromStateA, short fromStateB, short toState, out int count)
        {
            CheckVersion(clientVersion);
            count = default(int);
            string sessionIdsClause = string.Empty;
            string[] _excludedSessionIds = new string[]{};
            if (!string.IsNullOrEmpty(excludedSessionIds))
            {
                _excludedSessionIds = excludedSessionIds.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                string[] impExcludedSessionIds = new string[_excludedSessionIds.Length];
                for (int impCount = 0; impCount < _excludedSessionIds.Length; impCount++)
                {
                    impExcludedSessionIds[impCount] = string.Format("@{0}{1}", "SessionId", impCount);
                }

                if (impExcludedSessionIds.Length > 0)
                {
                    sessionIdsClause = string.Format("[Session].[SessionId]  NOT IN ( {0} ) AND", string.Join(" , ", impExcludedSessionIds));
                }

            }

            string SqlSentence;
            if (machinePrincipal.IsNull)
            {
                SqlSentence = " UPDATE " +
   " [Session] " +
   " WITH (ROWLOCK)" +
   " SET " +
   " [Session].[State] " +
   " = " +
   " @ToState" +
   ", " +
   " [Session].[Signature] = NULL " +
   " WHERE" +
   " [Session].[SessionType]  = {0}" +
   " AND " +
   " {1} " +
   " [Session].[State] " +
   " IN (@FromStateA, @FromStateB) " +
   "  " +
   " SET " +
   " @Count " +
   " =@@ROWCOUNT" +
   " ";

            }
            else
            {
                SqlSentence = " UPDATE " +
   " [Session] " +
   " WITH (ROWLOCK)" +
   " SET " +
   " [Session].[State] " +
   " = " +
   " @ToState" +
   ", " +
   " [Session].[Signature] = NULL " +
   " WHERE " +
   " [Session].[SessionType]  = {0}" +
   " AND" +
   " {1} " +
   " [Session].[State] " +
   " IN (@FromStateA, @FromStateB) " +
   "  " +
   "AND " +
   " [Session].[MachinePrincipal] " +
   " = " +
   " @MachinePrincipal" +
   "  " +
   " SET " +
   " @Count " +
   " =@@ROWCOUNT" +
   " ";

            }
            string finalSqlSentence = string.Format(SqlSentence, SessionType.X11.ToString("D"), sessionIdsClause);
            using (System.Data.SqlClient.SqlCommand cmd = CreateCommand(finalSqlSentence))
            {
                for (int impCount = 0; impCount < _excludedSessionIds.Length; impCount++)
                {
                    cmd.Parameters.Add(InputParameter(string.Format("@{0}{1}", "SessionId", impCount), typeof(System.Guid), new System.Guid(_excludedSessionIds[impCount])));
                }

                // Parameters.
                cmd.Parameters.AddRange(new[]
                {
                InputParameter("@FromStateA", typeof(SessionState), (SessionState)fromStateA), 
                InputParameter("@FromStateB", typeof(SessionState), (SessionState)fromStateB), 
                InputParameter("@ToState", typeof(SessionState), (SessionState)toState), 
                OutputParameter("@Count", System.Data.SqlDbType.Int, 0), 
            });

                if (!machinePrincipal.IsNull)
                {
                    cmd.Parameters.Add(InputParameter("@MachinePrincipal", typeof(string), machinePrincipal.Value));
                }

                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(cmd);
                Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Options that specify parameters for <c>X11SessionBulkSetState</c>.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Type of the input column <c>@MachinePrincipal</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(0)]
            public string MachinePrincipal;
            /// <summary>
            /// Type of the input column <c>@ExcludedSessionIds</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(1)]
            public string ExcludedSessionIds;
            /// <summary>
            /// Type of the input column <c>@FromStateA</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(2)]
            public SessionState FromStateA;
            /// <summary>
            /// Type of the input column <c>@FromStateB</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(3)]
            public SessionState FromStateB;
            /// <summary>
            /// Type of the input column <c>@ToState</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute(4)]
            public SessionState ToState;

            /// <summary>
            /// Initializes a new instance of "Input".
            /// </summary>
            public Input(string machinePrincipal, string excludedSessionIds, SessionState fromStateA, SessionState fromStateB, SessionState toState)
            {
                MachinePrincipal = machinePrincipal;
                ExcludedSessionIds = excludedSessionIds;
                FromStateA = fromStateA;
                FromStateB = fromStateB;
                ToState = toState;
            }
        }

        /// <summary>
        /// Parameters for <c>X11SessionBulkSetState</c>.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Type of the output column <c>@Count</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.OutputMappingAttribute(5, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Local variables for <c>X11SessionBulkSetState</c>.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Variable for the input column <c>@MachinePrincipal</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            MachinePrincipal,
            /// <summary>
            /// Variable for the input column <c>@ExcludedSessionIds</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            ExcludedSessionIds,
            /// <summary>
            /// Variable for the input column <c>@FromStateA</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            FromStateA,
            /// <summary>
            /// Variable for the input column <c>@FromStateB</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            FromStateB,
            /// <summary>
            /// Variable for the input column <c>@ToState</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Input)]
            ToState,
            /// <summary>
            /// Variable for the output column <c>@Count</c> in the stored procedure "X11SessionBulkSetState".
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute(Common.SqlClr.Direction.Output)]
            Count,
        }
    }
}
