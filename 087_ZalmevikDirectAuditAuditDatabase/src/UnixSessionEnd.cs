/*
 * Marks a Unix session as completed. One batch sets the Session row's EndTime and State and copies
 * @@ROWCOUNT into an output parameter. The method reads that count afterwards and raises a
 * missing-session error when no row matched the given id.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionEnd : AuditDatabaseStoredProcedure<UnixSessionEnd, UnixSessionEnd.Input, UnixSessionEnd.Output, UnixSessionEnd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security.Database", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Suppress due to CA302 failure. No fix is needed.")]
        public static void StoredProcedure(
            String clientVersion,
            Guid sessionId,
            DateTime endTime)
        {
            CheckVersion(clientVersion);

            int count = 0;
            // ToString("D") formats the enum as its integer value, so the completed state is
            // written into the SQL as a numeric literal rather than passed as a parameter. The SET
            // of @@ROWCOUNT must directly follow the UPDATE, because any statement in between
            // would reset that count.
            String sql =
                String.Format(
                    "UPDATE " +
                    " [Session] " +
                    " WITH (ROWLOCK) " +
                    "SET " +
                    " [Session].[EndTime] " +
                    " = " +
                    " @EndTime " +
                    " , " +
                    " [Session].[State] " +
                    " = " +
                    "{0}" +
                    " WHERE " +
                    " [Session].[SessionId] " +
                    " = " +
                    " @SessionId " +
                    " SET " +
                    " @Count " +
                    " =@@ROWCOUNT ",
                    SessionState.Completed.ToString("D")
                    );

            using (SqlCommand command = CreateCommand(sql))
            {
                // @Count is declared as an output int with no input value, and the batch fills it
                // in.
                command.Parameters.AddRange(new SqlParameter[] {
                    InputParameter("@" + Variables.SessionId, typeof(Guid), sessionId),
                    InputParameter("@" + Variables.EndTime, typeof(DateTime), endTime),
                    new SqlParameter("@Count", SqlDbType.Int)
                    {
                        Direction = ParameterDirection.Output
                    }
                });

                SqlContext.Pipe.ExecuteAndSend(command);

                // The batch always assigns @Count, so after execution the value is an integer and
                // the cast succeeds.
                count = (int)command.Parameters["@Count"].Value;
            }

            // Zero rows means no Session row has this id; for example, an unknown GUID updates
            // nothing, so count stays 0 and the missing-record error is raised.
            if (count == 0)
            {
                RaiseMissingSessionRecordException();
            }
        }

        /// <summary></summary>
        public struct Input
        {
            /// <summary></summary>
            [InputMapping((Int32)Variables.SessionId)]
            public Guid SessionId;

            /// <summary></summary>
            [InputMapping((Int32)Variables.EndTime)]
            public DateTime EndTime;

            /// <summary></summary>
            public Input(
                Guid sessionId,
                DateTime endTime)
            {
                SessionId = sessionId;
                EndTime = endTime;
            }
        }

        /// <summary></summary>
        public enum Variables
        {
            /// <summary></summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary></summary>
            [Variable(Direction.Input)]
            EndTime
        }
    }
}
