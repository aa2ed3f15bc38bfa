/*
 * Inserts one command record for a Unix session into the Command table from inside SQL Server.
 * StoredProcedure checks the client version and assembles an INSERT whose column list comes from
 * Tables.Command and whose value list comes from Variables. It then binds parameters built from an
 * Input value and runs the statement on the in-process context connection. The column list, the
 * value list, Input and Variables all follow one order: SessionId, Command, Sequence, Time,
 * TimeStamp. Keep them aligned when a field is added or moved.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionAddEvent :
        AuditDatabaseStoredProcedure<UnixSessionAddEvent, UnixSessionAddEvent.Input, UnixSessionAddEvent.Output, UnixSessionAddEvent.Variables>
    {
        /// <summary>
        /// Empty because the insert returns no output parameters or columns.
        /// </summary>
        public struct Output { }
        #region Stored Procedure

        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string commandData, int sequence, DateTime time, long timeStamp)
        {
            // Runs before any SQL is built or any connection is opened, so a failing version check
            // stops the call without touching the table.
            CheckVersion(clientVersion);
            // The two List calls pair columns with variables by position, so the third column,
            // Sequence, takes the third variable; reordering only one list would put values in the
            // wrong columns.
            string sql = Build(
                new object[]
                                {
                                    "INSERT INTO", typeof(Tables.Command), "(",
                                    List(new object[]
                                                    {
                                                        Tables.Command.SessionId,
                                                        Tables.Command.Command,
                                                        Tables.Command.Sequence,
                                                        Tables.Command.Time,
                                                        Tables.Command.TimeStamp
                                                    }), ") VALUES (",
                                    List(new object[]
                                                    {
                                                        Variables.SessionId,
                                                        Variables.Command,
                                                        Variables.Sequence,
                                                        Variables.Time,
                                                        Variables.TimeStamp
                                                    }), ");"
                                });

            try
            {
                // The context connection reuses the calling session inside SQL Server, so the
                // insert runs within whatever transaction the caller has open.
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // The Input constructor takes the arguments in StoredProcedure order
                        // without clientVersion, matching InputMapping indices 0 to 4.
                        command.Parameters.AddRange(
                            SqlHelper.DefineReferenceTableColumn(
                                Parameters(new Input(sessionId, commandData, sequence, time, timeStamp)),
                                Variables.Command,
                                Tables.Command.Command));
                        
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is handled here, passed on together with the session id and
                // SessionType.Unix; any other exception type propagates as thrown.
                HandleSessionOperationException(e, sessionId, SessionType.Unix);
            }
        }

        #endregion

        #region Arguments

        /// <summary>
        /// InputMapping indices count from sessionId, because clientVersion is not part of Input.
        /// </summary>
        public struct Input
        {
            [Common.SqlClr.InputMapping(0)]
            public Guid SessionId;
            [Common.SqlClr.InputMapping(1)] 
            public string Command;
            [Common.SqlClr.InputMapping(2)] 
            public int Sequence;
            [Common.SqlClr.InputMapping(3)]
            public DateTime Time;
            [Common.SqlClr.InputMapping(4)] 
            public long TimeStamp;

            public Input(Guid sessionId, string command, int sequence, DateTime time, long timeStamp)
            {
                SessionId = sessionId;
                Command = command;
                Sequence = sequence;
                Time = time;
                TimeStamp = timeStamp;
            }
        }

        #endregion

        #region Variables

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            Command,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            Sequence,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            Time,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            TimeStamp
        }

        #endregion
    }
}
