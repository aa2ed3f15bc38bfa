/*
 * Marks an X11 session as finished by updating its Session row with the given end time, the
 * Completed state and a cleared Signature. The UPDATE copies @@ROWCOUNT into an output parameter,
 * the command runs through SqlContext.Pipe, and the count is read back afterwards; when no row
 * matched the session id, a missing-session error is raised.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    public partial class X11SessionEnd : AuditDatabaseStoredProcedure<X11SessionEnd, X11SessionEnd.Input, X11SessionEnd.Output, X11SessionEnd.Variables>
    {
        public struct Output { }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, DateTime endTime)
        {
            X11SessionEnd.CheckVersion(clientVersion);
            int count;
            // SessionState.Completed.ToString("D") yields the enum's numeric value as text, which
            // is placed directly in the SET clause; ROWLOCK asks SQL Server for row-level locks on
            // the update.
            string query = string.Format("UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[EndTime]  =  @EndTime  ,  [Session].[State]  = {0},  [Session].[Signature] = NULL WHERE  [Session].[SessionId]  =  @SessionId  SET  @Count  =@@ROWCOUNT ", SessionState.Completed.ToString("D"));
            using (SqlCommand c = StoredProcedure<X11SessionEnd, Input, Output, Variables>.CreateCommand(query))
            {
                #region Initialize Input Parameters
                // @Count is declared as an Output parameter, so it holds a value only after the
                // command has executed.
                c.Parameters.AddRange(
                    new SqlParameter[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@EndTime", typeof(DateTime), endTime),
                            new SqlParameter("@Count", SqlDbType.Int) {
                                Direction = ParameterDirection.Output
                            }
                        });
                #endregion
                SqlContext.Pipe.ExecuteAndSend(c);

                #region Handle Output Parameters
                // Read after ExecuteAndSend returns, when SQL Server has set @Count from the
                // UPDATE's @@ROWCOUNT.
                count = (int)c.Parameters["@Count"].Value;
                #endregion
            }
            // A count of zero means no Session row had this SessionId; the check runs after the
            // command has been disposed.
            if (count == 0)
            {
                RaiseMissingSessionRecordException();
            }
        }

        /// <summary>
        /// Indices 0 and 1 follow the order of StoredProcedure's parameters after clientVersion.
        /// </summary>
        public struct Input
        {   
            /// <summary>
            /// Parameter SessionId for Stored Procedure [X11SessionEnd]
            /// </summary>
            [InputMapping(0)] public global::System.Guid SessionId;

            /// <summary>
            /// Parameter EndTime for Stored Procedure [X11SessionEnd]
            /// </summary>
            [InputMapping(1)] public global::System.DateTime EndTime;

            public Input(Guid sessionId, DateTime endTime)
            {
                this.SessionId = sessionId;
                this.EndTime = endTime;
            }
        }

        /// <summary>
        /// Column definition for Stored Procedure [X11SessionEnd]
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Parameter/column SessionId for Stored Procedure [X11SessionEnd]
            /// </summary>
            [Variable(Direction.Input)] SessionId,

            /// <summary>
            /// Parameter/column EndTime for Stored Procedure [X11SessionEnd]
            /// </summary>
            [Variable(Direction.Input)] EndTime,
        }
    }
}
