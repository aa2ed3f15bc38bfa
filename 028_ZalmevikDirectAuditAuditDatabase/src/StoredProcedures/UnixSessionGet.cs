/*
 * Returns the user name, start time and terminal of one Unix session as a result set sent straight
 * to the caller. The query filters Session by id and reads WITH(NOLOCK), so it does not wait on
 * writers' locks and may see uncommitted changes. An unknown id yields an empty result set, not an
 * error.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionGet :
        AuditDatabaseStoredProcedure<UnixSessionGet, UnixSessionGet.Input, UnixSessionGet.Output, UnixSessionGet.Variables>
    {
        #region Stored Procedure

        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId)
        {
            CheckVersion(clientVersion);
            // string.Format with an empty argument array leaves the text unchanged, because the
            // SQL holds no placeholders.
            string sql =string.Format(
                "SELECT  " +
                  " [Session].[UserName] ,  " +
                  "[Session].[StartTime] ,  " +
                  "[Session].[Tty]   " +
                "FROM  [Session]  WITH(NOLOCK)  " +
                "WHERE  [Session].[SessionId]  =  @SessionId " ,
                new object[0]);

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId) 
                            });

                SqlContext.Pipe.ExecuteAndSend(command);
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
        /// The fields follow the SELECT column order (UserName, StartTime, Tty), and each is tied
        /// to its Tables.Session column.
        /// </summary>
        public struct Output
        {
            [Common.SqlClr.ColumnMapping(typeof (Tables.Session), (int) Tables.Session.UserName)]
            public String UserName;
            [Common.SqlClr.ColumnMapping(typeof(Tables.Session), (int)Tables.Session.StartTime)]
            public DateTime StartTime;
            [Common.SqlClr.ColumnMapping(typeof(Tables.Session), (int)Tables.Session.Tty)]
            public String Tty;
        }
        #endregion

        #region Variables

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId
        }

        #endregion
    }
}
