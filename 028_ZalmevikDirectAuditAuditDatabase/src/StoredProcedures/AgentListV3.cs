/*
 * Lists the non-gateway agents of one collector, adding site, offline store, disk space and
 * monitoring details to the basic agent columns. StoredProcedure checks the client version, runs a
 * fixed SELECT filtered by a binary collector SID parameter and streams all matching rows through
 * the SQL CLR pipe. Output names the twenty returned columns in SELECT order, with the later ones
 * nullable. Input and Variables describe the one parameter to the generic base class.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>Stored procedures for AgentList
    /// </summary>
    /// <history>#6843 DirectAudit - Enhancement - Add 'SessionOfflineStoreSize', 'AuditTrailOfflineStoreSize', 'FbSessionOfflineStoreSize', 'FreeDiskSpace' fields to Agent table. - 3/21/2012</history>
    public class AgentListV3 : AuditDatabaseStoredProcedure<AgentListV3, AgentListV3.Input, AgentListV3.Output, AgentListV3.Variables>
    {
        /// <summary>Get agents managed by specific collector.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="collectorSid">The collector sid.</param>
        /// <output>
        ///  CurrentTime: Computed on this stored procedure. good for synchronization with agent computer
        /// </output>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid)
        {
            // The version check comes first, ahead of any query work.
            CheckVersion(clientVersion);

            #region QUERY

            // The first eleven columns are the same as in the older list procedure, and Site
            // through DespoolRate follow. Output declares its fields in this same order, so the
            // two must be kept aligned when a column is added. There is no ORDER BY, so row order
            // is not fixed, and gateway-based agents are filtered out.
            string query =
@" SELECT  " +
" [Agent].[AgentSid] , " +
" [Agent].[AuditMachineName] , " +
" [Agent].[IPAddress] , " +
" [Agent].[UpdateInterval] , " +
" [Agent].[StartupTime] , " +
" [Agent].[LastUpdateTime] , " +
@" GETUTCDATE() , " +
" [Agent].[State] , " +
" [Agent].[StateDescription] , " +
" [Agent].[AgentType] , " +
" [Agent].[AgentVersion], " +
" [Agent].[Site], " +
" [Agent].[SessionOfflineStoreSize], " +
" [Agent].[AuditTrailOfflineStoreSize], " +
" [Agent].[FbSessionOfflineStoreSize], " +
" [Agent].[FreeDiskSpace], " +
" [Agent].[SessionAuditing], " +
" [Agent].[DeploymentType], " +
" [Agent].[AdvancedMonitoring], " +
" [Agent].[DespoolRate] " +
@"  FROM " +
" [Agent]  WHERE " +
" [Agent].[CollectorSid]  =  @CollectorSid " + 
            // AND [IsGatewayBased] = 0 only query agents which are not gateway-based
            " AND [Agent].[IsGatewayBased] = 0";
  
            #endregion

            using (SqlCommand command = CreateCommand(query))
            {
                // The collector SID is bound as a binary parameter rather than concatenated into
                // the SQL.
                command.Parameters.AddRange(new SqlParameter[] {
                    InputParameter("@CollectorSid", typeof(Byte[]), collectorSid)
                });

                // Sends every matching row to the caller; when no agent matches, the result set is
                // empty.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Input holds the single argument; its InputMapping index 0 corresponds to the single
        /// Variables member.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Byte[] CollectorSid;
            public Input(Byte[] collectorSid)
            {
                CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 0)]
            public Byte[] AgentSid;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 2)]
            public string AuditMachineName;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 3)]
            public string IPAddress;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 4)]
            public Int32 UpdateInterval;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 5)]
            public DateTime StartupTime;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 6)]
            public DateTime LastUpdateTime;
            /// <summary>
            /// Matches the GETUTCDATE() column, which has no table column behind it, so no table
            /// argument is given.
            /// </summary>
            [ColumnMapping()]
            public DateTime CurrentTime;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 7)]
            public AgentState State;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 8)]
            public string StateDescription;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 9)]
            public AgentType AgentType;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 11)]
            public string AgentVersion;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 13)]
            public string Site;
            /// <summary>
            /// From here on the fields are nullable, so a NULL stored in any of these newer columns
            /// can be represented in the row.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 14)]
            public Int64? SessionOfflineStoreSize;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 15)]
            public Int64? AuditTrailOfflineStoreSize;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 16)]
            public Int64? FbSessionOfflineStoreSize;
            /// <summary>
            /// FreeDiskSpace and the three fields after it hold single-byte values, while
            /// DespoolRate holds a 32-bit integer.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 17)]
            public byte? FreeDiskSpace;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 18)]
            public byte? SessionAuditing;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 19)]
            public byte? DeploymentType;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 20)]
            public byte? AdvancedMonitoring;
            [Zalmevik.DirectAudit.Common.SqlClr.ColumnMapping(typeof(Tables.Agent), 21)]
            public int? DespoolRate;
         }
        /// <summary>
        /// Direction.Input marks CollectorSid as a value the caller supplies; there is no output
        /// variable, because results come back only as rows.
        /// </summary>
        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            CollectorSid,
        }

    }
}
