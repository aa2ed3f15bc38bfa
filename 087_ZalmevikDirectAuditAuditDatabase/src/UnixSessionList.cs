/*
 * Returns stored sessions to the collector. After the version check it builds a SELECT of
 * AllColumns from the Session table and streams the result rows straight to the client through the
 * context pipe. Input and Variables are empty because the procedure takes no argument beyond
 * clientVersion.
 */
using System;
using System.Data.SqlTypes;

using Zalmevik.DirectAudit.AuditDatabase.Tables;

using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionList : AuditDatabaseStoredProcedure<UnixSessionList, UnixSessionList.Input, UnixSessionList.Output, UnixSessionList.Variables>
    {
        public struct Input { }
        public enum Variables { }
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // No filter is passed to Build, so every Session row is returned whatever its
            // SessionType or State, and an empty table yields an empty result set.
            string command = Build(
                "SELECT", AllColumns,
                "FROM", typeof (Session)
            );

            using (var sqlCommand = CreateCommand(command))
            {
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
            }
        }
        
        /// <summary>
        /// Each field is bound to a Session column through that column's member in the Session
        /// enum. Fifteen columns are mapped; Zone, AgentSid, TimeStampOffset, IsHeadRecord and
        /// SessionType, which UnixSessionAdd writes, have no field here. EndTime is DateTime?
        /// because the column can hold NULL.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Session), (int)Session.SessionId)]
            public Guid SessionId;

            [ColumnMapping(typeof(Session), (int)Session.MachineName)]
            public string MachineName;

            [ColumnMapping(typeof(Session), (int)Session.MachineAddress)]
            public long MachineAddress;

            [ColumnMapping(typeof(Session), (int)Session.MachinePrincipal)]
            public string MachinePrincipal;

            [ColumnMapping(typeof(Session), (int)Session.StartTime)]
            public DateTime StartTime;

            [ColumnMapping(typeof(Session), (int)Session.UserName)]
            public string UserName;

            [ColumnMapping(typeof(Session), (int)Session.UnixName)]
            public string UnixName;

            [ColumnMapping(typeof(Session), (int)Session.DisplayName)]
            public string DisplayName;

            [ColumnMapping(typeof(Session), (int)Session.IsAdUser)]
            public bool IsAdUser;

            [ColumnMapping(typeof(Session), (int)Session.AdUserSid)]
            public byte[] AdUserSid;

            [ColumnMapping(typeof(Session), (int)Session.Tty)]
            public string Tty;

            [ColumnMapping(typeof(Session), (int)Session.ClientName)]
            public string ClientName;

            [ColumnMapping(typeof(Session), (int)Session.ClientAddress)]
            public long ClientAddress;

            [ColumnMapping(typeof(Session), (int)Session.State)]
            public SessionState State;
            
            [ColumnMapping(typeof(Session), (int)Session.EndTime)]
            public DateTime? EndTime;
        }
    }
}
