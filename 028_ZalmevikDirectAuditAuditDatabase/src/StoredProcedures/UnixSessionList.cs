using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Get the list of sessions.
    /// </summary>
    public class UnixSessionList :
        AuditDatabaseStoredProcedure<UnixSessionList, UnixSessionList.Input, UnixSessionList.Output, UnixSessionList.Variables>
    {
        /// <summary>Output values.</summary>
        public struct Output
        {
            /// <summary>See <see cref="Session.SessionId"/>.</summary>
            [ColumnMapping(typeof(Session), 5)] public Guid SessionId;
            /// <summary>See <see cref="Session.MachineName"/>.</summary>
            [ColumnMapping(typeof(Session), 2)] public string MachineName;
            /// <summary>See <see cref="Session.MachineAddress"/>.</summary>
            [ColumnMapping(typeof(Session), 3)] public long MachineAddress;
            /// <summary>See <see cref="Session.MachinePrincipal"/>.</summary>
            [ColumnMapping(typeof(Session), 4)] public string MachinePrincipal;
            /// <summary>See <see cref="Session.StartTime"/>.</summary>
            [ColumnMapping(typeof(Session), 9)] public DateTime StartTime;
            /// <summary>See <see cref="Session.UserName"/>.</summary>
            [ColumnMapping(typeof(Session), 11)] public string UserName;
            /// <summary>See <see cref="Session.UnixName"/>.</summary>
            [ColumnMapping(typeof(Session), 12)] public string UnixName;
            /// <summary>See <see cref="Session.DisplayName"/>.</summary>
            [ColumnMapping(typeof(Session), 13)] public string DisplayName;
            /// <summary>See <see cref="Session.IsAdUser"/>.</summary>
            [ColumnMapping(typeof(Session), 14)] public bool IsAdUser;
            /// <summary>See <see cref="Session.AdUserSid"/>.</summary>
            [ColumnMapping(typeof(Session), 15)] public byte[] AdUserSid;
            /// <summary>See <see cref="Session.Tty"/>.</summary>
            [ColumnMapping(typeof(Session), 16)] public string Tty;
            /// <summary>See <see cref="Session.ClientName"/>.</summary>
            [ColumnMapping(typeof(Session), 17)] public string ClientName;
            /// <summary>See <see cref="Session.ClientAddress"/>.</summary>
            [ColumnMapping(typeof(Session), 18)] public long ClientAddress;
            /// <summary>See <see cref="Session.State"/>.</summary>
            [ColumnMapping(typeof(Session), 19)] public SessionState State;
            /// <summary>See <see cref="Session.EndTime"/>.</summary>
            [ColumnMapping(typeof(Session), 20)] public DateTime? EndTime;
        }

        /// <summary>
        /// Get the list of sessions.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion)
        {
            // The version is checked before the session table is read.
            CheckVersion(clientVersion);

            // AllColumns and typeof(Session) build the column list and table name from the Session
            // mapping, so the query keeps up as columns are added or renamed. There is no WHERE
            // clause, so every session row is returned; an empty table gives an empty result set
            // rather than an error.
            var sql = Build(
                "SELECT", AllColumns,
                "FROM", typeof(Session));

            // The command is disposed as soon as its rows have gone to the caller; Output maps the
            // returned columns by the Session column index, so SessionId is read from column 5
            // even though it is listed first.
            using (var cmd = CreateCommand(sql))
                SqlContext.Pipe.ExecuteAndSend(cmd);
        }
    }
}
