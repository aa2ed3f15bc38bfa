/*
 * Returns every registered Audit Management Server row to the calling client as a result set.
 * After the version check, a fixed SELECT over the AuditManagementServer table runs through the
 * SQL CLR pipe, which streams the rows straight to the caller. Nothing is returned through output
 * parameters.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Security.Permissions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    //*******************************************************************
    //
    // Stored procedure for retrieving the registered Audit Management Servers.
    //
    //*******************************************************************

    public partial class AuditManagementServerList : GatewayStoredProcedure<AuditManagementServerList, AuditManagementServerList.Input, AuditManagementServerList.Output, AuditManagementServerList.Variables>
    {
        /// <summary>
        /// Describes the shape of each result row: each field maps to the AuditManagementServer
        /// column of the same name, in the same order the SELECT lists them.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditManagementServer), AuditManagementServer.Sid)]
            public Byte[] Sid;
            [ColumnMapping(typeof(AuditManagementServer), AuditManagementServer.Name)]
            public String Name;
            [ColumnMapping(typeof(AuditManagementServer), AuditManagementServer.IPAddress)]
            public String IPAddress;
            [ColumnMapping(typeof(AuditManagementServer), AuditManagementServer.UpdateInterval)]
            public Int32 UpdateInterval;
            [ColumnMapping(typeof(AuditManagementServer), AuditManagementServer.StartupTime)]
            public DateTime StartupTime;
            [ColumnMapping(typeof(AuditManagementServer), AuditManagementServer.LastUpdateTime)]
            public DateTime LastUpdateTime;
            [ColumnMapping(typeof(AuditManagementServer), AuditManagementServer.Version)]
            public String Version;
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(System.String clientVersion)
        {
            CheckVersion(clientVersion);
            // The query has no WHERE clause and no parameters, so every row in the table is
            // returned, and an empty table yields an empty result set.
            String commandText = @"
 SELECT 
 [AuditManagementServer].[Sid]
, [AuditManagementServer].[Name]
, [AuditManagementServer].[IPAddress]
, [AuditManagementServer].[UpdateInterval]
, [AuditManagementServer].[StartupTime]
, [AuditManagementServer].[LastUpdateTime]
, [AuditManagementServer].[Version]
 FROM 
 [AuditManagementServer]
";

            using (SqlCommand command = CreateCommand(commandText))
            {
                // ExecuteAndSend both runs the query and forwards its rows to the client; the
                // command is disposed once sending completes.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        /// <summary>
        /// Input and Variables are empty because the procedure takes no table parameters and reads
        /// back no output variables.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
