/*
 * Inserts or updates the status row of one Audit Management Server, keyed by its Sid, and reports
 * how many rows were written. The timestamps are fixed on the server side first. LastUpdateTime is
 * always the current UTC time, and StartupTime is either taken as passed or derived from an uptime
 * given in ticks. A single SQL batch then checks whether the Sid exists, runs either an INSERT or
 * an UPDATE with the same parameter set, and sets Count from @@ROWCOUNT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Security.Permissions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data.SqlTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    //*******************************************************************
    //
    // Stored procedure for updating the status of an Audit Management Server.
    //
    //*******************************************************************

    public class AuditManagementServerUpdate : GatewayStoredProcedure<AuditManagementServerUpdate, AuditManagementServerUpdate.Input, AuditManagementServerUpdate.Output, AuditManagementServerUpdate.Variables>
    {
        /// <summary>
        /// A typed parameter set whose fields map one-to-one onto the input members of Variables.
        /// </summary>
        public struct Input
        {
            public Input(
                Byte[] sid,
                String name,
                String ipAddress,
                Int32 updateInterval,
                DateTime startupTime,
                Nullable<Int64> upTimeTicks,
                String version)
            {
                Sid = sid;
                Name = name;
                IPAddress = ipAddress;
                UpdateInterval = updateInterval;
                StartupTime = startupTime;
                UpTimeTicks = upTimeTicks;
                Version = version;
            }

            [InputMapping(Variables.Sid)]
            public Byte[] Sid;
            [InputMapping(Variables.Name)]
            public string Name;
            [InputMapping(Variables.IPAddress)]
            public string IPAddress;
            [InputMapping(Variables.UpdateInterval)]
            public Int32 UpdateInterval;
            [InputMapping(Variables.StartupTime)]
            public DateTime StartupTime;
            [InputMapping(Variables.UpTimeTicks)]
            public Nullable<Int64> UpTimeTicks;
            [InputMapping(Variables.Version)]
            public string Version;
        }

        public struct Output
        {
            [OutputMapping(Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// The input members come first, followed by Count as the single output.
        /// </summary>
        public enum Variables : int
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
            Count,
        }

        /// <summary>
        /// Callers may omit upTimeTicks; it then defaults to SQL NULL, and startupTime is stored
        /// exactly as passed.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            System.String clientVersion,
            Byte[] sid,
            System.String name,
            System.String ipAddress,
            Int32 updateInterval,
            DateTime startupTime,
            [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)]SqlInt64 upTimeTicks,
            System.String version,
            out System.Int32 count)
        {
            CheckVersion(clientVersion);

            // One UTC timestamp is captured once and reused, so the derived StartupTime and the
            // stored LastUpdateTime come from the same instant.
            DateTime now = DateTime.UtcNow;
            if (!upTimeTicks.IsNull)
            {
                // A supplied uptime overrides the startupTime argument. For example, with now at
                // 12:00:00 UTC and upTimeTicks of 36,000,000,000 (one hour at 10,000,000 ticks per
                // second), StartupTime becomes 11:00:00 UTC.
                startupTime = now - TimeSpan.FromTicks((long)upTimeTicks);
            }

            // This is an upsert keyed on Sid: a new Sid inserts all seven columns, and an existing
            // Sid overwrites every column except Sid. Count takes @@ROWCOUNT from whichever branch
            // ran, giving the number of rows that branch wrote.
            string commandText = @"IF NOT EXISTS(SELECT [AuditManagementServer].[Sid] FROM [AuditManagementServer] WHERE [AuditManagementServer].[Sid] =  @Sid ) BEGIN INSERT INTO [AuditManagementServer] ( [AuditManagementServer].[Sid], [AuditManagementServer].[Name], [AuditManagementServer].[IPAddress], [AuditManagementServer].[UpdateInterval], [AuditManagementServer].[StartupTime], [AuditManagementServer].[LastUpdateTime], [AuditManagementServer].[Version] ) VALUES (  @Sid,  @Name,  @IPAddress,  @UpdateInterval,  @StartupTime ,  @LastUpdateTime ,  @Version) END ELSE BEGIN UPDATE [AuditManagementServer] SET [AuditManagementServer].[Name] = @Name , [AuditManagementServer].[IPAddress] = @IPAddress , [AuditManagementServer].[UpdateInterval] = @UpdateInterval , [AuditManagementServer].[LastUpdateTime] = @LastUpdateTime , [AuditManagementServer].[StartupTime] = @StartupTime , [AuditManagementServer].[Version] = @Version WHERE [AuditManagementServer].[Sid] = @Sid END SET @Count=@@ROWCOUNT ";

            using (SqlCommand command = CreateCommand(commandText))
            {
                // The parameter list is built by hand rather than from Input, because the SQL
                // needs @LastUpdateTime, which Input has no field for, together with the possibly
                // derived StartupTime.
                command.Parameters.AddRange(new SqlParameter[]{
                    InputParameter("@Sid", typeof(Byte[]), sid),
                    InputParameter("@Name", typeof(String), name),
                    InputParameter("@IPAddress", typeof(String), ipAddress),
                    InputParameter("@UpdateInterval", typeof(Int32), updateInterval),
                    InputParameter("@StartupTime", typeof(DateTime), startupTime),
                    InputParameter("@LastUpdateTime", typeof(DateTime), now),
                    InputParameter("@Version", typeof(String), version),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                });
                // Any result sets from the batch go to the client, and the @Count output is filled
                // by the batch's final SET statement.
                SqlContext.Pipe.ExecuteAndSend(command);

                // get output aruments
                count = 0;
                SqlHelper.GetValue<Int32>(command, Variables.Count, ref count);
            }
        }
    }
}
