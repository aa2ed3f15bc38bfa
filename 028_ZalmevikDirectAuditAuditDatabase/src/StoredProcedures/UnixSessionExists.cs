/*
 * Reports through an out argument whether a Session row with the given id exists. An IF EXISTS
 * batch sets the bit output parameter @Exists to 1 or 0. SqlHelper.GetValue then copies that
 * parameter into the out argument, using the Exists variable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionExists :
        AuditDatabaseStoredProcedure<UnixSessionExists, UnixSessionExists.Input, UnixSessionExists.Output, UnixSessionExists.Variables>
    {
        #region Stored Procedure

        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out bool exists)
        {
            CheckVersion(clientVersion);

            string sql = "IF EXISTS(SELECT 1 FROM  [Session]  WHERE  [Session].[SessionId]  =  @SessionId  )  SET  @Exists  =  1  ELSE  SET  @Exists  =  0 ";

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                OutputParameter("@Exists", SqlDbType.Bit, 0)
                            });

                SqlContext.Pipe.ExecuteAndSend(command);

                // C# requires an out value to be assigned before it is passed by ref, so false is
                // set first.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }

        #endregion

        #region Arguments

        public struct Input
        {
            [Common.SqlClr.InputMapping(0)]
            public Guid SessionId;

            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Exists sits at OutputMapping index 1, after SessionId at input index 0; this is the same
        /// order as the Variables members and the parameter list.
        /// </summary>
        public struct Output
        {
            [Common.SqlClr.OutputMapping(1, SqlDbType.Bit)]
            public bool Exists;
        }

        #endregion

        #region Variables

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Output)]
            Exists
        }

        #endregion
    }
}
