#region Using directives

using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

#endregion

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure T_Unix_Session_AddArgument.
    /// </summary>
    public partial class UnixSessionAddArgument : AuditDatabaseStoredProcedure<UnixSessionAddArgument, UnixSessionAddArgument.Input, UnixSessionAddArgument.Output, UnixSessionAddArgument.Variables>
    {
        public struct Output { }
        /// <summary>
        /// Synopsis.
        /// <para>SprocName: T_Unix_Session_AddArgument.</para>
        /// [RecordType] Procedure.
        /// [Description] Unix session add arguments.
        /// [IsReadOnly] No.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="sessionId">Unix session identify ..</param>
        /// <param name="sequence">Argument sequence ..</param>
        /// <param name="argument">Argument ..</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequence, string argument)
        {
            // The caller's version is checked before any work, so an unsupported client stops here
            // and nothing is trimmed, hashed or inserted.
            CheckVersion(clientVersion);

            // Arguments longer than 128 characters are cut to the first 128, so a 300-character
            // argument stores only its first 128; null and empty strings pass through unchanged.
            argument = string.IsNullOrEmpty(argument) ? argument : argument.Substring(0, Math.Min(argument.Length, argumentColumnLength));

            const string insertSql = @"INSERT INTO 
  [Argument] 
  (
   [Argument].[SessionId] ,
  [Argument].[Sequence] ,
  [Argument].[Arg] 
  )
 VALUES
  (
   @SessionId ,
  @Sequence ,
  @Argument 
  ); ";

            // Only SqlException is caught; any other exception leaves the procedure without
            // passing through the session error handling.
            try
            {
                // The context connection runs the insert inside the calling session and its
                // transaction rather than opening a new connection.
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (var cmd = CreateCommand(connection, insertSql))
                    {
                        cmd.Parameters.AddRange(
                            new[]
                                {
                                    InputParameter("@SessionId", typeof(Guid), sessionId),
InputParameter("@Sequence", typeof(int), sequence),
InputParameter("@Argument", typeof(string), argument), 
                                });

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Database errors are handed to the shared handler together with the session id
                // and SessionType.Unix, so failures are reported against the Unix session that was
                // being written.
                HandleSessionOperationException(ex, sessionId, SessionType.Unix);
            }
        }

        /// <summary>
        /// This limit is applied by the trimming at the top of the procedure; if the column width
        /// changes, this value has to change with it.
        /// </summary>
        private static readonly int argumentColumnLength = 128;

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
            /// <param name="sequence">Argument sequence.</param>
            /// <param name="argument">Argument.</param>
            public Input(Guid sessionId, int sequence, string argument)
            {
                // The Input struct fields are numbered by InputMapping in the same order as the
                // procedure parameters after clientVersion, so constructor order and mapping order
                // have to stay aligned.
                this.SessionId = sessionId;
                this.Sequence = sequence;
                this.Argument = argument;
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
            /// Sequence.
            /// Argument sequence.
            /// </summary>
            [InputMapping(1)]
            public int Sequence;

            /// <summary>
            /// Argument.
            /// Argument.
            /// </summary>
            [InputMapping(2)]
            public string Argument;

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
            /// @Sequence,Argument sequence..
            /// </summary>
            [Variable(Direction.Input)]
            Sequence,

            /// <summary>
            /// @Argument,Argument ..
            /// </summary>
            [Variable(Direction.Input)]
            Argument,
        }

        #endregion
    }
}
