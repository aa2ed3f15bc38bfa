/*
 * Inserts or updates the AuditManagementServer row keyed by the server's Sid. One batch checks
 * whether the row exists, then either inserts a full row or updates every column except Sid. Sid,
 * name, address, interval and version go in as SqlParameters. Startup time and the current UTC
 * time are formatted into the SQL text as quoted literals. When uptime ticks are supplied, they
 * replace the caller's startup time with one derived from the current UTC clock. The batch ends by
 * assigning @@ROWCOUNT to @Count, and the procedure returns that value.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Globalization;
    using System.Security.Principal;

    public class AuditManagementServerUpdate : GatewayStoredProcedure<AuditManagementServerUpdate, AuditManagementServerUpdate.Input, AuditManagementServerUpdate.Output, AuditManagementServerUpdate.Variables>
    {
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, byte[] sid, string name, string ipAddress, int updateInterval, DateTime startupTime, [StoredProcedureParameter(HasDefaultValue=true, DefaultValue=null)] SqlInt64 upTimeTicks, string version, out int count)
        {
            // Check the clientVersion
            CheckVersion(clientVersion);

            // The clock is read once, so the derived startup time and LastUpdateTime are measured
            // from the same instant.
            DateTime now = DateTime.UtcNow;
            // A null upTimeTicks keeps the caller's startupTime. Otherwise startup is now minus
            // the uptime: 36,000,000,000 ticks is one hour, so a call at 12:00:00 UTC stores
            // 11:00:00.
            if (!upTimeTicks.IsNull)
            {
                startupTime = now - TimeSpan.FromTicks(upTimeTicks.Value);
            }

            // {0} is the startup time and {1} is now; each is used once in the INSERT and once in
            // the UPDATE. The invariant-culture pattern keeps the literal's digits and separators
            // independent of the server's culture. Fractional seconds are dropped. @@ROWCOUNT is
            // read right after END, so it reflects whichever INSERT or UPDATE ran.
            string sql = string.Format(
"IF NOT EXISTS(SELECT " +
"[AuditManagementServer].[Sid] " +
"FROM " +
"[AuditManagementServer] " +
"WHERE " +
"[AuditManagementServer].[Sid] = @Sid " +
") " +
"BEGIN " +
"INSERT INTO " +
"[AuditManagementServer] " +
"(" +
"[AuditManagementServer].[Sid], " +
"[AuditManagementServer].[Name], " +
"[AuditManagementServer].[IPAddress], " +
"[AuditManagementServer].[UpdateInterval], " +
"[AuditManagementServer].[StartupTime], " +
"[AuditManagementServer].[LastUpdateTime], " +
"[AuditManagementServer].[Version] " +
") VALUES(" +
"@Sid, " +
"@Name, " +
"@IPAddress, " +
"@UpdateInterval, " +
"'{0}', " +
"'{1}', " +
"@Version " +
") " +
"END " +
"ELSE " +
"BEGIN " +
"UPDATE " +
"[AuditManagementServer] " +
"SET " +
"[AuditManagementServer].[Name] = @Name , " +
"[AuditManagementServer].[IPAddress] = @IPAddress , " +
"[AuditManagementServer].[UpdateInterval] = @UpdateInterval , " +
"[AuditManagementServer].[LastUpdateTime] = '{1}' , " +
"[AuditManagementServer].[StartupTime] = '{0}' , " +
"[AuditManagementServer].[Version] = @Version " +
"WHERE " +
"[AuditManagementServer].[Sid] = @Sid " +
"END " +
"SET @Count =@@ROWCOUNT ",
                    startupTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                    now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));

            using (SqlCommand command = CreateCommand(sql))
            {
                // Only the values written as @-names in the SQL become parameters, and each name
                // here must match its placeholder. @Count is an Int output parameter that the
                // batch fills.
                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@Sid", typeof(byte[]), sid),
                    InputParameter("@Name", typeof(string), name),
                    InputParameter("@IPAddress", typeof(string), ipAddress),
                    InputParameter("@UpdateInterval", typeof(int), updateInterval),
                    InputParameter("@Version", typeof(string), version),
                    OutputParameter("@Count", SqlDbType.Int, 0)
                });

                SqlContext.Pipe.ExecuteAndSend(command);

                // Count defaults to 0 in case GetValue does not overwrite it.
                count = 0;
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Describes the procedure's inputs for the shared mapping attributes; each field is tied
        /// to a Variables member by its integer value.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Sid)]
            public byte[] Sid;
            [InputMapping((int)Variables.Name)]
            public string Name;
            [InputMapping((int)Variables.IPAddress)]
            public string IPAddress;
            [InputMapping((int)Variables.UpdateInterval)]
            public int UpdateInterval;
            [InputMapping((int)Variables.StartupTime)]
            public DateTime StartupTime;
            // Use nullable type instead of SqlInt64
            [InputMapping((int)Variables.UpTimeTicks)]
            public long? UpTimeTicks;
            [InputMapping((int)Variables.Version)]
            public string Version;

            /// <summary>
            /// Copies all seven arguments into the fields in the same order as the procedure's own
            /// parameters, minus clientVersion.
            /// </summary>
            public Input(byte[] sid, string name, string ipAddress, int updateInterval, DateTime startupTime, long? upTimeTicks, string version)
            {
                this.Sid = sid;
                this.Name = name;
                this.IPAddress = ipAddress;
                this.UpdateInterval = updateInterval;
                this.StartupTime = startupTime;
                this.UpTimeTicks = upTimeTicks;
                this.Version = version;
            }
        }

        /// <summary>
        /// Count is the only output, mapped as an Int to the Count variable.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The mapping attributes refer to these members through (int) casts, so reordering or
        /// inserting members changes which field each attribute addresses.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Sid,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Input)]
            IPAddress,
            [Variable(Direction.Input)]
            UpdateInterval,
            [Variable(Direction.Input)]
            StartupTime,
            [Variable(Direction.Input)]
            UpTimeTicks,
            [Variable(Direction.Input)]
            Version,
            [Variable(Direction.Output)]
            Count
        }

    }
}
