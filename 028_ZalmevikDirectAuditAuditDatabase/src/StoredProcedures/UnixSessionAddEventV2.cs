#region Using directives

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

#endregion

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure T_Unix_Session_AddEventV2.
    /// </summary>
    public partial class UnixSessionAddEventV2 : AuditDatabaseStoredProcedure<UnixSessionAddEventV2, UnixSessionAddEventV2.Input, UnixSessionAddEventV2.Output, UnixSessionAddEventV2.Variables>
    {
        public struct Output { }
        /// <summary>
        /// Synopsis.
        /// <para>SprocName: T_Unix_Session_AddEventV2.</para>
        /// [RecordType] Procedure.
        /// [Description] Unix session add event2.
        /// [IsReadOnly] No.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="sessionId">Unix session identify.</param>
        /// <param name="commandData">Command data ..</param>
        /// <param name="sequence">Command sequence ..</param>
        /// <param name="time">Command time.</param>
        /// <param name="timeStamp">Command time stamp.</param> 
        /// <param name="isSkipped">Is skipped.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string commandData, int sequence, DateTime time, long timeStamp, bool isSkipped)
        {
            // Versions are checked before the hash and the insert, so an unsupported client writes
            // nothing.
            CheckVersion(clientVersion);

            // The hash is computed over the command fields, including isSkipped. A null result is
            // still inserted as the thumbprint and also lowers the size base.
            var hash = SqlInstance.Current.ComputeHash(sessionId, commandData, sequence, time, timeStamp, isSkipped);

            const string sqlFormat = @"INSERT INTO 
  [Command] 
  (
   [Command].[SessionId] ,
  [Command].[Command] ,
  [Command].[Sequence] ,
  [Command].[Time] ,
  [Command].[TimeStamp] ,
  [Command].[IsSkipped] ,
  [Command].[Size] , [Command].[Thumbprint] 
  ) VALUES (   @SessionId ,
  @Command ,
  @Sequence ,
  @Time ,
  @TimeStamp ,
  @IsSkipped ,
  {0} , @Thumbprint   ); ";

            // The overhead is 133 with a hash and 53 without, and each command character counts as
            // two. For example, a 50-character command with a hash gives 133 + 100 = 233. A null
            // command adds nothing.
            var size = (hash == null ? 53 : 133) + (commandData != null ? commandData.Length*2 : 0);
            var insertSql = string.Format(sqlFormat, size);
            try
            {
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (var cmd = CreateCommand(connection, insertSql))
                    {
                        // The command parameter is passed through
                        // SqlHelper.DefineReferenceTableColumn with Variables.Command and 2048
                        // before it is bound.
                        cmd.Parameters.AddRange(
                            SqlHelper.DefineReferenceTableColumn(
                                new[]
                                    {
                                        InputParameter("@SessionId", typeof(Guid), sessionId),
InputParameter("@Command", typeof(string), commandData),
InputParameter("@Sequence", typeof(int), sequence),
InputParameter("@Time", typeof(DateTime), time),
InputParameter("@TimeStamp", typeof(long), timeStamp),
InputParameter("@IsSkipped", typeof(bool), isSkipped), 
InputParameter("@Thumbprint", typeof(string), hash)
                                    }, 
                                    Variables.Command, 2048));

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // SqlExceptions are routed to the shared handler with the session id and
                // SessionType.Unix.
                HandleSessionOperationException(ex, sessionId, SessionType.Unix);
            }
        }

        #region Input

        /// <summary>
        /// Input.
        /// </summary>
        public struct Input
        {
            #region Constructors.

            /// <summary>
            /// Initializes a new instance of the Input struct.
            /// </summary>
            /// <param name="sessionId">Unix session identify.</param>
            /// <param name="command">Command data.</param>
            /// <param name="sequence">Command sequence.</param>
            /// <param name="time">Command time.</param>
            /// <param name="timeStamp">Command time stamp.</param>
            /// <param name="isSkipped">Is skipped.</param>
            public Input(Guid sessionId, string command, int sequence, DateTime time, long timeStamp, bool isSkipped)
            {
                // The constructor names this parameter command rather than commandData, but it
                // fills InputMapping slot 1, which matches the procedure's second parameter after
                // clientVersion.
                this.SessionId = sessionId;
                this.Command = command;
                this.Sequence = sequence;
                this.Time = time;
                this.TimeStamp = timeStamp;
                this.IsSkipped = isSkipped;
            }

            #endregion

            #region Properties.

            /// <summary>
            /// SessionId.
            /// Unix session identify.
            /// </summary>
            [InputMapping(0)]
            public Guid SessionId;

            /// <summary>
            /// Command.
            /// Command data.
            /// </summary>
            [InputMapping(1)]
            public string Command;

            /// <summary>
            /// Sequence.
            /// Command sequence.
            /// </summary>
            [InputMapping(2)]
            public int Sequence;

            /// <summary>
            /// Time.
            /// Command time.
            /// </summary>
            [InputMapping(3)]
            public DateTime Time;

            /// <summary>
            /// TimeStamp.
            /// Command time stamp.
            /// </summary>
            [InputMapping(4)]
            public long TimeStamp;

            /// <summary>
            /// IsSkipped.
            /// Is skipped.
            /// </summary>
            [InputMapping(5)]
            public bool IsSkipped;

            #endregion
        }

        #endregion

        #region Variables.

        /// <summary>
        /// Procedure variable.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// @SessionId,Unix session identify..
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary>
            /// @Command,Command data ..
            /// </summary>
            [Variable(Direction.Input)]
            Command,

            /// <summary>
            /// @Sequence,Command sequence ..
            /// </summary>
            [Variable(Direction.Input)]
            Sequence,

            /// <summary>
            /// @Time,Command time..
            /// </summary>
            [Variable(Direction.Input)]
            Time,

            /// <summary>
            /// @TimeStamp,Command time stamp.
            /// </summary>
            [Variable(Direction.Input)]
            TimeStamp,

            /// <summary>
            /// @IsSkipped,Is skipped.
            /// </summary>
            [Variable(Direction.Input)]
            IsSkipped,
        }

        #endregion
    }
}
