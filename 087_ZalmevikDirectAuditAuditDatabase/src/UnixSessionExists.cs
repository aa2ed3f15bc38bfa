/*
 * Answers whether a Session row with the given id exists, returning the result through an out
 * Boolean. A single IF EXISTS batch sets a bit output parameter, and SqlHelper.GetValue copies
 * that parameter into the out argument after execution.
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
    public class UnixSessionExists : AuditDatabaseStoredProcedure<UnixSessionExists, UnixSessionExists.Input, UnixSessionExists.Output, UnixSessionExists.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security.Database", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Suppress due to CA302 failure. No fix is needed.")]
        public static void StoredProcedure(
            String clientVersion,
            Guid sessionId,
            out Boolean exists)
        {
            CheckVersion(clientVersion);

            // EXISTS stops at the first matching row, and both branches assign @Exists, so after
            // the batch it always holds 1 or 0, never NULL.
            String sql =
                "IF EXISTS" +
                    "(" +
                        "SELECT 1 " +
                        "FROM " +
                            " [Session] " +
                            " WHERE " +
                            " [Session].[SessionId] " +
                            " = " +
                            " @SessionId " +
                    " )" +
                    "  SET" +
                    "  @Exists  =  1" +
                    "  ELSE  SET  @Exists  =  0 ";

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new SqlParameter[]{
                        InputParameter("@"+Variables.SessionId, typeof(Guid), sessionId),
                        OutputParameter("@"+Variables.Exists, SqlDbType.Bit)
                    }
                    );

                SqlContext.Pipe.ExecuteAndSend(command);

                // A ref argument must be definitely assigned before the call, so the out parameter
                // gets false first and is then passed to GetValue by reference.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }

        /// <summary></summary>
        public struct Input
        {
            /// <summary></summary>
            [InputMapping((Int32)Variables.SessionId)]
            public Guid SessionId;

            /// <summary></summary>
            public Input(
                Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary></summary>
        public struct Output
        {
            /// <summary></summary>
            [OutputMapping((Int32)Variables.Exists, SqlDbType.Bit)]
            public Boolean Exists;
        }

        /// <summary></summary>
        public enum Variables
        {
            /// <summary></summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary></summary>
            [Variable(Direction.Output)]
            Exists
        }
    }
}
