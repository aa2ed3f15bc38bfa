/*
 * Marks a Unix session as finished. One UPDATE sets its end time, sets its state to the numeric
 * value of SessionState.Completed and clears its signature. The same batch captures the affected
 * row count into an output parameter, and the method raises a missing-record error when no session
 * row matched.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionEnd :
        AuditDatabaseStoredProcedure<UnixSessionEnd, UnixSessionEnd.Input, UnixSessionEnd.Output, UnixSessionEnd.Variables>
    {
        public struct Output { }
        #region Stored Procedure

        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, DateTime endTime)
        {
            CheckVersion(clientVersion);

            int recordsAffected = 0;

            // Casting to Int32 before ToString("D") writes the state into the SQL text as an
            // integer literal instead of the enum member name.
            string sql = string.Format(
                "UPDATE  [Session]  WITH (ROWLOCK) " +
                "SET  [Session].[EndTime]  =  @EndTime  , " +
                " [Session].[State]  = {0}, " +
                " [Session].[Signature] = NULL " +
                "WHERE  [Session].[SessionId]  =  @SessionId  " +
                "SET  @Count  =@@ROWCOUNT ",
                                       ((Int32)SessionState.Completed).ToString("D"));

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new[]
                            {
                                InputParameter("@SessionId", typeof (Guid), sessionId),
                                InputParameter("@EndTime", typeof (DateTime), endTime),
                                new SqlParameter("@Count", SqlDbType.Int) {Direction = ParameterDirection.Output}
                            });

                SqlContext.Pipe.ExecuteAndSend(command);
                // The cast is valid because the batch always sets @Count. @@ROWCOUNT must stay the
                // statement directly after the UPDATE, because any statement placed between them
                // would reset it.
                recordsAffected = (int)command.Parameters["@Count"].Value;
            }

            // An unknown session id updates nothing, leaves a count of 0 and ends in
            // RaiseMissingSessionRecordException instead of returning quietly.
            if (recordsAffected == 0)
            {
                RaiseMissingSessionRecordException();
            }
        }

        #endregion

        #region Arguments

        public struct Input
        {
            [Common.SqlClr.InputMapping(0)]
            public Guid SessionId;
            [Common.SqlClr.InputMapping(1)]
            public DateTime EndTime;

            public Input(Guid sessionId, DateTime endTime)
            {
                SessionId = sessionId;
                EndTime = endTime;
            }
        }

        #endregion

        #region Variables

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            EndTime
        }

        #endregion
    }
}
