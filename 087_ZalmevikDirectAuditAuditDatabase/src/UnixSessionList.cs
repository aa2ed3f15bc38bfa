using System;
using System.Data.SqlTypes;

using Zalmevik.DirectAudit.AuditDatabase.Tables;

using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionList : AuditDatabaseStoredProcedure<UnixSessionList, UnixSessionList.Input, UnixSessionList.Output, UnixSessionList.Variables>
    {
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // Returns every row of the Session table with no filter, so callers get all sessions,
            // not just Unix ones.
            string command = StoredProcedure.Build(
                "SELECT", AllColumns,
                "FROM", typeof (Session)
            );

            using (var sqlCommand = StoredProcedure.CreateCommand(command))
            {
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
            }
        }
        
        /// <summary>
        /// Each field maps to a Session column by its Columns index, so the field types must agree
        /// with the table's column types.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Session), (int)Session.Columns.SessionId)]
            public Guid SessionId;

            [ColumnMapping(typeof(Session), (int)Session.Columns.MachineName)]
            public string MachineName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.MachineAddress)]
            public long MachineAddress;

            [ColumnMapping(typeof(Session), (int)Session.Columns.MachinePrincipal)]
            public string MachinePrincipal;

            [ColumnMapping(typeof(Session), (int)Session.Columns.StartTime)]
            public DateTime StartTime;

            [ColumnMapping(typeof(Session), (int)Session.Columns.UserName)]
            public string UserName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.UnixName)]
            public string UnixName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.DisplayName)]
            public string DisplayName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.IsAdUser)]
            public bool IsAdUser;

            [ColumnMapping(typeof(Session), (int)Session.Columns.AdUserSid)]
            public byte[] AdUserSid;

            [ColumnMapping(typeof(Session), (int)Session.Columns.Tty)]
            public string Tty;

            [ColumnMapping(typeof(Session), (int)Session.Columns.ClientName)]
            public string ClientName;

            [ColumnMapping(typeof(Session), (int)Session.Columns.ClientAddress)]
            public long ClientAddress;

            [ColumnMapping(typeof(Session), (int)Session.Columns.State)]
            public SessionState State;
            
            /// <summary>
            /// EndTime is nullable because a session that is still open has no end time.
            /// </summary>
            [ColumnMapping(typeof(Session), (int)Session.Columns.EndTime)]
            public DateTime? EndTime;
        }
    }
}
